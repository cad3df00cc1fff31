/*
 * Builds the direct-login stage of the login page: a row with a password field and an optional
 * biometric icon, a login button, and a manage-accounts button that the base stage places. The
 * constructor only creates and lays out the views. Bind stores the view model, attaches the click
 * handlers and sets up bindings that push view model values into the widgets, while password edits
 * flow back through TextChanged. Clicks do nothing useful until Bind has run with a non-null view
 * model. A biometric click looks up a stored password for the current user, server and port and,
 * if one is found, runs the login command with it.
 */
using System;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using Android.Content;
using Android.Graphics;
using Android.Widget;
using Android.Text;
using Android.Text.Method;
using Android.Views;
using Android.Views.InputMethods;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.CrossPlatformManagers;
using EldeNo.ImportedCode;
using EldeNo.Model;
using EldeNo.Tools;
using Brararia.AppTranslation;
using View = Android.Views.View;
using DeviceDetectedBiometricLogin = EldeNo.CrossPlatformManagers.AuthenticationWithBiometrics.DetectedBiometric;


namespace Brararia.AndroidApp.ViewLayer.LoginPage
{
    public class DirectLoginStageViewHolder : StageViewHolder
    {
        /// <summary>
        /// These are the same values as Android's LayoutParams.MatchParent and WrapContent, so the
        /// layout params below can be built from plain ints.
        /// </summary>
        private const int MatchParent = -1;
        private const int WrapContent = -2;

        /// <summary>
        /// Set only in Bind. Until then it is null, and the login and manage-accounts handlers
        /// check for that and do nothing.
        /// </summary>
        private LoginPageViewModel _loginPageViewModel;
        public readonly EditText Password;
        private readonly Button _loginButton;
        private readonly TextView _manageAccountsButton;

        /// <summary>
        /// Starts hidden. It becomes visible only through the binding in Bind, which is set up only
        /// when the device reports a biometric method.
        /// </summary>
        private readonly TextView _biometricLogin;

        public DirectLoginStageViewHolder(Context context, ViewManager viewManager, LoginPageViewHolder parent) :
            base(context, viewManager, parent, false)
        {
            // A horizontal panel, so the password field and the biometric icon share one row.
            Android.Widget.LinearLayout passwordPanel = viewManager.AddView(
                new Android.Widget.LinearLayout(context) { Orientation = Android.Widget.Orientation.Horizontal },
                StageRoot,
                new LinearLayout.LayoutParams(MatchParent, WrapContent));

            // The weight of 1 lets the field take the width the biometric icon leaves free. The
            // Done IME action is what the EditorAction handler below reacts to.
            Password = viewManager.AddView(
                new EditText(context) { Hint = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.PASSWORD) }
                    .ExtendImeOptionsWithNoExtractUiAndNoFullscreen(ImeAction.Done),
                passwordPanel,
                new LinearLayout.LayoutParams(WrapContent, WrapContent, 1f));

            _biometricLogin = viewManager.AddView(
                new TextView(context),
                passwordPanel,
                new LinearLayout.LayoutParams(WrapContent, WrapContent)
                {
                    Gravity = GravityFlags.Center,
                    LeftMargin = 50,
                    RightMargin = 10,
                });
            // The icon is set as the left compound drawable, so the text-less TextView acts as an
            // icon button.
            var biometricButtonIcon = AndroidHelper.GetIconDrawable(context, new BrarariaIcon("biometric", AndroidHelper.DefaultGrid_1_5, BrarariaColor.ConstWhite));
            _biometricLogin.SetCompoundDrawablesWithIntrinsicBounds(biometricButtonIcon, null, null, null);
            // Gone rather than Invisible, so the password field fills the whole row while no
            // biometric option is shown.
            _biometricLogin.Visibility = ViewStates.Gone;

            _loginButton = viewManager.AddView(
                new Button(context) { Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.LOGIN) },
                StageRoot,
                new LinearLayout.LayoutParams(WrapContent, WrapContent) { Gravity = GravityFlags.Right, TopMargin = 50 });
            _loginButton.DeactivateTextWithAllCapitalLetters();

            _manageAccountsButton = CreateManageAccountButton(context);
            // The manage-accounts button is not added to a parent here; the base class's
            // AddButtons places it.
            AddButtons(context, viewManager, null, _manageAccountsButton, true);

            Password.SetSingleLine();
            // The transformation method masks the typed characters, and the password input type
            // marks the field as password text for the keyboard.
            Password.TransformationMethod = PasswordTransformationMethod.Instance;
            Password.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;

