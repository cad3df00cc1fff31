/*
 * Builds the login screen in code and connects it to a LoginPageViewModel that wraps the page
 * model. OnCreate asks for missing runtime permissions and builds the view tree: the page, then a
 * blocking overlay, then a centred progress indicator. It then hooks the account list, QR scanner
 * and about button, and finally hands the view model to Init. The bindings in
 * RegisterViewModelsProperties push view model values into the views of LoginPageViewHolder
 * through SetUiValue: stage visibility, colours, logo, background image, keyboard hiding and the
 * account list. OnResume either forwards link data from the intent or organizes the direct login
 * window, and a second back press within five seconds ends the process.
 */
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.Presenter;
using Brararia.AndroidApp.ViewModel;
using Brararia.AppTranslation;
using Java.Lang;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.Model;
using EldeNo.Model.LoginPage;
using EldeNo.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using AndroidX.AppCompat.App;
using AndroidX.Core.App;
using Environment = System.Environment;
using Exception = System.Exception;

namespace Brararia.AndroidApp.ViewLayer.LoginPage
{
    /// <summary>
    /// Not the launcher entry. The soft keyboard starts hidden and pans the window instead of
    /// resizing it.
    /// </summary>
    [Activity(Label = "@string/ApplicationName", MainLauncher = false, Icon = "@drawable/ic_launcher", WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustPan)]
    public class LoginPageActivity : BindingActivity
    {
        /// <summary>
        /// Created in OnCreate after the permission step and used by every binding and handler
        /// below.
        /// </summary>
        private LoginPageViewHolder _viewHolder;
        private LoginPageModel _model;
        private LoginPageViewModel _viewModel;
        /// <summary>
        /// Filled from the intent extra in OnCreate and consumed in OnResume, which sets it back to
        /// null once the link has been handled.
        /// </summary>
        internal string AppLinkData;
        /// <summary>
        /// Armed by the first back press and reset by a delayed post five seconds later, so only a
        /// second press inside that window exits.
        /// </summary>
        private bool _backPressed;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // Read before the cancel check, so the link data is stored even when the rest of
            // OnCreate is skipped.
            AppLinkData = this.Intent.GetStringExtra("AppLinkData");

            // When the base class reports cancellation, no model, view holder, layout or handler
            // below is created.
            if (GetCancelOnCreate())
                return;

            // Phones are locked to portrait, while tablets keep free rotation.
            if (!AndroidHelper.IsTablet)
            {
                RequestedOrientation = ScreenOrientation.Portrait;
            }

            // Runtime permission checks only run from API 23 on. Lower levels skip this whole block.
            if (AndroidHelper.SdkLevel >= 23)
            {
                // Candidate permissions. Each one is checked on its own below, and only the denied
                // ones are requested.
                var permissions = new List<string>
                {
                    Manifest.Permission.AccessCoarseLocation,
                    Manifest.Permission.AccessFineLocation,
                    Manifest.Permission.AccessNetworkState,
                    Manifest.Permission.Camera,
                    Manifest.Permission.CallPhone,
                    Manifest.Permission.GetAccounts,
                    Manifest.Permission.Internet,
                    Manifest.Permission.ReadPhoneState,
                    Manifest.Permission.Vibrate,
                    Manifest.Permission.WakeLock,
                    Manifest.Permission.WriteExternalStorage,
                    Manifest.Permission.Bluetooth,
                    Manifest.Permission.BluetoothAdmin,
                    Manifest.Permission.BluetoothScan,
                    Manifest.Permission.BluetoothConnect,
                    Manifest.Permission.BluetoothPrivileged
                };

                // notification permission only exists from sdk >= 33
                if (AndroidHelper.SdkLevel >= 33)
                {
                    permissions.Add(Manifest.Permission.PostNotifications);
                }

                // Collects only the permissions currently denied, so permissions already granted
                // are not asked for again.
                var newPermissions = new List<string>();
                foreach (var permission in permissions)
                {
                    if (CheckSelfPermission(permission) == Permission.Denied)
                        newPermissions.Add(permission);
                }

                // The request is made only when something is left to ask for, with request code 1.
                // OnCreate does not wait for the answer and goes on building the screen. For
                // example, if only Camera is denied, the array holds just Camera.
                if (newPermissions.Count > 0)
                {
                    ActivityCompat.RequestPermissions(this, newPermissions.ToArray(), 1);
                }
            }
            
