/*
 * Base screen for pages driven by a page model and a page view model. OnCreate looks up the page
 * model by the PageId intent extra, or by 0 for LoginPageActivity, and finishes at once when none
 * is found; a subclass then calls Init to attach its view model. From OnResume until OnPause or
 * OnStop, the view models are subscribed through a shared BindingLifeCycleManager, and property
 * bindings are registered under this instance's BindingActivityId so they can be removed without
 * touching other screens. A replaced, uncached or deleted page model, or a changed global zoom, is
 * handled by starting a fresh activity for the same PageId and finishing this one. Bindings also
 * drive a blocking overlay, the synchronisation dialog, the OAuth web view, the page menu, and
 * alert dialogs taken from the shared dialog manager.
 */
using System;
using System.Collections.Generic;
using AndroidX.AppCompat.App;
using AndroidX.AppCompat.Widget;
using AndroidX.RecyclerView.Widget;
using Brararia.AndroidApp.BrarariaOAuthentication;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer;
using Brararia.AndroidApp.ViewLayer.AlertDialogMenuChooser;
using Brararia.AndroidApp.ViewLayer.LoginPage;
using Brararia.AndroidApp.ViewLayer.ViewHolder;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.ViewModel.Card;
using Brararia.AppTranslation;
using Android.Text.Method;
using Android.Text;
using Android.Widget;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Views;
using Brararia.AndroidApp.Extensions.Binding;
using LannoVex;
using LannoVex.Extensions;
using EldeNo;
using EldeNo.Model;
using EldeNo.Model.LoginPage;
using EldeNo.Model.MainMenuPage;
using EldeNo.Script.Sfa;
using EldeNo.Tools;
using DialogManager = EldeNo.Model.DialogManager;

namespace Brararia.AndroidApp.Bindings
{
    /// <summary>
    /// Subclasses are expected to call Init from their own OnCreate once CancelOnCreate is false,
    /// because OnResume and OnBackPressed read the view model that Init stores.
    /// </summary>
    public abstract class BindingActivity : AppCompatActivity
    {
        public PageModel PageModel { get; private set; }
        public SfaPageCollection OnlinePageSfaCollection { get; private set; }
        public ViewManager ViewManager { get; private set; }
        /// <summary>
        /// Key into App.AppModel.PageModels. It is also passed to MvvmHelper.StartActivity when the
        /// page is reopened, so the replacement instance shows the same page.
        /// </summary>
        private int PageId { get; set; }

        public readonly BindingLifeCycleManager Bindings = new BindingLifeCycleManager();
        private readonly SyncDialogViewHolder _syncDialogViewHolder = new SyncDialogViewHolder();
        private readonly BrarariaOAuthenticationWebView _brarariaOAuthentication = new BrarariaOAuthenticationWebView();
        /// <summary>
        /// OnCreate overwrites this with App.GlobalZoomFactor. OnResume compares it with the
        /// current factor, so a page created at 100 and resumed at 120 is started again.
        /// </summary>
        private int _zoomFactorOnCreation = 100;

        private AppViewModel _appViewModel => App.AppViewModel;
        /// <summary>
        /// Set only by Init.
        /// </summary>
        private PageViewModel _viewModel;
        /// <summary>
        /// The alert currently shown for the dialog manager; UpdateDialogState dismisses it before
        /// building the next one.
        /// </summary>
        private AlertDialog _shownDialogView;
        /// <summary>
        /// Set by ReopenPageWithNewModel so that Finish does not call OnUiClosed on the page model
        /// the replacement activity will use.
        /// </summary>
        private bool _isReloading;
        /// <summary>
        /// Passed as BindingId and to UnRegisterAllProperties, so only the registrations made by
        /// this screen are removed from the shared view models.
        /// </summary>
        protected readonly int BindingActivityId;

        /// <summary>
        /// Created by CreateBlockingView. While it is null, the IsUiLocked binding is not
        /// registered.
        /// </summary>
        protected View _blockingView;
        private ProgressBar _progressBar;
        private TextView _waitTextView;

        protected BindingActivity()
        {
            // Incrementing before reading gives each new instance a number one higher than the
            // previously constructed one.
            App.BindingActivityId++;
            BindingActivityId = App.BindingActivityId;
        }


