/*
 * Builds the add-account stage of the login page and ties its fields to a LoginPageViewModel. The
 * constructor lays out the server and port inputs in one row, then the user and password inputs
 * and a right-aligned login button, and wires keyboard handling. Nothing reaches the view model
 * until Bind is called. Bind then pushes view-model values into the fields through bindings,
 * writes each field's text back on every TextChanged, and routes both button clicks to view-model
 * commands. Until Bind receives a non-null view model, button clicks do nothing.
 */
using System;
using Android.Content;
using Android.Graphics;
using Android.Text.Method;
using Android.Text;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using Brararia.AppTranslation;

namespace Brararia.AndroidApp.ViewLayer.LoginPage;

/// <summary>
/// Login-form stage whose input fields are public so other login-page code can read or focus them
/// directly.
/// </summary>
public class AddAccountStageViewHolder : StageViewHolder
{
    public readonly EditText User;
    public readonly EditText LoginServerOrInstance;
    public readonly EditText Port;
    public readonly EditText Password;

    private readonly Button _loginButton;
    private readonly TextView _manageAccountsButton;
    private const int MatchParent = ViewGroup.LayoutParams.MatchParent;
    private const int WrapContent = ViewGroup.LayoutParams.WrapContent;
    /// <summary>
    /// Null until Bind runs with a view model; the click handlers check it, so early taps are
    /// ignored.
    /// </summary>
    private LoginPageViewModel? _loginPageViewModel;

    public AddAccountStageViewHolder(Context context, ViewManager viewManager, LoginPageViewHolder parent)
        : base(context, viewManager, parent, true)
    {
        // The same grid spacing is used as the bottom margin of full-width rows and as the gap
        // between the server and port fields.
        var defaultGrid = AndroidHelper.DefaultGrid_1_0;
        // A horizontal row inside StageRoot so the server and port fields sit side by side above
        // the user field.
        var linn = viewManager.AddView(new LinearLayout(context) { Orientation = Orientation.Horizontal },
            StageRoot,
            new LinearLayout.LayoutParams(MatchParent, WrapContent)
            {
                BottomMargin = defaultGrid
            });
        // Weight 1 with wrap-content width lets the server field take whatever width the
        // fixed-size port field leaves in the row.
        LoginServerOrInstance = viewManager.AddView(
            new EditText(context) { Hint = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.SERVER), InputType = InputTypes.TextFlagNoSuggestions }
                .ExtendImeOptionsWithNoExtractUiAndNoFullscreen(ImeAction.Next),
            linn,
            new LinearLayout.LayoutParams(WrapContent, WrapContent, 1));
        // Number input plus a key listener built from the ten digit characters, so only digits can
        // be typed; the field is a fixed 70 dp wide.
        Port = viewManager.AddView(
            new EditText(context) { Hint = "7020", InputType = InputTypes.ClassNumber, KeyListener = DigitsKeyListener.GetInstance("0123456798") }
                .ExtendImeOptionsWithNoExtractUiAndNoFullscreen(ImeAction.Next),
            linn,
            new LinearLayout.LayoutParams(AndroidHelper.DpToPx(70, false), WrapContent) { LeftMargin = defaultGrid });
        // The filter is built with bounds 0 and 65535, the full range of a TCP or UDP port number.
        Port.SetFilters(new IInputFilter[] { new MinMaxInputFilter(0, 65535) });