            // A direct cast, so a PageModel that isn't a LoginPageModel throws
            // InvalidCastException here.
            _model = (LoginPageModel) PageModel;
            _viewModel = new LoginPageViewModel(_model);
            // The holder builds its whole view tree now, and its RootView is placed into the frame
            // layout further down.
            _viewHolder = new LoginPageViewHolder(this, ViewManager);

            if (_viewHolder.RootView.ViewTreeObserver != null)
            {
                // Runs on every layout pass of the root view. It measures the part of the window
                // still visible, which shrinks while the keyboard is open, and passes it to the
                // App. If Window or DecorView is null, the rect keeps its default values.
                // Exceptions are logged and swallowed so that a layout pass never crashes the
                // page.
                _viewHolder.RootView.ViewTreeObserver.GlobalLayout += (sender, args) =>
                {
                    try
                    {
                        var rect = new Rect();
                        Window?.DecorView?.GetWindowVisibleDisplayFrame(rect);
                        App.HandleUiKeyboardMeasurementsChanges(rect);
                    }
                    catch (Exception e)
                    {
                        DebugUtil.LogError("LoginPageActivity->HandleUiKeyboardMeasurementsChanges, exception:" + e.Message);
                    }
                };
            }

            // A FrameLayout draws its children in the order they are added: the page first, the
            // blocking view over it, and the progress layout on top.
            var rootLayout = new FrameLayout(this);
            rootLayout.AddView(_viewHolder.RootView, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            rootLayout.AddView(CreateBlockingView(), ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            // The progress bar and the wait text are centred both ways, with the text placed 20
            // pixels below the bar.
            var progressLayout = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical
            };
            progressLayout.SetGravity(GravityFlags.CenterHorizontal | GravityFlags.CenterVertical);
            progressLayout.AddView(CreateProgressBarForBlockingView(), new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center
            });
            progressLayout.AddView(CreateWaitTextForBlockingView(), new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.Center,
                TopMargin = 20
            });
            rootLayout.AddView(progressLayout, ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);

            SetContentView(rootLayout);