        protected override void OnCreate(Bundle savedInstanceState)
        {
            // Lets OnPostResume trigger ReadyToProcessOnOpenUIManipulation for this instance only
            // once.
            _canCallReadyToProcessOnOpenUiManipulation = true;
            _zoomFactorOnCreation = App.GlobalZoomFactor;


            if (this is LoginPageActivity)
            {
                PageId = 0; // Prevent Pageingerruption while polling and logining in, that could happen with Restoring view with wrong pageid
            }
            else
            {
                // A missing extra yields -1.
                PageId = this.Intent.GetIntExtra("PageId", -1);
            }

            PageModel = App.AppModel.PageModels.GetPageModel(PageId);
            if (PageModel is OnlinePageModel)
            {
                OnlinePageSfaCollection = ((OnlinePageModel)PageModel).Sfa;
            }
            
            // base.OnCreate still has to run before Finish, because Android requires the super
            // call even for an activity that closes right away.
            if (PageModel == null)
            {
                base.OnCreate(savedInstanceState);
                Finish();
                return;
            }

            base.OnCreate(savedInstanceState);

            // Always false at this point, since the null case has already returned; CancelOnCreate
            // exposes the same test to subclasses.
            if (GetCancelOnCreate())
            {
                return;
            }
            ViewManager = new ViewManager("Activity", savedInstanceState);

            // Bind Dialog system runtime
            var dialogModelBase = new DummyViewModel(AppModel.Singleton.Dialogs);
            // Calls UpdateDialogState when the shared dialog manager's current dialog changes. The
            // wrapper view model is added to Bindings, so this link follows the bind and unbind
            // cycle.
            new ViewBinding(dialogModelBase, AppModel.Singleton.Dialogs.CurrentDialog.DefaultName, UpdateDialogState);

            Bindings.AddViewModels(_appViewModel, dialogModelBase);
        }

        protected bool GetCancelOnCreate()
        {
            return PageModel == null;
        }

        protected bool CancelOnCreate => GetCancelOnCreate();

        /// <summary>
        /// Registers a binding of this screen (see BindingExtensions).
        /// </summary>
        protected void SetBinding(string controlPropertyRealName, Binding binding)
        {
            BindingExtensions.SetBinding(this, controlPropertyRealName, binding);
        }

        private string GetPageCode()
        {
            return this.PageModel?.PageCode;
        }

        protected override void OnStart()
        {
            DebugUtil.Log("BindingActivity->OnStart:" + GetPageCode());
            base.OnStart();

            App.SetApplicationInTheForeground();

            if (PageModel.NewModelAvailable)
            {
                // The App should be really fast but is sometimes even too fast. Then the App starts the list page but cannot finish it in "OnStart" because I havent finished showing it.
                // In this case we have a doubled list. ReopenPageWithNewModel is here for Login Page, doesnt hurt all other pages (or does now or in the future)
                ReopenPageWithNewModel();
                return;
            }
            else if (PageModel.IsClosedByGoHomeCall)
            {
                // Zero animation ids suppress the transition, so the page vanishes without
                // animation on a go-home close.
                this.OverridePendingTransition(0, 0);
                Finish();
                return;
            }
        }

        protected override void OnStop()
        {
            DebugUtil.Log("BindingActivity->OnStop:" + GetPageCode());
            base.OnStop();

            // OnPause normally unbinds first; UnbindViewModels ignores the repeated call.
            Bindings.UnbindViewModels();
            UnregisterViewModelsProperties();

            App.SetApplicationInTheForeground();
        }

        protected override void OnPause()
        {
            DebugUtil.Log("BindingActivity->OnPause:" + GetPageCode());
            base.OnPause();

            // Released again in OnResume, on both the reopen path and the normal path.
            AppModel.Singleton.Queue.PauseQueueUi = true;

            Bindings.UnbindViewModels();

            if (PageModel is LoginPageModel)
            {
                NotificationHelper.LastActivity = null;
            }

            UnregisterViewModelsProperties();
        }

