/*
 * Holds the members every page view model shares, reading each one from the PageModel given to the
 * constructor at the moment it is asked for. It builds a ClosePage command, reports whether a card
 * page's record is deleted or the model is still cached, and routes the after-open UI step to the
 * card or list page model.
 */
using System;
using Android.Views;
using Brararia.AndroidApp.Bindings;
using EldeNo;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card;
using static EldeNo.Model.PageModel;

namespace Brararia.AndroidApp.ViewModel
{
    /// <summary>
    /// Collects for each page general members as ProgressIsActive, ..
    /// Since Properties are bindend directly on inner properties,
    /// those members are required to update the UI after reopen.
    /// </summary>
    public class PageViewModel : AndroidBaseViewModel
    {
        readonly PageModel _model;


        public int PageId { get { return _model.PageId; } }
        public string Title { get { return _model.Title.Get(); } }

        public bool NewModelAvailable => _model.NewModelAvailable;

        /// <summary>
        /// True only when App.AppModel, its PageModels and a model for this PageId all exist. Any
        /// null along the chain gives false instead of throwing.
        /// </summary>
        public bool CheckModelIsStillCached => App.AppModel?.PageModels?.GetPageModel(PageId) != null;

        public bool IsClosedByHomeCall => _model.IsClosedByGoHomeCall;

        public PageOrientation Orientation => _model.Orientation;

        public bool RecordIsDeleted
        {
            get
            {
                try
                {
                    // A missing model counts as deleted, and a card page model counts as deleted
                    // when its record is. Every other page model gives false.
                    bool isDeleted = _model == null
                                     || (_model is CardPageModel cardModel
                                         && cardModel.RecordModel.IsDeleted);
                    return isDeleted;
                }
                catch (Exception exception)
                {
                    DebugUtil.LogError($"PageViewModel->RecordIsDeleted, model:{_model?.GetType()}, exception:{exception.Message}, stack:{exception.StackTrace}");
                    // If the check throws, for example on a null RecordModel, the error is logged.
                    // Card page models are then treated as deleted and other models as not.
                    return _model is CardPageModel;
                }
            }
        }

        public PageViewModel(PageModel model) : base(model)
        {
            System.Diagnostics.Debug.WriteLine("PageViewModel:");

            _model = model;

            // Executable only while the model is not already closing; the action calls Close with
            // two true arguments.
            ClosePage = new RelayCommand(() => { _model.Close(true, true); },
                                         () => { return !(_model.IsClosing.Get()); });
        }

        public RelayCommand ClosePage { get; private set; }

        /// <summary>
        /// Manipulation to the UI may only happen after the view is opened!
        /// </summary>
        public void ReadyToProcessOnOpenUIManipulation()
        {
            // Only card and list page models have an after-open step; for any other page type this
            // call does nothing.
            if (_model is CardPageModel cpm)
            {
                cpm.ReadyToProcessOnFinishOpenUiManipulation();
            }
            else if (_model is ListPageModel lpm)
            {
                lpm.ReadyToProcessOnOpenUIManipulation();
            }
        }
        public bool IsClosed => _model.IsClosed.Get();
        public bool IsClosing => _model.IsClosing.Get();

        public bool HideSoftKeyboard => _model.HideSoftKeyboard.Get();

        public bool PageShowPageMenu => true;

    }
}