            // The click position indexes AllLocalUserXmlInfos directly, so the adapter's rows must
            // stay in the same order as that list.
            _viewHolder.AccountListView.AccountList.ItemClick += (sender, e) =>
            {
                var userInfoExtended = _viewModel.AllLocalUserXmlInfos[e.Position];
                _viewModel.SetSelectedAccountForLogin(userInfoExtended);
            };
            // A long press does nothing on the add-account entry or on accounts that aren't stored
            // locally.
            _viewHolder.AccountListView.AccountList.ItemLongClick += (sender, e) =>
            {
                LocalUserXmlInfoExtended userXmlInfo = _viewModel.AllLocalUserXmlInfos[e.Position];
                if (userXmlInfo.IsAddAccount)
                {
                    return;
                }

                if (userXmlInfo.ExistLocal == false)
                {
                    return;
                }

                // The dialog title is InstanceName when it is set. Otherwise it is the user name
                // or the instance, depending on OnUrlRequestSetUsernameForFullname. When
                // HideDeleteAccount is set, an empty label is passed for the delete button. The
                // two action callbacks send EditAccount an array holding "remove" or "renew" and
                // the entry, and cancel does nothing.
                AppModel.Singleton.Dialogs.AddDialog(EldeNo.Model.DialogManager.Dialog.CreateCustomConfirm(
                    string.IsNullOrEmpty(userXmlInfo.InstanceName) ? (_viewModel.OnUrlRequestSetUsernameForFullname ? userXmlInfo.UserName : userXmlInfo.Instance) : userXmlInfo.InstanceName,
                    _model.HideDeleteAccount ? "" : StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.ACCOUNT_DELETE),
                    StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.ACCOUNT_RESET),
                    StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.CANCEL),
                    d => { _model?.EditAccount(new object[] { "remove", userXmlInfo }); },
                    d => { _model?.EditAccount(new object[] { "renew", userXmlInfo }); },
                    d => { }));
            };
            // An async event handler, so every failure has to be caught here. A missing camera
            // permission is thrown on purpose to reach the same error dialog as scanner failures.
            _viewHolder.AccountListView.QrCodeScannerButton.Click += async (a, b) =>
            {
                try
                {
                    var app = this.Application as App;
                    
                    if (app == null)
                        return;

                    // When the model hides the QR button, a click does nothing.
                    if (_model.HideQrCodeButton)
                        return;

                    if (AndroidHelper.SdkLevel >= 23 && CheckSelfPermission(Manifest.Permission.Camera) != Permission.Granted)
                        throw new Exception("no camera permission");

                    // The scanned text must be an absolute URI. Any other text makes the Uri
                    // constructor throw, and the catch below shows that as a scanner error.
                    var result = await app.GetBarcodeScanner().Scan();
                    if (result != null && !string.IsNullOrEmpty(result.Text))
                    {
                        var uri = new Uri(result.Text);
                        // The flag is set on the model before ReceiveUri runs, so it is already in
                        // place while the scanned link is processed.
                        _model.DeactivateOrganizeDirectLoginWindowOnLoginPageViewLoaded = true;
                        AppModel.Singleton.ReceiveUri(uri);
                    }
                }
                catch (Exception e)
                {
                    AppModel.Singleton.Dialogs.ShowSimpleError("Scanner-Error: " + e.Message);
                }
            };
            
            // Shows the about dialog as a fragment tagged "aboutDialog".
            Action showInfo = () =>
            {
                var aboutDialogFragment = new AboutInfoDialogFragment();
                aboutDialogFragment.Show(SupportFragmentManager, "aboutDialog");
            };

            _viewHolder.AccountListView.AboutButton.Click += (a, b) => { showInfo(); };

            // All five entry fields get the same padding and white-background, black-text style.
            SetEditTextStyle(_viewHolder.AddAccountView.User);
            SetEditTextStyle(_viewHolder.AddAccountView.LoginServerOrInstance);
            SetEditTextStyle(_viewHolder.AddAccountView.Port);
            SetEditTextStyle(_viewHolder.AddAccountView.Password);
            SetEditTextStyle(_viewHolder.DirectLoginStageView.Password);
            
            // The crash report check runs on the thread pool and is not awaited, so it does not
            // hold up building the screen.
            Task.Run(() => new AndroidCrashReportHelper(this).CheckForCrashReports());

            // Called last, once the views, layout and event handlers all exist.
            Init(_viewModel);
        }

        protected override void OnResume()
        {
            base.OnResume();
            try
            {
                // Link data takes precedence over the direct login window. If an exception is
                // thrown, the clearing below is skipped, so the same link is tried again on the
                // next resume.
                if (!string.IsNullOrEmpty(AppLinkData))
                {
                    AppModel.Singleton.ReceiveUri(new Uri(AppLinkData));
                }
                else
                {
                    _viewModel.OrganizeDirectLoginWindow();
                }

                AppLinkData = null;
            }
            catch (Exception e)
            {
                // The toast and the log entry both carry the raw link data and the exception
                // message.
                Toast.MakeText(global::Android.App.Application.Context, "OnResume, AppLinkData:" + AppLinkData + ", exception:" + e.Message, ToastLength.Long)?.Show();
                DebugUtil.LogError("LoginPageActivity->OnResume, AppLinkData:" + AppLinkData + ", exception:" + e.Message);
            }
        }

        private static void SetEditTextStyle(TextView editText)
        {
            // The same half-grid padding is used on all four sides.
            editText.SetPadding(AndroidHelper.DefaultGrid_0_5, AndroidHelper.DefaultGrid_0_5, AndroidHelper.DefaultGrid_0_5, AndroidHelper.DefaultGrid_0_5);
            editText.SetBackgroundColor(Color.White);
            editText.SetTextColor(Color.Black);
        }

        public override void OnBackPressed()
        {
            // For example, a press at 0 s arms the flag and a press at 3 s exits. A press at 6 s
            // finds the flag already reset and only arms it again. Exiting moves the task back,
            // kills the process and then calls Environment.Exit.
            if (_backPressed)
            {
                MoveTaskToBack(true);
                global::Android.OS.Process.KillProcess(global::Android.OS.Process.MyPid());
                Environment.Exit(1);
                return;
            }
            else
            {
                _backPressed = true;
                Toast.MakeText(this, StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.BACK_CLOSES_APP), ToastLength.Long)?.Show();
                // Posted on the root view, so the reset runs on the UI thread 5000 ms after the
                // first press.
                _viewHolder.RootView.PostDelayed(() => _backPressed = false, 5000L);
            }
        }

        /// <summary>
        /// The base registration runs first. In each binding below, SourceValue reads a view model
        /// property, and UIValue acts only when its second argument is true, with the first
        /// argument as the value.
        /// </summary>
        protected override void RegisterViewModelsProperties()
        {
            base.RegisterViewModelsProperties();

            // The stage visibility bindings change a StageRoot only when its visibility differs
            // from the incoming ViewStates, and always report the current visibility back.
            _viewHolder.AddAccountView.SetBinding(
                                            "AddAccountViewVisibility",
                                            new Binding
                                            {
                                                Source = _viewModel,
                                                Path = "AddAccountViewVisibility",
                                                SourceValue = () => _viewModel.AddAccountViewVisibility,
                                                UIValue = (arg1, arg2) =>
                                                {
                                                    if (arg2 && arg1 is ViewStates visibility)
                                                    {
                                                        if (_viewHolder.AddAccountView.StageRoot.Visibility != visibility)
                                                        {
                                                            SetUiValue(() => _viewHolder.AddAccountView.StageRoot.Visibility = visibility, "");
                                                        }
                                                    }

                                                    return _viewHolder.AddAccountView.StageRoot.Visibility;
                                                }
                                            }
                                           );
            _viewHolder.DirectLoginStageView.SetBinding(
                                                  "LoginViewVisibility",
                                                  new Binding
                                                  {
                                                      Source = _viewModel,
                                                      Path = "LoginViewVisibility",
                                                      SourceValue = () => _viewModel.LoginViewVisibility,
                                                      UIValue = (arg1, arg2) =>
                                                      {
                                                          if (arg2 && arg1 is ViewStates visibility)
                                                          {
                                                              if (_viewHolder.DirectLoginStageView.StageRoot.Visibility != visibility)
                                                              {
                                                                  SetUiValue(() => _viewHolder.DirectLoginStageView.StageRoot.Visibility = visibility, "");
                                                              }
                                                          }

                                                          return _viewHolder.DirectLoginStageView.StageRoot.Visibility;
                                                      }
                                                  }
                                                 );

            _viewHolder.AccountListView.SetBinding(
                                             "AccountListVisibility",
                                             new Binding
                                             {
                                                 Source = _viewModel,
                                                 Path = "AccountListVisibility",
                                                 SourceValue = () => _viewModel.AccountListVisibility,
                                                 UIValue = (arg1, arg2) =>
                                                 {
                                                     if (arg2 && arg1 is ViewStates visibility)
                                                     {
                                                         if (_viewHolder.AccountListView.StageRoot.Visibility != visibility)
                                                         {
                                                             SetUiValue(() => _viewHolder.AccountListView.StageRoot.Visibility = visibility, "");
                                                         }
                                                     }

                                                     return _viewHolder.AccountListView.StageRoot.Visibility;
                                                 }
                                             }
                                            );

            // Unlike the visibility bindings, this one sets ReadInitValue to false. Its UIValue
            // ignores the value and hides the keyboard whenever it is called with true.
            this.SetBinding(
                      "HideKeyboard",
                      new Binding
                      {
                          Source = _viewModel,
                          Path = "HideSoftKeyboard",
                          SourceValue = () => _viewModel.HideSoftKeyboard,
                          ReadInitValue = false,
                          FireOnlyPropertyChange = true,
                          CompareValues = false,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  SetUiValue(() => AndroidHelper.HideSoftKeyboard(this), "");
                              }

                              return null;
                          }
                      }
                     );
            // Each change replaces the adapter with a new one built from the view model, instead
            // of refreshing the existing one.
            this.SetBinding(
                      "AllLocalUserXmlInfos",
                      new Binding
                      {
                          Source = _viewModel,
                          Path = "AllLocalUserXmlInfos",
                          SourceValue = () => _viewModel.AllLocalUserXmlInfos,
                          FireOnlyPropertyChange = true,
                          CompareValues = false,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  SetUiValue(() =>
                                             {
                                                 _viewHolder.AccountListView.AccountList.Adapter = new AccountListAdapter(_viewModel);
                                             }, ""
                                            );
                              }

                              return null;
                          }
                      }
                     );

            // The header colour goes to the top part and, from API 21 on, to the status bar too.
            // The light status bar flag is used only when the colour equals opaque white exactly;
            // any other colour, even a near-white one, sets the flags to Visible instead. Values
            // that aren't a BrarariaColor are ignored.
            this.SetBinding(
                      "HeaderBGHexColor",
                      new Binding
                      {
                          Source = _viewModel,
                          Path = "HeaderBGHexColor",
                          SourceValue = () => _viewModel.HeaderBGHexColor,
                          CompareValues = false,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  if (arg1 is BrarariaColor brarariaColor)
                                  {
                                      SetUiValue(() =>
                                                 {
                                                     _viewHolder.TopPart.SetBackgroundColor(new Color(brarariaColor.ArgbInt));
                                                     if (AndroidHelper.SdkLevel >= 21)
                                                     {
                                                         if (this.Window?.DecorView != null)
                                                         {
                                                             this.Window.SetStatusBarColor(new Color(brarariaColor.ArgbInt));
                                                             var defaultFlags = StatusBarVisibility.LightStatusBar;
                                                             this.Window.DecorView.SystemUiVisibility = brarariaColor.ArgbInt == Color.White.ToArgb() ? defaultFlags : StatusBarVisibility.Visible;
                                                         }
                                                     }
                                                 }, ""
                                                );
                                  }
                              }

                              return null;
                          }
                      }
                     );

            // The root colour replaces the default blue that the view holder set on the bottom
            // part.
            this.SetBinding(
                      "RootBGHexColor",
                      new Binding
                      {
                          Source = _viewModel,
                          Path = "RootBGHexColor",
                          SourceValue = () => _viewModel.RootBGHexColor,
                          CompareValues = false,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  if (arg1 is BrarariaColor brarariaColor)
                                  {
                                      SetUiValue(() => _viewHolder.BottomPart.SetBackgroundColor(new Color(brarariaColor.ArgbInt)), "");
                                  }
                              }

                              return null;
                          }
                      }
                     );

            // Only the direct-login password field is recoloured. The add-account password keeps
            // the white style set in OnCreate.
            this.SetBinding(
                      "PasswordBGHexColor",
                      new Binding
                      {
                          Source = _viewModel,
                          Path = "PasswordBGHexColor",
                          SourceValue = () => _viewModel.PasswordBGHexColor,
                          CompareValues = false,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  if (arg1 is BrarariaColor brarariaColor)
                                  {
                                      SetUiValue(() => _viewHolder.DirectLoginStageView.Password.SetBackgroundColor(new Color(brarariaColor.ArgbInt)), "");
                                  }
                              }

                              return null;
                          }
                      }
                     );
            // Sets the text colour of the same direct-login password field, so it can be matched
            // to the background colour bound above.
            this.SetBinding(
                      "PasswordTextForegroundHexColor",
                      new Binding
                      {
                          Source = _viewModel,
                          Path = "PasswordTextForegroundHexColor",
                          SourceValue = () => _viewModel.PasswordTextForegroundHexColor,
                          CompareValues = false,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  if (arg1 is BrarariaColor brarariaColor)
                                  {
                                      SetUiValue(() => _viewHolder.DirectLoginStageView.Password.SetTextColor(new Color(brarariaColor.ArgbInt)), "");
                                  }
                              }

                              return null;
                          }
                      }
                     );

            // An empty string gives the bundled logo at its default width. Any other string is
            // decoded as Base64 image data. If decoding throws or yields no bitmap, the bundled
            // logo is used as well, so the logo view never receives a null image. A null value
            // fails the string pattern match and leaves the logo unchanged.
            this.SetBinding(
                      "LogoPathOrBase64String",
                      new Binding
                      {
                          Source = _viewModel,
                          Path = "LogoPathOrBase64String",
                          SourceValue = () => _viewModel.LogoPathOrBase64String,
                          CompareValues = false,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  if (arg1 is string imagePathData)
                                  {
                                      // The bitmap is decoded here, and only the view updates are
                                      // passed to SetUiValue.
                                      Bitmap image;
                                      if (string.IsNullOrEmpty(imagePathData))
                                      {
                                          image = AndroidHelper.GetBrarariaLogo(Assets, AndroidHelper.DefaultLogin_page_logo_width);
                                      }
                                      else
                                      {
                                          try
                                          {
                                              var data = Base64.Decode(imagePathData, Base64Flags.Default);
                                              image = BitmapFactory.DecodeByteArray(data, 0, data.Length);
                                          }
                                          catch (Exception)
                                          {
                                              image = null;
                                          }

                                          if (image == null)
                                              image = AndroidHelper.GetBrarariaLogo(Assets, AndroidHelper.DefaultLogin_page_logo_width);
                                      }

                                      SetUiValue(() =>
                                                 {
                                                     _viewHolder.LogoView.SetScaleType(ImageView.ScaleType.FitCenter);
                                                     _viewHolder.LogoView.SetAdjustViewBounds(true);
                                                     _viewHolder.LogoView.SetImageBitmap(image);
                                                     _viewHolder.LogoView.SetPadding(0, 0, 0, 0);
                                                 }, ""
                                                );
                                  }
                              }

                              return null;
                          }
                      }
                     );
            // The path name comes from the view model expression rather than a literal.
            // Drawable.CreateFromPath returns null for a path it cannot load, and that null clears
            // the background image.
            this.SetBinding(
                      "BodyBackgroundImagePath",
                      new Binding
                      {
                          Source = _viewModel,
                          CompareValues = false,
                          Path = NameReaderExtensions.GetName<LoginPageViewModel>(_viewModel, x => x.BodyBackgroundImagePath),
                          SourceValue = () => _viewModel.BodyBackgroundImagePath,
                          UIValue = (arg1, arg2) =>
                          {
                              if (arg2)
                              {
                                  if (arg1 is string bodyBackgroundImagePath)
                                  {
                                      SetUiValue(() => _viewHolder.BodyBackgroundImageView.SetImageDrawable(Drawable.CreateFromPath(bodyBackgroundImagePath)), "");
                                  }
                              }

                              return null;
                          }
                      }
                     );

            // The stage holders bind their own controls after the page-level bindings are in
            // place.
            _viewHolder.AddAccountView.Bind(_viewModel);
            _viewHolder.DirectLoginStageView.Bind(_viewModel);
            _viewHolder.AccountListView.Bind(_viewModel);
        }

        /// <summary>
        /// The null-conditional call covers the case where OnCreate returned early and no view
        /// model was ever created.
        /// </summary>
        protected override void UnregisterViewModelsProperties()
        {
            base.UnregisterViewModelsProperties();
            _viewModel?.UnRegisterAllProperties();
        }
    }

    /// <summary>
    /// Builds the login page layout in code: a vertical root with a logo area on top and a content
    /// area below, three stage holders that all start hidden, and a hidden logo gesture. A touch
    /// held over five seconds opens UploadActivity, and the eleventh short tap shows a crash
    /// notification.
    /// </summary>
    public class LoginPageViewHolder
    {
        public readonly FrameLayout BottomPart;
        public readonly LinearLayout RootView;
        public readonly FrameLayout TopPart;
        public readonly ImageView LogoView;

        public readonly AddAccountStageViewHolder AddAccountView;
        public readonly ManageAccountsStageViewHolder AccountListView;
        public readonly DirectLoginStageViewHolder DirectLoginStageView;
        public readonly ImageView BodyBackgroundImageView;

        /// <summary>
        /// Time of the last touch-down on the logo, in elapsed-realtime milliseconds, compared at
        /// touch-up.
        /// </summary>
        private long _logoTouchStartTime;
        /// <summary>
        /// Counts short logo taps across the holder's lifetime. It is reset only after the crash
        /// notification is shown.
        /// </summary>
        private int _logoViewClickCounter;

        public const int MatchParent = ViewGroup.LayoutParams.MatchParent;
        public const int WrapContent = ViewGroup.LayoutParams.WrapContent;

        private static readonly int DefaultMargin = AndroidHelper.DefaultGrid_2_0;

        public LoginPageViewHolder(Context context, ViewManager viewManager)
        {
            RootView = new LinearLayout(context)
            {
                Orientation = Orientation.Vertical
            };


            // The logo area is 26 grid units on tablets and MatchParent on phones. The value is
            // passed as the width argument of the logo's layout params.
            int logoViewHeight = AndroidHelper.DefaultGrid_1_0 * 26;

            if (!AndroidHelper.IsTablet)
            {
                logoViewHeight = ViewGroup.LayoutParams.MatchParent;
            }

            // Both parts have zero height with weights 1 and 2, so the top part gets one third of
            // the height and the bottom part two thirds.
            TopPart = viewManager.AddView(new FrameLayout(context), RootView, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 0, 1));

            LogoView = viewManager.AddView(new ImageView(context), TopPart, new FrameLayout.LayoutParams(logoViewHeight, FrameLayout.LayoutParams.WrapContent)
            {
                Gravity = GravityFlags.CenterHorizontal | GravityFlags.Bottom,
                MarginStart = DefaultMargin,
                MarginEnd = DefaultMargin,
                TopMargin = DefaultMargin,
                BottomMargin = DefaultMargin,
            });
            // Only the logo has this touch handler, and it drives the hidden upload and
            // crash-notification gestures.
            LogoView.Touch += LogoView_Touch;

            BottomPart = viewManager.AddView(new FrameLayout(context), RootView, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, 0, 2));
            BodyBackgroundImageView = viewManager.AddView(new ImageView(context), BottomPart, new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent) { Gravity = GravityFlags.Center });
            BodyBackgroundImageView.SetAdjustViewBounds(true);
            BodyBackgroundImageView.SetScaleType(ImageView.ScaleType.CenterCrop);

            TopPart.SetBackgroundColor(Color.White);
            // Default colours that stay in place until the colour bindings deliver their values.
            BottomPart.SetBackgroundColor(new Color(91, 155, 213));

            // Each stage holder receives this holder, so it can attach its views to the page
            // layout.
            AddAccountView = new AddAccountStageViewHolder(context, viewManager, this);
            AccountListView = new ManageAccountsStageViewHolder(context, viewManager, this);
            DirectLoginStageView = new DirectLoginStageViewHolder(context, viewManager, this);

            // Every stage starts Gone. The visibility bindings decide which one is shown.
            AddAccountView.StageRoot.Visibility = ViewStates.Gone;
            AccountListView.StageRoot.Visibility = ViewStates.Gone;
            DirectLoginStageView.StageRoot.Visibility = ViewStates.Gone;
        }

        private void LogoView_Touch(object sender, View.TouchEventArgs e)
        {
            // The sender's Context is cast straight to Activity, which throws if the logo sits in
            // a context that isn't an activity.
            var activity = (Activity) ((View) sender).Context;

            if (e.Event == null)
                return;
            switch (e.Event.Action)
            {
                case MotionEventActions.Down:
                    _logoTouchStartTime = global::Android.OS.SystemClock.ElapsedRealtime();
                    break;
                // The press duration is measured from the recorded Down time. For example, a press
                // held for 6000 ms opens UploadActivity and doesn't count as a tap. Shorter
                // presses add to the counter, and the 11th one (counter 11 > 10) shows the crash
                // notification and resets the count.
                case MotionEventActions.Up:
                    var workTime = global::Android.OS.SystemClock.ElapsedRealtime() - _logoTouchStartTime;
                    if (workTime > 5000)
                    {
                        if (activity != null)
                            activity.StartActivity(new Intent(activity, typeof(UploadActivity)));
                    }
                    else
                    {
                        _logoViewClickCounter++;

                        if (_logoViewClickCounter > 10)
                        {
                            NotificationHelper.ShowCrashNotification(activity);
                            _logoViewClickCounter = 0;
                        }
                    }

                    break;
            }
        }
    }
}