        protected override void OnResume()
        {
            DebugUtil.Log("BindingActivity->OnResume:" + GetPageCode());
            base.OnResume();

            // Cleared on every resume, before any of the early returns below.
            AppModel.Singleton.LoginProcessIsLocked.Set(false);

            if (_viewModel.IsClosedByHomeCall)
            {
                return;
            }

            // A replaced, no longer cached or deleted model is not rebound; the page is started
            // again with fresh data instead.
            if (_viewModel.NewModelAvailable || !_viewModel.CheckModelIsStillCached || _viewModel.RecordIsDeleted)
            {
                AppModel.Singleton.Queue.PauseQueueUi = false;
                ReopenPageWithNewModel();
                return;
            }

            // Property registrations and page-model events are attached before the view models are
            // subscribed.
            RegisterPageEvents();
            Bindings.BindViewModels();
            // A dialog added while this screen was not bound (being created or paused) is shown now.
            UpdateDialogState();

            NotificationHelper.UpdatePersistingNotification(this);

            // The login page is exempt from the zoom check; any other page created under a
            // different factor is started again.
            if (_zoomFactorOnCreation != App.GlobalZoomFactor && !(PageModel is LoginPageModel))
            {
                ReopenPageWithNewModel();
            }

            AppModel.Singleton.Queue.PauseQueueUi = false;

            if (_viewModel is CardPageViewModel cardPageViewModel)
            {
                // The Task.Run will prevent the ui freeze on cardPage ListViewAdapter creation
                TaskUtil.Run(() =>
                {
                    // Failures in the background task are only logged, so they cannot crash the
                    // resume.
                    try
                    {
                        cardPageViewModel.OnAfterResumeExecuteRetainNotifies();
                    }
                    catch (Exception e)
                    {
                        DebugUtil.LogError("BindingActivity->OnResume, exception:" + e.Message + ", stack:" + e.StackTrace);
                    }
                });
            }
        }

        protected override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            ViewManager.OnSaveInstanceState(outState);
        }

        /// <summary>
        /// Set in OnCreate and cleared on the first post-resume, so later resumes of the same
        /// instance do not repeat the call.
        /// </summary>
        private bool _canCallReadyToProcessOnOpenUiManipulation;
        protected override void OnPostResume()
        {
            DebugUtil.Log("BindingActivity->OnPostResume:" + GetPageCode());
            base.OnPostResume();

            // OnPostResume is called after all layouting is done. Every UI Work must show after this call!
            // If UI-Work is made before this call, it could lead to crash because RecyclerView is not ready yet.
            if (_canCallReadyToProcessOnOpenUiManipulation)
            {
                _canCallReadyToProcessOnOpenUiManipulation = false;
                // Runs off the UI thread; the null-conditional call does nothing while no view
                // model has been set.
                TaskUtil.Run(() =>
                {
                    _viewModel?.ReadyToProcessOnOpenUIManipulation();
                });
            }
        }

        public override void Finish()
        {
            DebugUtil.Log("BindingActivity->Finish:" + GetPageCode());
            base.Finish();

            // Detaches the page immediately rather than waiting for OnPause and OnStop; both calls
            // tolerate being repeated later.
            Bindings.UnbindViewModels();
            UnregisterViewModelsProperties();

            // A reload keeps the page model open for the replacement activity; any other finish
            // reports the UI as closed.
            if (!_isReloading)
            {
                PageModel?.OnUiClosed();
            }
        }

        /// <summary>
        /// Stores the view model, takes its title and adds it to Bindings (a second add throws
        /// there), then applies the requested orientation.
        /// </summary>
        protected void Init(PageViewModel viewModel)
        {
            DebugUtil.Log("BindingActivity->Init:" + GetPageCode());
            _viewModel = viewModel;
            Title = _viewModel.Title;
            Bindings.AddViewModels(_viewModel);

            // The User variants follow the sensor within landscape or portrait, while
            // LandscapeRight, LandscapeLeft, PortraitUp and PortraitDown pin one fixed rotation.
            // Default and unknown values leave the current setting unchanged.
            switch (_viewModel.Orientation)
            {
                default:
                    break;
                case EldeNo.Model.PageModel.PageOrientation.Default:
                    break;
                case EldeNo.Model.PageModel.PageOrientation.Landscape:
                    this.RequestedOrientation = ScreenOrientation.UserLandscape;
                    break;
                case EldeNo.Model.PageModel.PageOrientation.LandscapeRight:
                    this.RequestedOrientation = ScreenOrientation.Landscape;
                    break;
                case EldeNo.Model.PageModel.PageOrientation.LandscapeLeft:
                    this.RequestedOrientation = ScreenOrientation.ReverseLandscape;
                    break;
                case EldeNo.Model.PageModel.PageOrientation.Portrait:
                    this.RequestedOrientation = ScreenOrientation.UserPortrait;
                    break;
                case EldeNo.Model.PageModel.PageOrientation.PortraitUp:
                    this.RequestedOrientation = ScreenOrientation.Portrait;
                    break;
                case EldeNo.Model.PageModel.PageOrientation.PortraitDown:
                    this.RequestedOrientation = ScreenOrientation.ReversePortrait;
                    break;
            }
        }

