/*
 * Presents the state of the app's data synchronisation to the UI: window visibility, button
 * labels, connection state, progress and a short "last updated" text for the main menu. Most
 * read-only properties read their values from the session's CoreSynchronisation on every get; this
 * model caches none of them. After BindCore, core events arrive in UiSynchronisationEvent, which
 * turns changed field names into property notifications and routes connection steps, credential
 * prompts and sync results to the helpers below. A request's RemotingEventArgs is stored in
 * StartSynchronisationRequest and consumed when a success or failure result arrives, then cleared.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Brararia;
using Brararia.AppTranslation;
using LannoVex;
using LannoVex.BL;
using LannoVex.Extensions;
using LannoVex.Package_Management;
using LannoVex.TL;
using LannoVex.UI;
using static LannoVex.UI.UISynchronisation;
using EldeNo.ComplexDataTypes;
using EldeNo.Tools;
using TCPIPSocketCommunication;

namespace EldeNo.Model.AppSynchronisation
{
    public class SynchronisationModel : BaseModel
    {
        #region Properties

        /// <summary>
        /// Created once with the model and exposed read-only, so bindings always see the same
        /// theming instance.
        /// </summary>
        public SynchronizationWindowTheming SyncWindowTheming { get; } = new SynchronizationWindowTheming();

        #endregion

        #region Read-only

        /// <summary>
        /// Resolved from the current session on every access, so the model follows whatever
        /// CoreSynchronisation the session holds at that moment; with no session the getter yields
        /// null.
        /// </summary>
        private CoreSynchronisation CoreSynchronisation
        {
            get { return Session.GetInstance()?.CoreSynchronisation; }
        }

        /// <summary>
        /// Chooses the window title from the core's request type: a sync request shows the
        /// SYNCHRONIZATION translation, anything else the INITREQ one.
        /// </summary>
        public string SynchronisationWindowText
        {
            get
            {
                if (CoreSynchronisation.IsSyncRequest)
                {
                    return StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.SYNCHRONIZATION);
                }

                return StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.INITREQ);
            }
        }

        /// <summary>
        /// Several handlers check this flag before showing dialogs or resetting the window, so its
        /// value steers failure handling as well as the view.
        /// </summary>
        public bool SynchronisationIsVisible => CoreSynchronisation.WindowsStatus.SynchronisationIsVisible;

        public string SynchronisationCloseButtonText => DataBaseTextConstant.CLOSE;

        public bool SynchronisationCloseButtonIsVisible => CoreSynchronisation.WindowsStatus.SynchronisationCloseButtonIsVisible;

        public string SynchronisationStartButtonText => DataBaseTextConstant.SYNCHRONIZE;

        public bool SynchronisationStartButtonIsVisible => CoreSynchronisation.WindowsStatus.SynchronisationStartButtonIsVisible;

        public string SynchronisationCancelButtonText => DataBaseTextConstant.WINDOWCANCELBUTTON;

        public bool SynchronisationCancelButtonIsVisible => CoreSynchronisation.WindowsStatus.SynchronisationCancelButtonIsVisible;

        public string SynchronisationGoOfflineButtonText => DataBaseTextConstant.GO_OFFLINE;

        public bool SynchronisationGoOfflineButtonIsVisible => CoreSynchronisation.WindowsStatus.SynchronisationGoOfflineButtonIsVisible;

        public bool StatusViewIsVisible => CoreSynchronisation.WindowsStatus.StatusViewIsVisible;

        public bool ShowErrorView => CoreSynchronisation.WindowsStatus.ShowErrorView;


        /// <summary>
        /// Follows the TCP status at read time; UiSynchronisationEvent raises a change for it on
        /// each TcpConnectedEvent so the view re-reads it.
        /// </summary>
        public string ConnectionStateText
        {
            get
            {
                if (CoreSynchronisation.TcpStatus.IsOnline)
                {
                    return DataBaseTextConstant.ONLINE;
                }
                else
                {
                    return DataBaseTextConstant.OFFLINE;
                }
            }
        }

        /// <summary>
        /// Returned as colour names in text form, "Green" when online and "Red" otherwise, paired
        /// with ConnectionStateText.
        /// </summary>
        public string ConnectionStateTextColor
        {
            get
            {
                if (CoreSynchronisation.TcpStatus.IsOnline)
                {
                    return "Green";
                }
                else
                    return "Red";
            }
        }

        public bool ProgressViewIsVisible => CoreSynchronisation.WindowsStatus.ProgressViewIsVisible;
        public bool ProcessOnlyViewIsVisible => CoreSynchronisation.WindowsStatus.ProcessOnlyViewIsVisible;

        /// <summary>
        /// Passed through BuildOutput, so the text shown can differ from the core's raw progress
        /// text while a cancel is in progress or when the text is short.
        /// </summary>
        public string ProgressText => BuildOutput(CoreSynchronisation.TaskStatus.ProgressText);

        /// <summary>
        /// Each read converts the core's ARGB byte array into a new BrarariaColor; the downloading
        /// and processing colours below work the same way.
        /// </summary>
        public BrarariaColor SendingIconColor => BrarariaColor.FromByteArrayARGB(CoreSynchronisation.TaskStatus.SendingIconColor);

        public string SendingPercentageText => CoreSynchronisation.TaskStatus.SendingPercentageText;

        public BrarariaColor DownloadingIconColor => BrarariaColor.FromByteArrayARGB(CoreSynchronisation.TaskStatus.DownloadingIconColor);

        public string DownloadingPercentageText => CoreSynchronisation.TaskStatus.DownloadingPercentageText;

        public BrarariaColor ProcessingIconColor => BrarariaColor.FromByteArrayARGB(CoreSynchronisation.TaskStatus.ProcessingIconColor);

        public string ProcessingPercentageText => CoreSynchronisation.TaskStatus.ProcessingPercentageText;

        /// <summary>
        /// These four indicator flags are forwarded from the core's task status unchanged; they
        /// change in the view only through the RemotingTaskStatusEvent notifications.
        /// </summary>
        public bool ShowNormalSyncProcessingIndicator => CoreSynchronisation.TaskStatus.ShowNormalSyncProcessingIndicator;

        public bool ShowSendOnlySyncSendingIndicator => CoreSynchronisation.TaskStatus.ShowSendOnlySyncSendingIndicator;

        public bool ShowNormalSyncDownloadingIndicator => CoreSynchronisation.TaskStatus.ShowNormalSyncDownloadingIndicator;

        public bool ShowNormalSyncSendingIndicator => CoreSynchronisation.TaskStatus.ShowNormalSyncSendingIndicator;

        public string ErrorViewSynchronisationButtonText => DataBaseTextConstant.MESSAGES;
        
        public bool ErrorViewButtonIsVisible => CoreSynchronisation.WindowsStatus.ErrorViewButtonIsVisible;

        #endregion

        #region  Observables

        /// <summary>
        /// Unlike the read-only properties, these observables hold their own values and are set by
        /// the model's methods and handlers.
        /// </summary>
        public readonly ModelDependencyProperty<string> LastSynchronisationText = new ModelDependencyProperty<string>(nameof(LastSynchronisationText));
        public readonly ModelDependencyProperty<int> OpenSendingTasksCount = new ModelDependencyProperty<int>(nameof(OpenSendingTasksCount));
        public readonly ModelDependencyProperty<int> OpenReadyForProcessingReceivingTasksCount = new ModelDependencyProperty<int>(nameof(OpenReadyForProcessingReceivingTasksCount));
        /// <summary>
        /// Defaults to an empty string so the main menu shows nothing until
        /// UpdateMainMenuSimpleSyncStatus has run.
        /// </summary>
        public readonly ModelDependencyProperty<string> MainMenuSimpleSyncStatus = new ModelDependencyProperty<string>(nameof(MainMenuSimpleSyncStatus)).SetDefault("");

        #endregion

        #region Construcotrs

        /// <summary>
        /// Registers the observables with the base model and subscribes to the package manager's
        /// task event; core synchronisation events are not bound here but in BindCore.
        /// </summary>
        public SynchronisationModel()
        {
            //observables
            RegisterProperties(LastSynchronisationText);
            RegisterProperties(OpenSendingTasksCount, OpenReadyForProcessingReceivingTasksCount);
            RegisterProperties(MainMenuSimpleSyncStatus);

            //events
            UiPackageManagerAccess.OpenSendingReceivingTask += (sender, e) =>
            {
                // First throws if the event list lacks an entry for either issue, so each raise
                // must carry both the received-unprocessed and the open-sending counts.
                OpenReadyForProcessingReceivingTasksCount.Set(e.First(x => x.Target == UiPackageManagerAccess.TaskEventArgs.Issue.OpenReceivedUnprocessedMessages).TaskCount);
                OpenSendingTasksCount.Set(e.First(x => x.Target == UiPackageManagerAccess.TaskEventArgs.Issue.OpenSendingMessages).TaskCount);
            };
        }

        #endregion

        #region Bind core events

        /// <summary>
        /// Removing the handler before adding it keeps repeated BindCore calls from subscribing
        /// twice; removing a handler that is not attached does nothing.
        /// </summary>
        public void BindCore()
        {
            UnbindCore();
            
            UISynchronisation.UiSynchronisationEvent += UiSynchronisationEvent;
        }

        /// <summary>
        /// Makes BuildOutput replace progress text with a canceling message; the window-status
        /// handler clears it when the sync window becomes hidden.
        /// </summary>
        private bool _cancelingIsInProgress;

        /// <summary>
        /// Holds the arguments of the request in progress from StartSynchronisationRequest until a
        /// sync result or failure consumes them and sets this back to null.
        /// </summary>
        private LannoVex.TL.RemotingEventArgs _remotingEventArgs;

        private void UnbindCore()
        {
            UISynchronisation.UiSynchronisationEvent -= UiSynchronisationEvent;
        }

        /// <summary>
        /// The two counts are exclusive: when received tasks are ready for processing the sending
        /// count is forced to 0 and only the receiving count is computed, otherwise the reverse.
        /// </summary>
        public void UpdateOpenSendingTasksCount()
        {
            // With the database closed both counts keep their previous values.
            if (!UIDataBase.CheckDBIsOpen()) return;

            bool shouldCheckToProcessQueueAndSync = UISystemTableAccess.CheckReceivedTaskReadyForProcess();
            OpenSendingTasksCount.Set(shouldCheckToProcessQueueAndSync ? 0 : UISystemTableAccess.CalcOpenSendingTasksCount(false));
            OpenReadyForProcessingReceivingTasksCount.Set(shouldCheckToProcessQueueAndSync ? UISystemTableAccess.CalcSysReceivingTaskReadyForProcessingCount() : 0);
        }

        /// <summary>
        /// Clears the status before the work so that an exception, which is logged and not
        /// rethrown, leaves the menu text empty rather than stale.
        /// </summary>
        public void UpdateMainMenuSimpleSyncStatus()
        {
            try
            {
                MainMenuSimpleSyncStatus.Set("");
                UpdateMainMenuSimpleSyncStatusInternal(AsyncDownloadManagement.GetAllDownloadCount());
            }
            catch (Exception ex)
            {
                DebugUtil.LogError($"{nameof(SynchronisationModel)}->{nameof(UpdateMainMenuSimpleSyncStatus)}, exception:{ex.Message}, stack:{ex.StackTrace}");
            }
        }
        
        /// <summary>
        /// Same as UpdateMainMenuSimpleSyncStatus but takes a download count supplied by the caller
        /// instead of querying AsyncDownloadManagement.
        /// </summary>
        public void UpdateMainMenuSimpleSyncOpenDownloadStatus(int allDownloadCount)
        {
            try
            {
                MainMenuSimpleSyncStatus.Set("");
                UpdateMainMenuSimpleSyncStatusInternal(allDownloadCount);
            }
            catch (Exception ex)
            {
                DebugUtil.LogError($"{nameof(SynchronisationModel)}->{nameof(UpdateMainMenuSimpleSyncStatus)}, exception:{ex.Message}, stack:{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Builds a relative "updated ... ago" text from the last completed init-sync time, picking
        /// the coarsest unit that fits: seconds, minutes, hours, days, weeks, then months.
        /// </summary>
        private void UpdateMainMenuSimpleSyncStatusInternal(int allDownloadCount = 0)
        {
            // Every early return below leaves this empty value in place, so a closed database or a
            // missing last-sync date show no status.
            MainMenuSimpleSyncStatus.Set("");

            if (!UIDataBase.CheckDBIsOpen())
                return;

            // Any non-zero count, negative included, takes priority and shows the downloads text
            // instead of the sync age.
            if ( allDownloadCount != 0) {
                MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.DOWNLOADS, allDownloadCount));
                return;
            }

            var uiUserManagement = new UIUserManagement();
            DateTime date = uiUserManagement.LastInitSyncCompleteMessageDT;

            // DateTime.MinValue marks that no completed init sync is on record, so there is no age
            // to show.
            if (date == DateTime.MinValue)
            {
                return;
            }

            // Uses local time on both sides; a last-sync time in the future gives a negative span,
            // which lands in the first branch and shows RECENTLY_UPDATED.
            TimeSpan dif = DateTime.Now.Subtract(date);
            int minutes = (int)dif.TotalMinutes;

            // Example: 90 seconds gives minutes = 1 and TotalSeconds = 90 > 59, so UPDATE_MIN; 45
            // seconds gives RECENTLY_UPDATED.
            if (minutes < 2) // 0 and 1.x
            {
                if (dif.TotalSeconds > 59)
                {
                    MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_MIN));
                }
                else
                {
                    MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.RECENTLY_UPDATED));
                }
            }
            else if (minutes < 60) // 2-59
            {
                // Example: 37 minutes 50 seconds truncates to 37 and passes 37 to the UPDATE_MINS
                // text.
                MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_MINS,minutes));
            }
            else
            {
                // Reached only at 60 minutes or more; example: 150 minutes gives hours = 2, so
                // UPDATE_HOURS with 2.
                int hours = (int)dif.TotalHours;
                if (hours < 2) // 1 and 1.x
                {
                    MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_HOUR,hours));
                }
                else if (hours < 24) // 2-23
                {
                    MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_HOURS, hours));
                }
                else
                {
                    // Reached only at 24 hours or more; days is truncated, so 47 hours gives 1 and
                    // UPDATE_DAY.
                    int days = (int)dif.TotalDays;
                    if (days < 2) // 1 and 1.x
                    {
                        MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_DAY, days));
                    }
                    else if (days < 8) // 2-7
                    {
                        MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_DAYS, days));
                    }
                    else
                    {
                        // Weeks stay fractional for the thresholds; example: 10 days gives 1.43
                        // and UPDATE_WEEK with the fixed value 1, while 20 days gives 2.86 and
                        // UPDATE_WEEKS with 2.
                        double weeks = dif.TotalDays / 7;
                        if (weeks < 2) //7 - 13
                        {
                            MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_WEEK, 1));
                        }
                        else if (weeks < 4) //14 - 27
                        {
                            MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_WEEKS, (int)weeks));
                        }
                        else
                        {
                            // Example: 70 days gives weeks = 10 and months = 2.5, so UPDATE_MONTHS
                            // with 2.
                            double months = weeks / 4; //just assume a month consists of 4 weeks
                            // Here months is passed as a double rather than truncated like the
                            // other counts.
                            if (months <= 1)
                            {
                                MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_MONTH, months));
                            }
                            else
                            {
                                MainMenuSimpleSyncStatus.Set(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.UPDATE_MONTHS, (int)months));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shapes the progress text for ProgressText; the result depends on _cancelingIsInProgress
        /// as well as the input.
        /// </summary>
        private string BuildOutput(string input)
        {
            if (_cancelingIsInProgress)
            {
                // While canceling, the core's text is ignored and replaced by the canceling label
                // and the current time in full date/time pattern "F", formatted with the default
                // UI culture.
                return Environment.NewLine + DataBaseTextConstant.CANCELING + Environment.NewLine + DateTime.Now.ToString("F", CultureInfo.DefaultThreadCurrentUICulture);
            }
            else
            {
                // Inputs shorter than 50 characters get a leading line break; example: "Sending"
                // becomes an empty first line followed by "Sending", while longer texts pass
                // through unchanged.
                if (input.Length < 50)
                {
                    return Environment.NewLine + input;
                }

                return input;
            }
        }

        //Methods
        private void Instance_TcpClientServerConnectionEvent(TcpClientServerConnectionEventArgs e)
        {
            // Maps TCP connection step codes to status texts: 1, 2–3, 4–5 and 6–8 or 100 each
            // share one label, 10 means waiting for a result, and codes from 201 up report errors.
            string communicationStep = "";

            // Step codes without a case, such as 9, leave communicationStep empty and so change
            // nothing.
            switch (e.Step)
            {
                case 1:
                {
                    communicationStep = DataBaseTextConstant.REMOTE_STATE_1;
                    break;
                }

                case 2:
                case 3:
                {
                    communicationStep = DataBaseTextConstant.REMOTE_STATE_2;
                    break;
                }

                case 4:
                case 5:
                {
                    communicationStep = DataBaseTextConstant.REMOTE_STATE_3;
                    break;
                }

                case 6:
                case 7:
                case 8:
                case 100:
                {
                    communicationStep = DataBaseTextConstant.REMOTE_STATE_4;
                    break;
                }

                case 10:
                {
                    communicationStep = DataBaseTextConstant.REMOTE_DLSWAITFORRESULT;
                    break;
                }

                // Step 201 uses break rather than return, but because 201 is above 100 the final
                // check still skips setting the text.
                case 201:
                {
                    if (AppModel.Singleton.AppIsInForeground && SynchronisationIsVisible)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.CONNECT_FAILED + Environment.NewLine + e.SystemErrorMessage + Environment.NewLine);
                    }

                    HandleSyncFailed();
                    break;
                }
                case 1000:
                {
                    if (AppModel.Singleton.AppIsInForeground && SynchronisationIsVisible)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.CONNECT_FAILED + Environment.NewLine + e.SystemErrorMessage);
                    }

                    HandleSyncFailed();
                    return;
                }
                // Unlike the other error codes, 2000 only shows the error and does not run
                // HandleSyncFailed, so the stored request arguments and the window stay as they
                // are.
                case 2000:
                {
                    if (AppModel.Singleton.AppIsInForeground && SynchronisationIsVisible)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.CONNECT_FAILED + Environment.NewLine + e.SystemErrorMessage);
                    }

                    return;
                }
                // The certificate error is shown whenever the app is in the foreground, even if
                // the sync window is hidden.
                case 9000:
                {
                    if (AppModel.Singleton.AppIsInForeground)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(DataBaseTextConstant.REMOTE_CERTIFICATE_NOT_ALLOWED);
                    }

                    HandleSyncFailed();
                    return;
                }
                // This case shows its error without checking foreground or window visibility, then
                // runs the failure handling.
                case 9001:
                {
                    AppModel.Singleton.Dialogs.ShowSimpleError("CertificateIntThumbprintParts is not the same");
                    HandleSyncFailed();
                    return;
                }
            }

            // Only progress steps up to 100 with a known label update the observable, so error
            // codes never overwrite the last progress text.
            if (e.Step <= 100 && !string.IsNullOrEmpty(communicationStep))
            {
                LastSynchronisationText.Set(communicationStep);
            }
        }

        /// <summary>
        /// Read from the session's status directly rather than through CoreSynchronisation.
        /// </summary>
        public bool SyncProcessIsActive => Session.GetInstance().Status.Synchronisation.IsActive;

        /// <summary>
        /// Stores the arguments before starting so that the CoreSyncResult handler and
        /// HandleSyncFailed can hand them on later; a new call replaces any arguments still stored,
        /// and a call without arguments clears them.
        /// </summary>
        public void StartSynchronisationRequest(RemotingEventArgs remotingEventArgs = null)
        {
            _remotingEventArgs = remotingEventArgs;

            CoreSynchronisation.StartSynchronisationRequest(_remotingEventArgs);
        }

        public void StartResetDbRequest()
        {
            CoreSynchronisation.StartResetDbRequest();
        }

        /// <summary>
        /// forceClose is passed through to the core's window status; TcpLoginCredentialsPromptEvent
        /// uses true, the other callers the default false.
        /// </summary>
        public void HideSynchronisationRequest(bool forceClose = false)
        {
            CoreSynchronisation.WindowsStatus.HideSyncStatus(forceClose);
        }
        
        public void HideShowErrorView()
        {
            CoreSynchronisation.WindowsStatus.HideShowErrorView();
        }

        /// <summary>
        /// The early return means the login lock is released only when the view is actually being
        /// opened.
        /// </summary>
        public void ShowSynchronisationView()
        {
            if (SynchronisationIsVisible) return;

            // Clearing the login lock happens before the core shows the window.
            AppModel.Singleton.LoginProcessIsLocked.Set(false);

            CoreSynchronisation.WindowsStatus.ShowSyncStatus();
        }

        private void SetDefaults()
        {
            ShowErrorViewWasUserRequested = false;
        }

        //EventHandler
        private void UiSynchronisationEvent(object sender, UISynchronisationEventArgs e)
        {
            // Dispatches core synchronisation events by source; field names carried in the event
            // are used as this model's property names when raising notifications.
            switch (e.EventRaisedFrom)
            {
                // Task status changes are forwarded name for name, so the core's field names must
                // match the forwarding properties above.
                case Raised.RemotingTaskStatusEvent:
                {
                    {
                        if (e.ChangedValueFieldNames != null)
                        {
                            foreach (string fieldname in e.ChangedValueFieldNames)
                            {
                                NotifyPropertyChanged(fieldname);
                            }
                        }

                        break;
                    }
                }

                // Window status changes are forwarded the same way, with extra handling for the
                // last-sync text and for the window closing.
                case Raised.WindowStatusEvent:
                {
                    {
                        if (e.ChangedValueFieldNames != null)
                        {
                            foreach (string fieldname in e.ChangedValueFieldNames)
                            {
                                // The observable is rebuilt with the LASTSYNC label as prefix
                                // before the notification for the same name goes out.
                                if (fieldname == nameof(LastSynchronisationText))
                                {
                                    LastSynchronisationText.Set(DataBaseTextConstant.LASTSYNC + ": " + CoreSynchronisation.WindowsStatus.LastSynchronisationText);
                                }

                                // Clearing the canceling flag before notifying lets bound views
                                // that re-read ProgressText get the core's text again rather than
                                // the canceling message.
                                if (fieldname == nameof(SynchronisationIsVisible) && SynchronisationIsVisible == false)
                                {
                                    _cancelingIsInProgress = false;
                                }

                                NotifyPropertyChanged(fieldname);

                                // The login-in-progress flag is cleared only after the visibility
                                // notification has been raised.
                                if (fieldname == nameof(SynchronisationIsVisible) && SynchronisationIsVisible == false)
                                {
                                    AppModel.Singleton.LoginInProgress.Set(false);
                                }
                            }
                        }

                        break;
                    }
                }

                // The original event arguments are cast back to TCP connection arguments and
                // handled by the step mapping above.
                case Raised.TcpClientServerConnectionEvent:
                {
                    Instance_TcpClientServerConnectionEvent(e.OrgEventArgs as TcpClientServerConnectionEventArgs);
                    break;
                }
                case Raised.TcpConnectedEvent:
                {
                    NotifyPropertyChanged(nameof(ConnectionStateTextColor));
                    NotifyPropertyChanged(nameof(ConnectionStateText));
                    break;
                }
                case Raised.TcpLoginCredentialsPromptEvent:
                {
                    TcpLoginCredentialsPromptEvent();
                    break;
                }
                case Raised.RequestOAuthTokenFromUi:
                {
                    AppModel.Singleton.SendUiSignalToRequestOAuthToken(e.Additional as RemoteOAuthProperties);
                    break;
                }
                // Handles results from the core sync: success or failure, a failure message, or a
                // server request to hide the window.
                case Raised.CoreSyncResult:
                {
                    if (e.ChangedValueFieldNames != null)
                    {
                        // Name mapping is important because of mutual communication between processes that could use different version numbers
                        // No switch because in this case compile check for syntax in other processes will not work
                        foreach (string fieldname in e.ChangedValueFieldNames)
                        {
                            // Checked by name with if statements rather than a switch; the
                            // existing comment above gives the reason.
                            if (fieldname == nameof(CoreSynchronisation.CoreSyncResult.SynchronisationResult))
                            {
                                SessionStatus.SetDisplayIdleTime(false);
                                // Copies the stored arguments into a new RemotingEventArgs,
                                // because the stored reference is set to null once this result has
                                // been handled.
                                RemotingEventArgs args;
                                if (_remotingEventArgs == null)
                                {
                                    args = null;
                                }
                                else
                                {
                                    args = new RemotingEventArgs(_remotingEventArgs.Command
                                        , _remotingEventArgs.SuccessScriptCode
                                        , _remotingEventArgs.FailureScriptCode
                                        , _remotingEventArgs.CurrentTbl
                                        , _remotingEventArgs.CurrentSelectedRecTbl
                                        , _remotingEventArgs.SrcTblId
                                        , _remotingEventArgs.Context
                                        , _remotingEventArgs.IsSilentCall
                                        , _remotingEventArgs.SyncBehavior
                                        , _remotingEventArgs.AdditionCommand);
                                }

                                switch (CoreSynchronisation.CoreSyncResult.SynchronisationResult)
                                {
                                    case CoreSynchronisationResult.SyncResult.Failure:
                                    {
                                        HandleSyncFailed();
                                        break;
                                    }

                                    // On success the copied arguments go to SyncFinished and the
                                    // session's open-task counter is reset to 0.
                                    case CoreSynchronisationResult.SyncResult.Success:
                                    {
                                        AppModel.Singleton.SyncFinished(args);
                                        LannoVex.BL.Session.GetInstance().AllOpenTaskMax100Counter = 0;
                                        break;
                                    }
                                }

                                // Cleared after either outcome, so a later failure message in the
                                // same or another event no longer sees the request's arguments.
                                _remotingEventArgs = null;
                            }

                            // If SynchronisationResult came earlier in the same list,
                            // _remotingEventArgs is already null here, so the failure dialog is
                            // shown.
                            if (fieldname == nameof(CoreSynchronisation.CoreSyncResult.SyncFailureMessage))
                            {
                                SessionStatus.SetDisplayIdleTime(false);

                                // For a silent call the dialog is suppressed unless the failure
                                // parameter is "#DEVICEDELETED#"; the return leaves the whole
                                // handler, so field names after this one are not processed.
                                if (_remotingEventArgs != null && _remotingEventArgs.IsSilentCall && CoreSynchronisation.CoreSyncResult.SyncFailureParameter != "#DEVICEDELETED#")
                                {
                                    return;
                                }

                                AppModel.Singleton.Dialogs.ShowSimpleError(CoreSynchronisation.CoreSyncResult.SyncFailureMessage);
                            }

                            // This name is matched as a literal string, as there is no member of
                            // that name on the result object.
                            if (fieldname == "HideSynchronisationRequest")
                            {
                                SessionStatus.SetDisplayIdleTime(false);

                                // Hide sync window if it is visible (if the server request hiding)
                                HideSynchronisationRequest();
                            }
                        }
                    }

                    break;
                }
            }
        }

        /// <summary>
        /// Handles the core's request for new login credentials by closing the sync window, asking
        /// for the password and restarting synchronisation once it is entered.
        /// </summary>
        private void TcpLoginCredentialsPromptEvent()
        {
            // forceClose is true here so the window is hidden before the password dialog is added.
            HideSynchronisationRequest(true);

            AppModel.Singleton.Dialogs.AddDialog(DialogManager.Dialog.CreatePasswordRequest(DataBaseTextConstant.PASSWORDCHANGEDREENTER, dialog =>
            {
                // Creates the session's credentials-update object only when it is missing, so an
                // existing one is kept.
                if (Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin == null)
                {
                    Session.GetInstance().CredentialsUpdateAfterSuccessfulRemoteLogin = new CredentialUpdateAfterSuccessfulRemoteLogin();
                }

                // The entered text is taken from the dialog manager's current dialog at callback
                // time, not from the dialog parameter.
                Session.GetInstance().PW = AppModel.Singleton.Dialogs.CurrentDialog.Get().InputText;

                // Restarts through the shared SyncModel and without arguments, which clears any
                // stored request arguments.
                AppModel.Singleton.SyncModel.ShowSynchronisationView();
                AppModel.Singleton.SyncModel.StartSynchronisationRequest();
            }));
        }

        /// <summary>
        /// Reports the failure with the current request arguments before clearing them; the window
        /// is reset and hidden only when it is visible.
        /// </summary>
        private void HandleSyncFailed()
        {
            AppModel.Singleton.SyncFailed(_remotingEventArgs);
            _remotingEventArgs = null;

            if (SynchronisationIsVisible)
            {
                CoreSynchronisation.WindowsStatus.ResetSyncForFailure();
                HideSynchronisationRequest();
            }
        }

        /// <summary>
        /// Cancellation is logged through the error log and then handed to the core.
        /// </summary>
        public void CancelSynchronisationRequest()
        {
            DebugUtil.LogError("User CancelSynchronisationRequest");
            CoreSynchronisation.CancelSynchronisationRequest();
        }
        
        #region ReceivingErrorView

        /// <summary>
        /// Only the SetDefaults method shown here resets it to false.
        /// </summary>
        public bool ShowErrorViewWasUserRequested { get; set; }
        
        /// <summary>
        /// Rebuilt on every get, so notifying this name makes bound lists query the open receiving
        /// error tasks again; with the database closed an empty list is returned.
        /// </summary>
        public List<UiReceivingErrorTaskDataOutput> ErrorListItemsSourceOutput
        {
            get
            {
                if (!UIDataBase.CheckDBIsOpen())
                    return new List<UiReceivingErrorTaskDataOutput>();

                return UiReceivingErrorTaskDataOutput.GetOpenReceivingErrorTasks();
            }
        }

        /// <summary>
        /// Deletes one error task by its entry number and type; on success the list is re-read and
        /// the window status checks whether the error view still needs to be shown.
        /// </summary>
        public void DeleteUiReceivingErrorTask(UiReceivingErrorTaskDataOutput task)
        {
            new UISystemTableAccess().DeleteOpenReceivingErrorTask(task.EntryNo, task.Type, () =>
            {
                NotifyPropertyChanged(nameof(ErrorListItemsSourceOutput));
                CoreSynchronisation?.WindowsStatus?.CheckErrorViewNeedsToDisplay();
            }, () =>
            {
                AppModel.Singleton.Dialogs.ShowSimpleError("Could not delete current Error");
            });
        }
        /// <summary>
        /// Same flow as the single delete but for all open receiving error tasks, with a more
        /// general failure message.
        /// </summary>
        public void DeleteAllOpenReceivingErrorTask()
        {
            new UISystemTableAccess().DeleteAllOpenReceivingErrorTasks(() =>
            {
                NotifyPropertyChanged(nameof(ErrorListItemsSourceOutput));
                CoreSynchronisation?.WindowsStatus?.CheckErrorViewNeedsToDisplay();
            }, () =>
            {
                AppModel.Singleton.Dialogs.ShowSimpleError("Could not perform current request");
            });
        }
        #endregion
        #endregion
    }
}
