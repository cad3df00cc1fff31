/*
 * Adapts a LoginPageModel for an Android login screen. Most properties read from, or write
 * straight through to, the model's values on each access. Booleans for the login, account list,
 * add-account and about panes become View visibility states. The constructor builds two commands
 * once: a login command gated on the model's ActivateLoginBtn flag, and an account-management
 * command. The direct-login and account-selection methods update the model first and then switch
 * panes through OrganiseVisibleFrameworkElement, so the model decides which pane shows.
 */
using System.Collections.Generic;
using Android.Views;
using Brararia.AndroidApp.Bindings;
using EldeNo.ComplexDataTypes;
using EldeNo.Model;
using EldeNo.Model.LoginPage;
using static EldeNo.Model.LoginPage.LoginPageModel;

namespace Brararia.AndroidApp.ViewModel
{
    public class LoginPageViewModel : PageViewModel
    {
        readonly LoginPageModel _model;

        public LoginPageViewModel(LoginPageModel model) : base(model)
        {
            System.Diagnostics.Debug.WriteLine("LoginPageViewModel:");

            _model = model;

            // The notification for "HideKeyboard" is raised before the ActivateLoginBtn check, so
            // it fires even when the login itself is skipped. The flag is checked again inside the
            // action because the command can run after its can-execute answer has gone stale.
            LoginCommand = new RelayCommand(() =>
            {
                NotifyPropertyChanged("HideKeyboard");

                // only login when commands can be executed
                if (_model.ActivateLoginBtn.Get())
                {
                    _model.LoginButtonClicked();
                }
            },
                            () => { return model.ActivateLoginBtn.Get(); });

            // Takes only the model's ManageAccountClicked method, with no can-execute delegate
            // passed.
            ManageAccountCommand = new RelayCommand(_model.ManageAccountClicked);
        }

        public RelayCommand LoginCommand { get; }

        /// <summary>
        /// Maps true to Visible and false to Gone rather than Invisible, so a hidden pane takes no
        /// layout space. The three visibility properties below use the same mapping.
        /// </summary>
        public ViewStates LoginViewVisibility
        {
            get
            {
                return _model.LoginViewVisibility.Get() ? ViewStates.Visible : ViewStates.Gone;
            }
        }


        public ViewStates AccountListVisibility
        {
            get
            {
                return _model.AccountListVisibility.Get() ? ViewStates.Visible : ViewStates.Gone;
            }
        }


        public ViewStates AddAccountViewVisibility
        {
            get
            {
                return _model.AddAccountViewVisibility.Get() ? ViewStates.Visible : ViewStates.Gone;
            }
        }


        public ViewStates AboutViewVisibility
        {
            get
            {
                return _model.AboutViewVisibility.Get() ? ViewStates.Visible : ViewStates.Gone;
            }
        }

        public string LoginServerForBiometricLogin => _model.LoginServerForBiometricLogin.Get();

        public bool BiometricLoginActivated => _model.BiometricLoginActivated.Get();

        public string BodyBackgroundImagePath => _model.BodyBackgroundImagePath.Get();

        public string DefaultBtnHoverForegroundHexColor => _model.DefaultBtnHoverForegroundHexColor;

        public string DefaultBtnHoverBGHexColor => _model.DefaultBtnHoverBGHexColor;

        public string DefaultBtnPressedBGHexColor => _model.DefaultBtnPressedBGHexColor;

        public string DefaultLabelIconTextForegroundHexColor => _model.DefaultLabelIconTextForegroundHexColor;

        public string DefaultTextBackgroundHexColor => _model.DefaultTextBackgroundHexColor;

        /// <summary>
        /// Server, port, user and password are two-way. The setter writes into the model's value,
        /// and the getter reads it back on each access with no copy kept here.
        /// </summary>
        public string LoginServerOrInstance
        {
            get { return _model.LoginServerOrInstance.Get(); }
            set { _model.LoginServerOrInstance.Set(value); }
        }

        public string LoginPort
        {
            get { return _model.LoginPort.Get(); }
            set { _model.LoginPort.Set(value); }
        }

        public bool LoginPortVisibility => _model.LoginPortVisibility.Get();

        public string LoginUser
        {
            get { return _model.LoginUser.Get(); }
            set { _model.LoginUser.Set(value); }
        }

        public string LoginPassword
        {
            get { return _model.LoginPassword.Get(); }
            set { _model.LoginPassword.Set(value); }
        }

        public List<LocalUserXmlInfoExtended> AllLocalUserXmlInfos => _model.PrepareLocalUserXmlInfoExtendedForUiOutput;

        public bool StartDirectLoginWindow => _model.StartDirectLoginWindow;