        private void RegisterPageEvents()
        {
            // Unregistering first keeps a repeated resume from attaching the page-model handlers
            // twice; removing a handler that is not attached does nothing.
            UnregisterViewModelsProperties();

            RegisterViewModelsProperties();

            AppModel.Singleton.PageModels.PageModelUpdateInProgress += PageModels_PageModelUpdateInProgress;
            AppModel.Singleton.PageModels.PageModelUpdateCancelled += PageModels_PageModelUpdateCancelled;
            AppModel.Singleton.PageModels.PageModelsUpdated += PageModels_PageModelsUpdated;
        }

        /// <summary>
        /// Removes every registration made under BindingActivityId from the page, app and
        /// synchronisation view models, and detaches the page-model handlers.
        /// </summary>
        protected virtual void UnregisterViewModelsProperties()
        {
            _viewModel?.UnRegisterAllProperties(BindingActivityId);
            _appViewModel?.UnRegisterAllProperties(BindingActivityId);
            App.SynchronisationViewModel?.UnRegisterAllProperties(BindingActivityId);

            AppModel.Singleton.PageModels.PageModelUpdateInProgress -= PageModels_PageModelUpdateInProgress;
            AppModel.Singleton.PageModels.PageModelUpdateCancelled -= PageModels_PageModelUpdateCancelled;
            AppModel.Singleton.PageModels.PageModelsUpdated -= PageModels_PageModelsUpdated;
        }

