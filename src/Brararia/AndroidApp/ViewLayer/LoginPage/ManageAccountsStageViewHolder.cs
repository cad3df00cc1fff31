/*
 * Builds the account-management stage of the login page: a list that fills the spare height and a
 * bottom row with a QR-code scanner button on the left and an about button on the right, all
 * placed in the stage root that the base constructor creates. Bind stores the view model, lets the
 * base class bind the header, and then attaches bindings that recolour the about text and the QR
 * icon and show or hide the QR button. Bind must come after construction because it uses the
 * buttons made there. Every view change in the binding callbacks goes through SetUiValue, so it
 * runs on the UI thread.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.ViewModel;
using Brararia.AppTranslation;
using System.IO;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Helper;
using EldeNo.ImportedCode;

namespace Brararia.AndroidApp.ViewLayer.LoginPage
{
    public class ManageAccountsStageViewHolder : StageViewHolder
    {
        /// <summary>
        /// The same value the base class holds in a private constant, repeated here because the
        /// base copy is not visible to subclasses.
        /// </summary>
        private const int MatchParent = ViewGroup.LayoutParams.MatchParent; //-1

        public readonly ListView AccountList;
        public readonly TextView AboutButton;
        public readonly TextView QrCodeScannerButton;
        /// <summary>
        /// Kept for Bind, which rebuilds the QR icon drawable whenever the colour binding fires.
        /// </summary>
        private readonly Context _context;

        /// <summary>
        /// The binding lambdas read this field when they run, so they always use the model most
        /// recently passed to Bind.
        /// </summary>
        private LoginPageViewModel _loginPageViewModel;

        public ManageAccountsStageViewHolder(Context context, ViewManager viewManager, LoginPageViewHolder parent) : base(context, viewManager, parent)
        {
            _context = context;

            // A height of 0 with weight 1 makes the list take all the vertical space left between
            // the header and the button row, which keeps the buttons at the bottom.
            AccountList = viewManager.AddView(new ListView(context), StageRoot, new LinearLayout.LayoutParams(MatchParent, 0, 1));
            // Clearing the divider draws list rows with no separator lines.
            AccountList.Divider = null;

            QrCodeScannerButton = CreateQrCodeScannerButton(context);
            AboutButton = CreateAboutButton(context);

            // Passing false gives the spacer above the button row zero weight, because the list
            // already takes up the spare height.
            this.AddButtons(context, viewManager, QrCodeScannerButton, AboutButton, false);

            // The header starts with the translated manage-accounts label, and the base IssueText
            // binding set up in Bind can replace it later.
            this.Header.Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.MANAGE_ACCOUNTS);
        }


        public override void Bind(LoginPageViewModel loginPageViewModel)
        {
            // The model is stored before the null check. A null model therefore creates no
            // bindings and skips the base Bind as well.
            _loginPageViewModel = loginPageViewModel;
            if (_loginPageViewModel == null)
            {
                return;
            }

            base.Bind(loginPageViewModel);
            // UIValue gets the source value and a flag. Only when the flag is set and the value is
            // a BrarariaColor is the about text recoloured from its ARGB integer, and the callback
            // returns null.
            AboutButton.SetBinding("GeneralUiControlTextForegroundHexColor",
                                   new Binding()
                                   {
                                       Source = _loginPageViewModel,
                                       FireOnlyPropertyChange = true,
                                       CompareValues = false,
                                       Path = "GeneralUiControlTextForegroundHexColor",
                                       SourceValue = () => _loginPageViewModel.GeneralUiControlTextForegroundHexColor,
                                       UIValue = (arg1, arg2) =>
                                       {
                                           if (arg2 && arg1 is EldeNo.ComplexDataTypes.BrarariaColor color)
                                           {
                                               SetUiValue(() => AboutButton.SetTextColor(new Color(color.ArgbInt)));
                                           }
                                           return null;
                                       }
                                   });
            // The property is a hide flag, so true maps to Gone, which takes no layout space, and
            // false maps to Visible.
            QrCodeScannerButton.SetBinding("QrCodeButtonVisibility", new Binding
                                                                     {
                                                                         Source = _loginPageViewModel,
                                                                         CompareValues = false,
                                                                         Path = "QrCodeButtonVisibility",
                                                                         SourceValue = () => _loginPageViewModel.HideQrCodeButton,
                                                                         UIValue = (arg1, arg2) =>
                                                                         {
                                                                            if (arg2 && arg1 is bool value)
                                                                            {
                                                                                SetUiValue(() => QrCodeScannerButton.Visibility = value ? ViewStates.Gone : ViewStates.Visible);
                                                                            }
                                                                            return null;
                                                                         }
                                                                     });
            // This follows the same colour property as the about button but under its own key. It
            // rebuilds the QR icon at 1.5 grid units in the new colour and replaces the white icon
            // set when the button was created.
            QrCodeScannerButton.SetBinding("QrCodeScannerButtonColor", new Binding
            {
                Source = _loginPageViewModel,
                Path = "GeneralUiControlTextForegroundHexColor",
                SourceValue = () => _loginPageViewModel.GeneralUiControlTextForegroundHexColor,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2 && arg1 is EldeNo.ComplexDataTypes.BrarariaColor color)
                    {
                        SetUiValue(() =>
                        {
                            // The drawable is built inside the UI-thread action, so the icon is
                            // created and attached on that thread together.
                            var drawableLeft = AndroidHelper.GetIconDrawable(_context, new BrarariaIcon(BrarariaIcon.ico_qrcode, AndroidHelper.DefaultGrid_1_5, color), null);
                            QrCodeScannerButton.SetCompoundDrawablesWithIntrinsicBounds(drawableLeft, null, null, null);
                        }
                                  );
                        
                    }
                    return Header.Text;
                }
            });

            // The helper is applied to both text buttons on every Bind call with a non-null model.
            AndroidHelper.SetItemBackgroundSelectable(QrCodeScannerButton);
            AndroidHelper.SetItemBackgroundSelectable(AboutButton);
        }
    }
}