        /// <summary>
        /// The model call runs first, and StartDirectLoginWindow is read after it, so the chosen
        /// sub-view reflects whatever state that call leaves. True shows the Login pane and false
        /// the AddAccount pane.
        /// </summary>
        public void OrganizeDirectLoginWindow()
        {
            _model.OrganizeDirectLoginWindow();
            OrganiseVisibleFrameworkElement(StartDirectLoginWindow
                                            ? VisibleLoginSubViewSelection.Login
                                            : VisibleLoginSubViewSelection.AddAccount);
        }


        /// <summary>
        /// The model gets the selection before the pane is chosen. A demo account, or one that
        /// exists locally, opens Login; for example, IsDemoAccount false and ExistLocal true still
        /// gives Login, while both false gives AddAccount. A null selection reaches the model and
        /// then throws on the IsDemoAccount read.
        /// </summary>
        public void SetSelectedAccountForLogin(LocalUserXmlInfoExtended currentSelection)
        {
            _model.SetAccountForLogin(currentSelection);
            OrganiseVisibleFrameworkElement(currentSelection.IsDemoAccount
                                            || currentSelection.ExistLocal
                                                ? VisibleLoginSubViewSelection.Login
                                                : VisibleLoginSubViewSelection.AddAccount);
        }


        /// <summary>
        /// The hash code in the log line distinguishes separate view model instances. The selection
        /// is then handed to the model unchanged.
        /// </summary>
        public void OrganiseVisibleFrameworkElement(LoginPageModel.VisibleLoginSubViewSelection visibleLoginSubViewSelection)
        {
            System.Diagnostics.Debug.WriteLine("LoginPageViewModel, OrganiseVisibleFrameworkElement:"
                                      + this.GetHashCode() + ", "
                                      + visibleLoginSubViewSelection);

            _model.OrganizeVisibleFrameworkElement(visibleLoginSubViewSelection);
        }

        /// <summary>
        /// Pass-through flag on the model; nothing in this class acts on its value.
        /// </summary>
        public bool DeactivateOrganizeDirectLoginWindowOnLoginPageViewLoaded
        {
            get { return _model.DeactivateOrganizeDirectLoginWindowOnLoginPageViewLoaded; }
            set { _model.DeactivateOrganizeDirectLoginWindowOnLoginPageViewLoaded = value; }
        }

        public string LogoPathOrBase64String => _model.LogoPathOrBase64String.Get();

        public int LogoHeight => _model.LogoHeight.Get();

        public int LogoWidth => _model.LogoWidth.Get();

        public string IssueText => _model.IssueText.Get();


        /// <summary>
        /// Each colour below is rebuilt on every read by converting the model's hex string with
        /// BrarariaColor.FromHex, passing BrarariaColor.ConstBlack and false. Nothing is cached, so
        /// a changed hex value shows on the next read.
        /// </summary>
        public BrarariaColor GeneralUiControlTextForegroundHexColor
            => BrarariaColor.FromHex(_model.GeneralUiControlTextForegroundHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor PasswordTextForegroundHexColor
            => BrarariaColor.FromHex(_model.PasswordTextForegroundHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor PasswordBGHexColor
            => BrarariaColor.FromHex(_model.PasswordBGHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor HeaderBGHexColor
            => BrarariaColor.FromHex(_model.HeaderBGHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor RootBGHexColor
            => BrarariaColor.FromHex(_model.RootBGHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor LoginBtnPressedBGHexColor
            => BrarariaColor.FromHex(_model.LoginBtnPressedBGHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor LoginBtnPressedForegroundHexColor
            => BrarariaColor.FromHex(_model.LoginBtnPressedForegroundHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor LoginBtnHoverBGHexColor
            => BrarariaColor.FromHex(_model.LoginBtnHoverBGHexColor.Get(), BrarariaColor.ConstBlack, false);

        public BrarariaColor LoginBtnHoverForegroundHexColor
            => BrarariaColor.FromHex(_model.LoginBtnHoverForegroundHexColor.Get(), BrarariaColor.ConstBlack, false);

        /// <summary>
        /// The same flag that gates LoginCommand, exposed for binding.
        /// </summary>
        public bool ActivateLoginBtn => _model.ActivateLoginBtn.Get();

        public bool CurrentSelectionIsNotAnDemoAccount => _model.CurrentSelectionIsNotAnDemoAccount.Get();

        public bool HideQrCodeButton => _model.HideQrCodeButton;

        public bool OnUrlRequestSetUsernameForFullname => _model.OnUrlRequestSetUsernameForFullname;

        public bool HideAddAccount => _model.HideAddAccount;

        public bool HideDeleteAccount => _model.HideDeleteAccount;

        public bool HideAddAccountHelpButton => _model.HideAddAccountHelpButton;

        /// <summary>
        /// Assigned once in the constructor; it is a readonly field, unlike the LoginCommand
        /// property.
        /// </summary>
        readonly public RelayCommand ManageAccountCommand;
    }
}