        /// <summary>
        /// Each Binding gives a source, a property path, a getter and a UIValue callback that
        /// receives the new value and an activity flag. The callbacks here act only when the flag
        /// is true, and they route view changes through SetUiValue so they run on the UI thread.
        /// </summary>
        protected virtual void RegisterViewModelsProperties()
        {
            // The callback returns whether the overlay is currently visible.
            _blockingView?.SetBinding(nameof(_appViewModel.IsUiLocked), new Binding
            {
                Source = _appViewModel,
                Path = NameReaderExtensions.GetName<AppViewModel>(_appViewModel, model => model.IsUiLocked),
                SourceValue = () => _appViewModel.IsUiLocked,
                BindingId = this.BindingActivityId,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2)
                    {
                        if (arg1 is bool newValue)
                        {
                            SetUiValue(() =>
                            {
                                SetBlockingVisibility(newValue ? ViewStates.Visible : ViewStates.Gone);
                            }, nameof(_appViewModel.IsUiLocked));
                        }
                    }
                    return _blockingView.Visibility == ViewStates.Visible;
                }
            });

            // When IsClosed becomes true, the page slides down and finishes. A false value returns
            // false, and an inactive or non-bool call returns null.
            this.SetBinding(nameof(_viewModel.IsClosed), new Binding
            {
                Source = _viewModel,
                Path = NameReaderExtensions.GetName<PageViewModel>(_viewModel, x => x.IsClosed),
                SourceValue = () => _viewModel.IsClosed,
                BindingId = this.BindingActivityId,
                CompareValues = false,
                UIValue = (obj, bindingPresentationIsActive) =>
                {
                    if (obj is bool value && bindingPresentationIsActive)
                    {
                        if (value)
                        {
                            SetUiValue(() =>
                            {
                                OverridePendingTransition(
                                    Resource.Animation.SlideDownOut,
                                    Resource.Animation.SlideDownOut);
                                Finish();
                            });
                            return true;
                        }

                        return false;
                    }
                    return null;
                }
            });

            // Makes sure App.SynchronisationViewModel exists before the binding below reads it.
            App.CheckAppSynchronisationViewModel();

            this.SetBinding(nameof(App.SynchronisationViewModel.SynchronisationIsVisible), new Binding
            {
                Source = App.SynchronisationViewModel,
                Path = NameReaderExtensions.GetName<SyncViewModel>(App.SynchronisationViewModel, x => x.SynchronisationIsVisible),
                SourceValue = () => App.SynchronisationViewModel.SynchronisationIsVisible,
                BindingId = this.BindingActivityId,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2)
                    {
                        if (arg1 is bool newValue)
                        {
                            // Each show request increments SyncWindowId and hides a dialog still
                            // on screen before showing the holder again with the new id.
                            if (newValue)
                            {
                                SetUiValue(() =>
                                {
                                    // We Restart Sync by reset the ID. First, we need to know when new Synchronization Showing requests come in
                                    App.SynchronisationViewModel.SyncWindowId++;
                                    if (_syncDialogViewHolder != null && _syncDialogViewHolder.IsBeingPresented)
                                    {
                                        SetUiValue(() =>
                                        {
                                            _syncDialogViewHolder?.Hide();
                                        }, nameof(App.SynchronisationViewModel.SynchronisationIsVisible));
                                    }
                                    _syncDialogViewHolder?.Show(this, App.SynchronisationViewModel.SyncWindowId);
                                });
                            }
                            else
                            {
                                SetUiValue(() =>
                                {
                                    _syncDialogViewHolder?.Hide();
                                });
                            }
                        }
                    }
                    return _syncDialogViewHolder?.IsBeingPresented;
                }
            });

            this.SetBinding(nameof(_viewModel.PageShowPageMenu), new Binding
            {
                Source = _viewModel,
                Path = NameReaderExtensions.GetName<PageViewModel>(_viewModel, x => x.PageShowPageMenu),
                SourceValue = () => _viewModel.PageShowPageMenu,
                BindingId = this.BindingActivityId,
                CompareValues = false,
                ReadInitValue = false,
                UIValue = OnPageShowPageMenuChanged
            });

            // i have made a reader property dummy because the model property return value is nullable object
            this.SetBinding(nameof(_appViewModel.GetRequestOAuthToken), new Binding
            {
                Source = _appViewModel,
                Path = NameReaderExtensions.GetName<AppViewModel>(_appViewModel, x => x.RequestOAuthToken),
                SourceValue = () => _appViewModel.RequestOAuthToken,
                BindingId = this.BindingActivityId,
                CompareValues = false,
                UIValue = (arg1, arg2) =>
                {
                    // A RemoteOAuthProperties request replaces any OAuth web view still presented
                    // with a new one carrying the current SyncWindowId; the callback returns null
                    // in every case.
                    if (arg2)
                    {
                        if (arg1 is RemoteOAuthProperties requestProperties)
                        {
                            SetUiValue(() =>
                            {
                                if (_brarariaOAuthentication != null && _brarariaOAuthentication.IsBeingPresented)
                                {
                                    SetUiValue(() =>
                                    {
                                        _brarariaOAuthentication?.Hide();
                                    }, "BrarariaOAuthenticationIsVisible");
                                }
                                _brarariaOAuthentication?.Show(this, App.SynchronisationViewModel.SyncWindowId, requestProperties);
                            });
                        }
                    }
                    return null;
                },
                ReadInitValue = false
            });
        }

        /// <summary>
        /// Cancels the pending synchronisation or init request, then informs the user with a long
        /// toast and logs the issuer, the message and the stack.
        /// </summary>
        internal void ShowOAuthError(string issuer, Exception e)
        {
            OAuthValues.CancelSynchronizationOrInitRequest();

            var message = $"Microsoft OAuth issuer:{issuer}, exception:{e.Message}";
            Toast.MakeText(this, message, ToastLength.Long)?.Show();
            DebugUtil.LogError($"OAuth issuer:{issuer}, exception:{e.Message}, stack:{e.StackTrace}");
        }

        /// <summary>
        /// Posts setValueAction to the UI thread and turns its exceptions into log entries, adding
        /// additionalExceptionInfos when it is given. Nothing is posted while _viewModel is null,
        /// and the test is repeated inside the posted action because the state can change before it
        /// runs.
        /// </summary>
        protected void SetUiValue(Action setValueAction, string additionalExceptionInfos = "")
        {
            if (_viewModel == null)
            {
                // Do nothing because the binding page is already closed
                return;
            }
            RunOnUiThread(() =>
            {
                if (_viewModel == null)
                {
                    // Do nothing because the binding page is already closed
                    return;
                }
                try
                {
                    setValueAction();
                }
                catch (Exception e)
                {
                    // "IllegalStateException:Can not perform this action after onSaveInstanceState" could happens not often in "setValueAction", for example binding to dialog window
                    DebugUtil.LogError(string.IsNullOrEmpty(additionalExceptionInfos) ? "BindingActivity->SetUiValue, exception:" + e.Message + ", stack:" + e.StackTrace : "BindingActivity->SetUiValue, additional info:" + additionalExceptionInfos + " exception:" + e.Message + ", stack:" + e.StackTrace);
                }
            });
        }

        /// <summary>
        /// Ensures the synchronisation view model exists, then raises a change for
        /// OpenSendingTasksCount so anything bound to the pending-task count reads it again.
        /// </summary>
        protected static void UpdateSyncBadgeCount()
        {
            App.CheckAppSynchronisationViewModel();
            App.SynchronisationViewModel?.NotifyPropertyChanged(nameof(App.SynchronisationViewModel.OpenSendingTasksCount));
        }

        /// <summary>
        /// base.OnBackPressed is never called, so Back only closes the page through the ClosePage
        /// command and does nothing when the command cannot execute.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_viewModel.ClosePage.CanExecute(null))
            {
                _viewModel.ClosePage.Execute(null);
            }
        }

        private void PageModels_PageModelsUpdated(object sender, EventArgs e)
        { // in this case Initcall of Loginpage while Restoring an Collection and view because of Surface Rotation
            // The event is marshalled to the UI thread because ReopenPageWithNewModel touches
            // views.
            RunOnUiThread(ReopenPageWithNewModel);
        }

        private void PageModels_PageModelUpdateCancelled(object sender, EventArgs e)
        {
            // Only the overlay view is toggled here, not the progress bar and wait text that
            // SetBlockingVisibility also switches.
            RunOnUiThread(() => _blockingView.Visibility = ViewStates.Gone);
        }

        private void PageModels_PageModelUpdateInProgress(object sender, EventArgs e)
        {
            RunOnUiThread(() => _blockingView.Visibility = ViewStates.Visible);
        }

        /// <summary>
        /// Shows the overlay, starts a new activity for the same PageId without a transition
        /// animation, and finishes this one. _isReloading keeps Finish from closing the page model,
        /// and callers must be on the UI thread.
        /// </summary>
        protected void ReopenPageWithNewModel()
        {
            DebugUtil.Log("BindingActivity->ReopenPageWithNewModel");

            _blockingView.Visibility = ViewStates.Visible;

            _isReloading = true;
            MvvmHelper.StartActivity(this, PageId);
            OverridePendingTransition(0, 0);
            this.Finish();
        }

        /// <summary>
        /// Rebuilds the alert for the dialog manager's current dialog: the previous alert is
        /// dismissed first, with errors only logged, and nothing new appears when there is no
        /// current dialog. Yes, No and Dismiss map to the positive, negative and neutral buttons,
        /// and each reports itself as the answer.
        /// </summary>
        private void UpdateDialogState()
        {
            try
            {
                _shownDialogView?.Dismiss();
            }
            catch (Exception e)
            {
                DebugUtil.LogError("BindingActivity->UpdateDialogState, exception:" + e.Message + ", stack:" + e.StackTrace);
            }

            DialogManager dialogManager = App.AppModel.Dialogs;
            DialogManager.Dialog dialogModel = dialogManager.CurrentDialog.Get();
            if (dialogModel != null)
            {
                var builder = new AlertDialog.Builder(this);
                if (dialogModel.YesButton != null)
                {
                    builder.SetPositiveButton(dialogModel.YesButton.Text, (s, e) => { dialogModel.YesButton.SetAsAnswer(dialogManager, dialogModel); });
                }
                if (dialogModel.NoButton != null)
                {
                    builder.SetNegativeButton(dialogModel.NoButton.Text, (s, e) => { dialogModel.NoButton.SetAsAnswer(dialogManager, dialogModel); });
                }
                if (dialogModel.DismissButton != null)
                {
                    builder.SetNeutralButton(dialogModel.DismissButton.Text, (s, e) => { dialogModel.DismissButton.SetAsAnswer(dialogManager, dialogModel); });
                }

                if (dialogModel.Type == DialogManager.DialogType.PasswordRequest)
                {
                    var view = new LinearLayout(this)
                    {
                        Orientation = Orientation.Vertical,
                    };
                    view.SetPadding(AndroidHelper.Grid_1_0, AndroidHelper.Grid_1_0, AndroidHelper.Grid_1_0, AndroidHelper.Grid_1_0);
                    var passwordRequestShadowText = new TextView(this)
                    {
                        Text = dialogModel.Message,
                    };
                    passwordRequestShadowText.SetTextAppearance(AndroidHelper.TextAppearance.medium, true);
                    EditText editTextPassword = new EditText(this)
                    {
                        TransformationMethod = new PasswordTransformationMethod(),
                    }.ExtendImeOptionsWithNoExtractUiAndNoFullscreen();
                    view.AddView(passwordRequestShadowText, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    view.AddView(editTextPassword, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent);
                    // Every change is copied into InputText, so the model holds the typed password
                    // when a button answers.
                    editTextPassword.TextChanged += (s, e) => { dialogModel.InputText = editTextPassword.Text; };
                    builder.SetView(view);
                }
                else if (dialogModel.Type == DialogManager.DialogType.StringMenu)
                {
                    // ChosenOption is one-based while Android's checked index is zero-based.
                    // ChosenOption 3 preselects index 2, a tap on index 0 stores 1, and
                    // ChosenOption 0 gives -1, which leaves nothing checked.
                    builder.SetSingleChoiceItems(dialogModel.Options, dialogModel.ChosenOption - 1, (s, e) => { dialogModel.ChosenOption = e.Which + 1; });
                }
                else
                {
                    builder.SetMessage(dialogModel.Message);
                }

                // Not cancelable, so the alert closes only through its buttons or the next
                // UpdateDialogState.
                builder.SetCancelable(false);
                _shownDialogView = builder.Show();
                _shownDialogView?.DeactivateAllButtonCapitalLetters();

                if (dialogModel.Type == DialogManager.DialogType.PasswordRequest)
                {
                    if (_shownDialogView != null)
                    {
                        // Hides the soft keyboard opened for the password field once the dialog
                        // goes away; failures are only logged.
                        _shownDialogView.DismissEvent += (sender, args) =>
                        {
                            try
                            {
                                this.HideSoftKeyboard();
                            }
                            catch (Exception e)
                            {
                                DebugUtil.LogError("BindingActivity->PasswordRequest->DismissEvent, exception:" + e.Message + ", stack:" + e.StackTrace);
                            }
                        };
                    }
                }
            }
        }


        /// <summary>
        /// Creates the translucent black overlay used while the UI is locked. In Xamarin the empty
        /// Touch handler leaves the event marked handled, so touches do not reach the views
        /// beneath.
        /// </summary>
        protected View CreateBlockingView()
        {
            _blockingView = new View(this);
            _blockingView.Touch += (sender, e) =>
            {
            };

            _blockingView.SetBackgroundColor(new Color(0, 0, 0, 80));
            return _blockingView;
        }

        /// <summary>
        /// Spinner shown with the overlay; SetBlockingVisibility expects it to exist.
        /// </summary>
        protected ProgressBar CreateProgressBarForBlockingView()
        {
            _progressBar = new ProgressBar(this)
            {
                Indeterminate = true
            };
            _progressBar.IndeterminateDrawable.SetColorFilter(new PorterDuffColorFilter(Color.White, PorterDuff.Mode.Multiply));
            return _progressBar;
        }

        protected TextView CreateWaitTextForBlockingView()
        {
            // Localised please-wait text, drawn in white over the dark overlay.
            _waitTextView = new TextView(this)
            {
                Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.PLEASE_WAIT),
            };
            _waitTextView.SetTextColor(Color.White);
            return _waitTextView;
        }

        /// <summary>
        /// Switches the overlay, spinner and text together, so all three Create methods must have
        /// run first.
        /// </summary>
        private void SetBlockingVisibility(ViewStates viewState)
        {
            _progressBar.Visibility = _blockingView.Visibility = _waitTextView.Visibility = viewState;
        }

        public PageViewModel GetPageViewModel()
        {
            return _viewModel;
        }

        /// <summary>
        /// Opens the page menu only for an active true value: the main menu page asks for the
        /// application menu chooser, and every other page asks for the page menu. Always returns
        /// null.
        /// </summary>
        private object OnPageShowPageMenuChanged(object arg1, bool arg2)
        {
            if (arg2)
            {
                if (arg1 is bool showMenu && showMenu)
                {
                    SetUiValue(() =>
                    {
                        var pageMenu = new PageLineMenuPresenter(this, PageModel.PageId);
                        pageMenu.ShowChooser(PageModel is MainMenuPageModel ? "APPLICATIONMENU" : "PAGEMENU");
                    }, nameof(_viewModel.PageShowPageMenu));
                }
            }

            return null;
        }
    }
}
