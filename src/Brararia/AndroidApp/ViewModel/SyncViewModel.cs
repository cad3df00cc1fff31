/*
 * Passes the synchronisation model through to the Android sync window. It exposes the status,
 * progress, sending, downloading and processing indicators, the button texts and visibility, and
 * the receiving error list. The Execute methods send user actions on as model requests. Most
 * properties read plain model members; LastSynchronisationText and the two task counts read
 * observable values with Get. Refreshing the view depends on change notices reaching this view
 * model through its base, since it holds no state of its own apart from SyncWindowId.
 */
using Android.Annotation;
using Android.Media.Metrics;
using AndroidX.Lifecycle;
using LannoVex.UI;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.Model.AppSynchronisation;
using System;
using System.Collections.Generic;

namespace Brararia.AndroidApp.ViewModel
{
    public class SyncViewModel : AndroidBaseViewModel
    {
        readonly SynchronisationModel _model;

        public SyncViewModel(SynchronisationModel model) : base(model)
        {
            _model = model;
        }
        /// <summary>
        /// Settable from outside and starts at 0; nothing in this class reads or changes it.
        /// </summary>
        public int SyncWindowId { get; set; } = 0;

        public bool StatusViewIsVisible => _model.StatusViewIsVisible;
        public string ConnectionStateText => _model.ConnectionStateText;
        public string LastSynchronisationText => _model.LastSynchronisationText.Get();
        public string ConnectionStateTextColor => _model.ConnectionStateTextColor;

        public bool ProgressViewIsVisible => _model.ProgressViewIsVisible;
        public string ProgressText => _model.ProgressText;

        public BrarariaColor SendingIconColor => _model.SendingIconColor;
        public string SendingPercentageText => _model.SendingPercentageText;

        public BrarariaColor DownloadingIconColor => _model.DownloadingIconColor;
        public string DownloadingPercentageText => _model.DownloadingPercentageText;

        public BrarariaColor ProcessingIconColor => _model.ProcessingIconColor;
        public string ProcessingPercentageText => _model.ProcessingPercentageText;

        public bool ShowNormalSyncSendingIndicator => _model.ShowNormalSyncSendingIndicator;
        public bool ShowNormalSyncDownloadingIndicator => _model.ShowNormalSyncDownloadingIndicator;
        public bool ShowNormalSyncProcessingIndicator => _model.ShowNormalSyncProcessingIndicator;

        public bool ProcessOnlyViewIsVisible => _model.ProcessOnlyViewIsVisible;

        public bool ShowSendOnlySyncSendingIndicator => _model.ShowSendOnlySyncSendingIndicator;

        public bool SynchronisationIsVisible => _model.SynchronisationIsVisible;

        public bool SynchronisationCloseButtonIsVisible => _model.SynchronisationCloseButtonIsVisible;

        public bool SynchronisationStartButtonIsVisible => _model.SynchronisationStartButtonIsVisible;
        public string SynchronisationStartButtonText => _model.SynchronisationStartButtonText;

        public bool SynchronisationCancelButtonIsVisible => _model.SynchronisationCancelButtonIsVisible;
        public string SynchronisationCancelButtonText => _model.SynchronisationCancelButtonText;

        public string SynchronisationCloseButtonText => _model.SynchronisationCloseButtonText;
        public string SynchronisationWindowText => _model.SynchronisationWindowText;

        public bool SynchronisationGoOfflineButtonIsVisible => _model.SynchronisationGoOfflineButtonIsVisible;
        public string SynchronisationGoOfflineButtonText => _model.SynchronisationGoOfflineButtonText;

        /// <summary>
        /// Hands back the model's enumerable as it is, so the view sees whatever the model
        /// currently holds each time it reads this property.
        /// </summary>
        public IEnumerable<UiReceivingErrorTaskDataOutput> ErrorListItemsSourceOutput => _model.ErrorListItemsSourceOutput;

        /// <summary>
        /// These are delegates bound to _model's methods. Invoking them acts on the model directly,
        /// without going through an Execute method here.
        /// </summary>
        public Action<UiReceivingErrorTaskDataOutput> DeleteUiReceivingError => _model.DeleteUiReceivingErrorTask;
        public Action DeleteAllOpenReceivingErrorTask => _model.DeleteAllOpenReceivingErrorTask;
        public bool ShowErrorView => _model.ShowErrorView;
        public bool ErrorViewButtonIsVisible => _model.ErrorViewButtonIsVisible;
        public string ErrorViewSynchronisationButtonText => _model.ErrorViewSynchronisationButtonText;

        /// <summary>
        /// Counts come from observable model values and are read fresh on every access.
        /// </summary>
        public int OpenReadyForProcessingReceivingTasksCount => _model.OpenReadyForProcessingReceivingTasksCount.Get();
        public int OpenSendingTasksCount => _model.OpenSendingTasksCount.Get();


        //Actions:
        public void ExecuteHideSynchronisationViewCommand(bool forceClose)
        {
            // forceClose is passed through unchanged; the model decides what forcing the close
            // means.
            _model.HideSynchronisationRequest(forceClose);
        }

        public void ExecuteStartSynchronisationCommand()
        {
            // Starts synchronisation with a null argument, leaving the choice of what to sync to
            // the model.
            _model.StartSynchronisationRequest(null);
        }

        public void ExecuteCancelSynchronisationCommand()
        {
            _model.CancelSynchronisationRequest();
        }

        public void ExecuteGoOfflineSynchronisationCommand()
        {
            // Sends the same CancelSynchronisationRequest as ExecuteCancelSynchronisationCommand.
            _model.CancelSynchronisationRequest();
        }

        public void ExecuteHideShowErrorViewCommand()
        {
            // The model toggles the error view; ShowErrorView reflects the result.
            _model.HideShowErrorView();
        }

    }
}