            // Login is triggered by going through the login button rather than calling the command
            // directly, so keyboard submits take the same path as a tap.
            Password.EditorAction += (sender, e) =>
            {
                if (e.ActionId == ImeAction.Done)
                {
                    // CallOnClick runs the subscribed Click handlers, so LoginButton_Click applies
                    // its null and CanExecute checks here too.
                    _loginButton.CallOnClick();
                    e.Handled = true;
                }

                // A hardware Enter key is handled here and runs the login click once, on key down.
                else if (e.Event != null && e.Event.KeyCode == Keycode.Enter)
                {
                    // Handled is set for both key down and key up, but login runs only on down, so
                    // one press of Enter triggers one login.
                    e.Handled = true;
                    if (e.Event.Action == KeyEventActions.Down)
                        _loginButton.CallOnClick();
                }
            };
        }

        /// <summary>
        /// Shows the biometric prompt and passes a callback to it. That callback tries to log in
        /// with the password saved for this user, server and port.
        /// </summary>
        private void BiometricButtonOnClick(object sender, EventArgs e)
        {
            // Exceptions thrown while creating the helper or showing the prompt are logged with
            // their stack trace and not rethrown.
            try
            {
                var biometricHelper = new BiometricHelper();

                biometricHelper.ShowBiometricPrompt
                    (
                        () =>
                        {
                            // The lookup key combines user, biometric-login server and port. A
                            // password saved under a different server or port is not found, and
                            // nothing happens apart from a log entry.
                            var password = _loginPageViewModel.LoginUser.ValueForKey(AuthenticationWithBiometrics.BuildInstanceName(
                                                                                         _loginPageViewModel.LoginUser,
                                                                                         _loginPageViewModel.LoginServerForBiometricLogin,
                                                                                         _loginPageViewModel.LoginPort
                                                                                     ));

                            if (!string.IsNullOrEmpty(password))
                            {
                                DebugUtil.Log("BiometricLogin, found password");
                                // The password is assigned before LoginCommand runs on the new
                                // thread, so the command sees the stored value. Unlike
                                // LoginButton_Click, this path does not call CanExecute first.
                                new System.Threading.Thread(() =>
                                    {
                                        _loginPageViewModel.LoginPassword = password;

                                        _loginPageViewModel.LoginCommand.Execute(null);
                                    }
                                ).Start();
                            }
                            else
                            {
                                DebugUtil.Log("BiometricLogin->BiometricButtonOnClick, found no or empty password");
                            }
                        }
                );
            }
            catch (Exception ex)
            {
                DebugUtil.LogError($"BiometricLogin->BiometricButtonOnClick, exception:{ex.Message}, stack:{ex.StackTrace}");
            }
        }

        /// <summary>
        /// Runs the manage-accounts command only when a view model is bound and the command allows
        /// execution.
        /// </summary>
        private void OnOnManageAccountClick(object sender, EventArgs e)
        {
            if (_loginPageViewModel != null && _loginPageViewModel.ManageAccountCommand.CanExecute(null))
            {
                _loginPageViewModel.ManageAccountCommand.Execute(null);
            }
        }

        /// <summary>
        /// Runs the login command under the same conditions: a bound view model and CanExecute
        /// returning true.
        /// </summary>
        private void LoginButton_Click(object sender, System.EventArgs e)
        {
            if (_loginPageViewModel != null && _loginPageViewModel.LoginCommand.CanExecute(null))
            {
                _loginPageViewModel.LoginCommand.Execute(null);
            }
        }

        public override void Bind(LoginPageViewModel loginPageViewModel)
        {
            // The view model is stored before the null check. Bind(null) therefore makes the click
            // handlers no-ops, while subscriptions from an earlier Bind stay attached.
            _loginPageViewModel = loginPageViewModel;
            if (_loginPageViewModel == null) return;

            base.Bind(loginPageViewModel);

            // Each handler is removed before it is added, so repeated Bind calls leave exactly one
            // subscription per handler. Removing a handler that was never added has no effect.
            _loginButton.Click -= LoginButton_Click;
            _loginButton.Click += LoginButton_Click;

            _biometricLogin.Click -= BiometricButtonOnClick;
            _biometricLogin.Click += BiometricButtonOnClick;

            _manageAccountsButton.Click -= OnOnManageAccountClick;
            _manageAccountsButton.Click += OnOnManageAccountClick;

            {
#nullable enable
                // Pushes LoginPassword into the field. Assigning only when the text differs keeps
                // TextChanged from firing again with the same value it just wrote back.
                Password
                    .SetBinding("LoginPassword", new Binding
                    {
                        Source = _loginPageViewModel,
                        Path = loginPageViewModel.GetName(x => x.LoginPassword),
                        SourceValue = () => _loginPageViewModel.LoginPassword,
                        UIValue = (value, set) =>
                        {
                            if (set)
                            {
                                if (value is string text && text != Password.Text)
                                    SetUiValue(() => Password.Text = text);
                            }
                            // The current field text is returned as the UI-side value of the
                            // binding.
                            return Password.Text;
                        },
                    });

                // Enables the password field only when the view model reports that the selected
                // account is not a demo account.
                Password
                    .SetBinding("CurrentSelectionIsNotAnDemoAccount", new Binding
                    {
                        Source = _loginPageViewModel,
                        Path = loginPageViewModel.GetName(x => x.CurrentSelectionIsNotAnDemoAccount),
                        SourceValue = () => _loginPageViewModel.CurrentSelectionIsNotAnDemoAccount,
                        UIValue = (value, set) =>
                        {
                            if (set && (value is bool newValue) && newValue != Password.Enabled)
                                SetUiValue(() => Password.Enabled = newValue);
                            return Password.Text;
                        },
                    });
#nullable restore

                // Completes the round trip: every edit is written back to LoginPassword, which the
                // binding above then sees as already matching the field.
                Password.TextChanged += (sender, args) => _loginPageViewModel.LoginPassword = Password.Text;

                // Text colour is taken from a BrarariaColor's ArgbInt. Values of any other type
                // are ignored, and null is returned because no UI value is read back.
                _manageAccountsButton
                    .SetBinding("GeneralUiControlTextForegroundHexColor", new Binding
                    {
                        Source = _loginPageViewModel,
                        Path = loginPageViewModel.GetName(x => x.GeneralUiControlTextForegroundHexColor),
                        SourceValue = () => _loginPageViewModel.GeneralUiControlTextForegroundHexColor,
                        UIValue = (value, set) =>
                        {
                            if (set && value is BrarariaColor color)
                                SetUiValue(() => _manageAccountsButton.SetTextColor(new Color(color.ArgbInt)));

                            return null;
                        },
                        CompareValues = false
                    });

                // Same colour rule as the manage-accounts button, so both buttons follow one
                // shared foreground colour.
                _loginButton
                    .SetBinding("GeneralUiControlTextForegroundHexColor", new Binding
                    {
                        Source = _loginPageViewModel,
                        Path = loginPageViewModel.GetName(x => x.GeneralUiControlTextForegroundHexColor),
                        SourceValue = () => _loginPageViewModel.GeneralUiControlTextForegroundHexColor,
                        UIValue = (value, set) =>
                        {
                            if (set && value is BrarariaColor color)
                                SetUiValue(() => _loginButton.SetTextColor(new Color(color.ArgbInt)));

                            return null;
                        },
                        CompareValues = false
                    });

                // The enabled state follows ActivateLoginBtn. This is separate from the CanExecute
                // check in LoginButton_Click, and keyboard submits still go through that check.
                _loginButton
                    .SetBinding("ActivateLoginBtn", new Binding
                    {
                        Source = _loginPageViewModel,
                        Path = loginPageViewModel.GetName(x => x.ActivateLoginBtn),
                        SourceValue = () => _loginPageViewModel.ActivateLoginBtn,
                        UIValue = (value, set) =>
                        {
                            if (set && value is bool binActiv)
                                SetUiValue(() => _loginButton.Enabled = (binActiv));

                            return null;
                        },
                        CompareValues = false
                    });


                _manageAccountsButton.SetItemBackgroundSelectable();
                _loginButton.SetItemBackgroundSelectable();

                // Without a detected biometric method no binding is made, so the icon stays Gone
                // whatever BiometricLoginActivated says.
                if (AppModel.Singleton.AuthenticationWithBiometrics.DeviceDetectedBiometric != DeviceDetectedBiometricLogin.None)
                {
                    _biometricLogin
                        .SetBinding("BiometricLoginActivated", new Binding
                        {
                            Source = _loginPageViewModel,
                            Path = loginPageViewModel.GetName(x => x.BiometricLoginActivated),
                            SourceValue = () => _loginPageViewModel.BiometricLoginActivated,
                            CompareValues = false,
                            UIValue = (value, set) =>
                            {
                                // True shows the icon. False uses Gone, which gives its row space
                                // back to the password field.
                                if (set && value is bool show)
                                    SetUiValue(() => _biometricLogin.Visibility = (show) ? ViewStates.Visible : ViewStates.Gone);
                                return null;
                            },
                        });
                }
            }
        }
    }
}