        User = viewManager.AddView(
                new EditText(context) { Hint = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.USER), InputType = InputTypes.TextFlagNoSuggestions }
                        .ExtendImeOptionsWithNoExtractUiAndNoFullscreen(ImeAction.Next),
                StageRoot,
                new LinearLayout.LayoutParams(MatchParent, WrapContent)
                {
                    BottomMargin = defaultGrid
                });

        // Its IME action is Go rather than Next, which the EditorAction handler below turns into a
        // login click.
        Password = viewManager.AddView(
                new EditText(context) { Hint = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.PASSWORD) }
                        .ExtendImeOptionsWithNoExtractUiAndNoFullscreen(ImeAction.Go),
                StageRoot,
                new LinearLayout.LayoutParams(MatchParent, WrapContent));
        _loginButton = viewManager.AddView(
            new Button(context)
            {
                Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.LOGIN)
            },
            StageRoot,
            new LinearLayout.LayoutParams(WrapContent, WrapContent)
            {
                Gravity = GravityFlags.Right
            });
        // Applied right after creating the button so its label keeps the translated text's casing.
        _loginButton.DeactivateTextWithAllCapitalLetters();
        _manageAccountsButton = CreateManageAccountButton(context);
        AddButtons(context, viewManager, null, _manageAccountsButton, true);

        // Single-line mode keeps Enter from adding a newline, so the password field's editor
        // action can handle it.
        User.SetSingleLine(true);
        LoginServerOrInstance.SetSingleLine(true);
        Port.SetSingleLine(true);
        Password.SetSingleLine(true);

        // Each time the port field gains focus, SetFocusToTheEndOfText is called on it, so
        // focusing the field does not leave the caret partway into an existing number.
        Port.FocusChange += (sender, args) =>
        {
            if (args.HasFocus)
            {
                (sender as EditText)?.SetFocusToTheEndOfText();
            }
        };
        // Both settings are applied: the transformation masks the typed characters and the
        // password input type is passed to the keyboard.
        Password.TransformationMethod = PasswordTransformationMethod.Instance;
        Password.InputType = InputTypes.ClassText | InputTypes.TextVariationPassword;
        Password.EditorAction += (sender, e) =>
        {
            if (e.ActionId == ImeAction.Go)
            {
                // The soft keyboard's Go key goes through the same path as a tap, so the command's
                // CanExecute check still applies.
                _loginButton.CallOnClick();
                e.Handled = true;
            }
            // A hardware Enter key is handled here and runs the login click once, on key down.
            else if (e.Event is { KeyCode: Keycode.Enter })
            {
                // Both the down and the up event are marked handled; the click fires only on down,
                // so one key press logs in once.
                e.Handled = true;
                if (e.Event.Action == KeyEventActions.Down)
                    _loginButton.CallOnClick();
            }
        };
    }

    /// <summary>
    /// Runs the login command only when a view model is bound and the command's CanExecute returns
    /// true.
    /// </summary>
    private void LoginButton_Click(object? sender, EventArgs e)
    {
        if (_loginPageViewModel != null && _loginPageViewModel.LoginCommand.CanExecute(null))
        {
            _loginPageViewModel.LoginCommand.Execute(null);
        }
    }

    /// <summary>
    /// Same guard as the login click, for the manage-accounts command.
    /// </summary>
    private void OnManageAccountClick(object? sender, EventArgs e)
    {
        if (_loginPageViewModel != null && _loginPageViewModel.ManageAccountCommand.CanExecute(null))
        {
            _loginPageViewModel.ManageAccountCommand.Execute(null);
        }
    }

    /// <summary>
    /// The view model is stored before the null check, so a null argument also unbinds the click
    /// handlers' target and leaves them inert.
    /// </summary>
    public override void Bind(LoginPageViewModel loginPageViewModel)
    {
        _loginPageViewModel = loginPageViewModel;

        if (_loginPageViewModel == null)
            return;

        base.Bind(loginPageViewModel);
        // Removing before adding keeps exactly one subscription per button when Bind is called
        // more than once.
        _loginButton.Click -= LoginButton_Click;
        _loginButton.Click += LoginButton_Click;
        _manageAccountsButton.Click -= OnManageAccountClick;
        _manageAccountsButton.Click += OnManageAccountClick;

        // View-model to view direction for the server field; the reverse direction is the
        // TextChanged handler below.
        LoginServerOrInstance.SetBinding(
            nameof(LoginServerOrInstance),
            new Binding
            {
                Source = _loginPageViewModel,
                Path = nameof(_loginPageViewModel.LoginServerOrInstance),
                SourceValue = () => _loginPageViewModel.LoginServerOrInstance,
                UIValue = (value, toView) =>
                {
                    // Skipping equal text avoids resetting the field, which would fire TextChanged
                    // and write the same value back into the view model.
                    if(toView && value is string valueStr && valueStr != LoginServerOrInstance.Text)
                        SetUiValue(() =>
                        {
                            LoginServerOrInstance.Text = valueStr;
                            // After text is pushed in from the view model, SetFocusToTheEndOfText
                            // is called on the field.
                            LoginServerOrInstance.SetFocusToTheEndOfText();
                        });
                    // Returns the field's current text whether or not anything was applied.
                    return LoginServerOrInstance.Text;
                }
            });
        
        // Background comes from a hex string parsed by FromHex, while the text color is taken from
        // the ArgbInt of a property's color object.
        LoginServerOrInstance.SetBackgroundColor(
            new Color(EldeNo.ComplexDataTypes.BrarariaColor.FromHex(_loginPageViewModel.DefaultTextBackgroundHexColor).ArgbInt));
        LoginServerOrInstance.SetTextColor(new Color(_loginPageViewModel.PasswordTextForegroundHexColor.ArgbInt));
        // Every edit is copied into the view model as the whole current text, keeping
        // LoginServerOrInstance in step with the field.
        LoginServerOrInstance.TextChanged += (sender, args) => _loginPageViewModel.LoginServerOrInstance = LoginServerOrInstance.Text;

        // Same pattern as the server binding: only a differing string is written into the field.
        Port.SetBinding(
            nameof(_loginPageViewModel.LoginPort),
            new Binding
            {
                Source = _loginPageViewModel,
                Path = nameof(_loginPageViewModel.LoginPort),
                SourceValue = () => _loginPageViewModel.LoginPort,
                UIValue = (value, toView) =>
                {
                    if(toView && value is string valueStr && valueStr != Port.Text)
                        SetUiValue(() =>
                        {
                            Port.Text = valueStr;
                        });
                    return Port.Text;
                }
            });
        
        // A second binding on the port field shows it when LoginPortVisibility is true and hides
        // it with Gone otherwise, so the server field's weight then lets it take the whole row.
        Port.SetBinding(
            nameof(_loginPageViewModel.LoginPortVisibility),
            new Binding
            {
                Source = _loginPageViewModel,
                Path = nameof(_loginPageViewModel.LoginPortVisibility),
                SourceValue = () => _loginPageViewModel.LoginPortVisibility,
                UIValue = (value, toView) =>
                {
                    if(toView && value is bool visible)
                        SetUiValue(() =>
                        {
                            Port.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
                        });
                    return Port.Text;
                }
            });

        Port.SetBackgroundColor(
            new Color(EldeNo.ComplexDataTypes.BrarariaColor.FromHex(_loginPageViewModel.DefaultTextBackgroundHexColor).ArgbInt));
        Port.SetTextColor(new Color(_loginPageViewModel.PasswordTextForegroundHexColor.ArgbInt));
        // Typed digits reach the view model as a string in LoginPort.
        Port.TextChanged += (sender, args) => _loginPageViewModel.LoginPort = Port.Text;

        // Same differing-text check as for the server field, without moving the caret.
        User.SetBinding(
            nameof(_loginPageViewModel.LoginUser),
            new Binding
            {
                Source = _loginPageViewModel,
                Path = nameof(_loginPageViewModel.LoginUser),
                SourceValue = () => _loginPageViewModel.LoginUser,
                UIValue = (value, toView) =>
                {
                    if(toView && value is string valueStr && valueStr != User.Text)
                        SetUiValue(() =>
                        {
                            User.Text = valueStr;
                        });
                    return User.Text;
                }
            });

        User.SetBackgroundColor(
            new Color(EldeNo.ComplexDataTypes.BrarariaColor.FromHex(_loginPageViewModel.DefaultTextBackgroundHexColor).ArgbInt));
        User.SetTextColor(new Color(_loginPageViewModel.PasswordTextForegroundHexColor.ArgbInt));
        // Keeps LoginUser equal to the field's text after every edit.
        User.TextChanged += (sender, args) => _loginPageViewModel.LoginUser = User.Text;

        // The password field gets the same text binding; the masking set in the constructor is
        // untouched by it.
        Password.SetBinding(
            nameof(_loginPageViewModel.LoginPassword),
            new Binding
            {
                Source = _loginPageViewModel,
                Path = nameof(_loginPageViewModel.LoginPassword),
                SourceValue = () => _loginPageViewModel.LoginPassword,
                UIValue = (value, toView) =>
                {
                    if(toView && value is string valueStr && valueStr != Password.Text)
                        SetUiValue(() =>
                        {
                            Password.Text = valueStr;
                        });
                    return Password.Text;
                }
            });

        Password.SetBackgroundColor(
            new Color(EldeNo.ComplexDataTypes.BrarariaColor.FromHex(_loginPageViewModel.DefaultTextBackgroundHexColor).ArgbInt));
        Password.SetTextColor(new Color(_loginPageViewModel.PasswordTextForegroundHexColor.ArgbInt));
        // The unmasked password text is copied into LoginPassword on each change.
        Password.TextChanged += (sender, args) => _loginPageViewModel.LoginPassword = Password.Text;

        // Pushes the shared control text color into the manage-accounts button; it returns null
        // because no value is read back from the button.
        _manageAccountsButton.SetBinding(
            nameof(_loginPageViewModel.GeneralUiControlTextForegroundHexColor),
            new Binding
            {
                Source = _loginPageViewModel,
                CompareValues = false,
                Path = nameof(_loginPageViewModel.GeneralUiControlTextForegroundHexColor),
                SourceValue = () => _loginPageViewModel.GeneralUiControlTextForegroundHexColor,
                UIValue = (value, toView) =>
                {
                    if(toView && value is EldeNo.ComplexDataTypes.BrarariaColor color)
                        SetUiValue(() =>
                        {
                            _manageAccountsButton.SetTextColor(new Color(color.ArgbInt));
                        });
                    return null;
                }
            });
        // The same color property drives the login button, so both buttons share one text color.
        _loginButton.SetBinding(
            nameof(_loginPageViewModel.GeneralUiControlTextForegroundHexColor),
            new Binding
            {
                Source = _loginPageViewModel,
                CompareValues = false,
                Path = nameof(_loginPageViewModel.GeneralUiControlTextForegroundHexColor),
                SourceValue = () => _loginPageViewModel.GeneralUiControlTextForegroundHexColor,
                UIValue = (value, toView) =>
                {
                    if(toView && value is EldeNo.ComplexDataTypes.BrarariaColor color)
                        SetUiValue(() =>
                        {
                            _loginButton.SetTextColor(new Color(color.ArgbInt));
                        });
                    return null;
                }
            });
        
        // Enables or disables the login button from ActivateLoginBtn, applying the change through
        // SetUiValue like the other bindings.
        _loginButton.SetBinding(
            nameof(_loginPageViewModel.ActivateLoginBtn),
            new Binding
            {
                Source = _loginPageViewModel,
                CompareValues = false,
                Path = nameof(_loginPageViewModel.ActivateLoginBtn),
                SourceValue = () => _loginPageViewModel.ActivateLoginBtn,
                UIValue = (value, toView) =>
                {
                    if(toView && value is bool enabled)
                        SetUiValue(() =>
                        {
                            _loginButton.Enabled = enabled;
                        });
                    return null;
                }
            });
        
        // Applied to both buttons at the end of Bind, after their text-color bindings are set.
        AndroidHelper.SetItemBackgroundSelectable(_manageAccountsButton);
        AndroidHelper.SetItemBackgroundSelectable(_loginButton);
    }
}
