/*
 * Provides the shared frame for each login-page stage. The constructor builds a vertical stage
 * root inside the parent's bottom part, a header row holding a title text and a help image button,
 * and a fixed gap below that row. Subclasses add their own content to StageRoot and then call
 * AddButtons to append a two-button row with a flexible gap between the buttons. Bind ties the
 * header text and colour to the view model and sets the help button's visibility, and overriding
 * classes call it before adding their own bindings.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.ViewModel;
using Brararia.AppTranslation;
using System;
using Brararia.AndroidApp.Helper;
using EldeNo.ImportedCode;
using static EldeNo.ComplexDataTypes.BrarariaColor;

namespace Brararia.AndroidApp.ViewLayer.LoginPage
{
    public abstract class StageViewHolder
    {
        public readonly LinearLayout StageRoot;
        /// <summary>
        /// Margin applied on all four sides of the stage root.
        /// </summary>
        private readonly static int DefaultMargin = AndroidHelper.DefaultGrid_2_0;
        private const int MatchParent = ViewGroup.LayoutParams.MatchParent; //-1
        private const int WrapContent = ViewGroup.LayoutParams.WrapContent; //-2


        private readonly LinearLayout _issueLinearLayout;
        public readonly TextView Header;
        private readonly ImageButton _addLoginHelp;

        /// <summary>
        /// The binding lambdas read this field when they run, so they follow the model most
        /// recently passed to Bind.
        /// </summary>
        private LoginPageViewModel _loginPageViewModel;

        protected StageViewHolder(Context context, ViewManager viewManager, LoginPageViewHolder parent, bool isAddAccount = false)
        {
            // On tablets the stage is 24 grid units wide and centred; on other devices the width
            // is replaced with MatchParent.
            var width = AndroidHelper.DefaultGrid_1_0 * 24;

            var dpHeight = AndroidHelper.DefaultGrid_1_0;
            var displayMetrics = ((Activity)context).WindowManager.DefaultDisplay.Height;
            if (AndroidHelper.PxToDp(displayMetrics) < 560)
            {
                dpHeight = AndroidHelper.DefaultGrid_1_0;
            }
            if (!AndroidHelper.IsTablet)
            {
                width = MatchParent;
            }
            
            // The height fills the parent. Top plus CenterHorizontal gravity places a narrower
            // tablet stage centred at the top.
            var stageRootLayoutParams = new FrameLayout.LayoutParams(width, MatchParent)
            {
                TopMargin = DefaultMargin,
                MarginStart = DefaultMargin,
                MarginEnd = DefaultMargin,
                BottomMargin = DefaultMargin,
                Gravity = Android.Views.GravityFlags.Top | Android.Views.GravityFlags.CenterHorizontal
            };
            StageRoot = viewManager.AddView(new LinearLayout(context)
                                            {
                                                Orientation = Orientation.Vertical,
                                            }, 
                                            parent.BottomPart,
                                            stageRootLayoutParams);

            // The header row is 2 grid units tall.
            _issueLinearLayout = viewManager.AddLayout(new LinearLayout(context)
            {
                Orientation = Orientation.Horizontal
            }, StageRoot, new LinearLayout.LayoutParams(MatchParent, AndroidHelper.DefaultGrid_2_0));

            // A width of 0 with weight 1 lets the header take all the width left over, which
            // pushes the help button to the right end at its natural size.
            Header = viewManager.AddView(new TextView(context), _issueLinearLayout, new LinearLayout.LayoutParams(0, WrapContent, 1));
            _addLoginHelp = viewManager.AddView(new ImageButton(context), _issueLinearLayout, new LinearLayout.LayoutParams(WrapContent, WrapContent));
            AndroidHelper.SetItemBackgroundSelectable(_addLoginHelp);
            // Only add-account stages get the help icon and the click handler. In other stages the
            // image button stays empty, and Bind still sets its visibility.
            if (isAddAccount)
            {
                var helpButton = AndroidHelper.GetIconDrawable(context, new BrarariaIcon(BrarariaIcon.ico_help, AndroidHelper.DefaultGrid_1_5, ConstWhite), ConstWhite);
                // If the helper returns no drawable, the button keeps no image and gets no click
                // handler.
                if (helpButton != null)
                {
                    _addLoginHelp.SetImageDrawable(helpButton);
                    _addLoginHelp.SetForegroundGravity(Android.Views.GravityFlags.CenterVertical | Android.Views.GravityFlags.Right);
                    _addLoginHelp.Click += (sender, args) =>
                    {
                        AndroidHelper.OpenUri("https://help.example/addaccount");
                    };
                }
            }

            // White is set after the text appearance is applied, and the colour binding in Bind
            // can replace it later.
            AndroidHelper.SetTextAppearance(Header, AndroidHelper.TextAppearance.large, false);
            Header.SetTextColor(Color.White);
            // A fixed spacer 1.5 grid units high separates the header row from the subclass
            // content.
            viewManager.AddView(new View(context), StageRoot, 1, AndroidHelper.DefaultGrid_1_5);
        }

        /// <summary>
        /// Appends a 1x1 spacer and then a horizontal row. With addSpacer true the spacer gets
        /// weight 1 and absorbs the spare stage height, which pushes the row to the bottom; with
        /// false it has weight 0.
        /// </summary>
        internal void AddButtons(Context context, ViewManager viewManager, View leftButton, View rightButton, bool addSpacer)
        {
            viewManager.AddView(new View(context), StageRoot, new LinearLayout.LayoutParams(1, 1, addSpacer ? 1 : 0));
            
            var padding = AndroidHelper.DefaultGrid_0_5;
            var buttonContainerContainer = new LinearLayout(context) { Orientation = Orientation.Horizontal };
            var buttonContainer = viewManager.AddView(buttonContainerContainer, StageRoot, MatchParent, WrapContent);

            // Either button may be null. That side is then left empty, and the weighted gap still
            // pushes the other button to its edge.
            if (leftButton != null)
            {
                // Only vertical padding of half a grid unit is applied; the horizontal padding is
                // set to zero, so the button content lines up with the row's edges.
                leftButton.SetPadding(0, padding, 0, padding);
                viewManager.AddView(leftButton, buttonContainer, new LinearLayout.LayoutParams(WrapContent, WrapContent));
            }

            // A 1x1 view with weight 1 takes all the free width between the two buttons.
            viewManager.AddView(new View(context), buttonContainer, new LinearLayout.LayoutParams(1, 1, 1));

            if (rightButton != null)
            {
                rightButton.SetPadding(0, padding, 0, padding);
                viewManager.AddView(rightButton, buttonContainer, new LinearLayout.LayoutParams(WrapContent, WrapContent));
            }
        }

        /// <summary>
        /// Returns an unstyled TextView with the translated label and leaves layout, colour and
        /// click handling to the caller.
        /// </summary>
        internal static TextView CreateManageAccountButton(Context context)
        {
            return new TextView(context)
            {
                Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.MANAGE_ACCOUNTS)
            };
        }

        protected static TextView CreateAboutButton(Context context)
        {
            return new TextView(context)
            {
                Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.ABOUT)
            };
        }

        /// <summary>
        /// The QR button has no text, only a white icon on its left. A subclass colour binding may
        /// swap that icon for a coloured one.
        /// </summary>
        protected static TextView CreateQrCodeScannerButton(Context context)
        {
            var returnValue = new TextView(context);
            
            var drawableLeft = AndroidHelper.GetIconDrawable(context, new BrarariaIcon(BrarariaIcon.ico_qrcode, AndroidHelper.DefaultGrid_1_5, ConstWhite), null);
            returnValue.SetCompoundDrawablesWithIntrinsicBounds(drawableLeft, null, null, null);
            
            return returnValue;
        }


        /// <summary>
        /// Stores the model and returns early on null without creating any bindings. Overrides call
        /// this first, so the header bindings exist before their own are added.
        /// </summary>
        public virtual void Bind(LoginPageViewModel loginPageViewModel)
        {
            _loginPageViewModel = loginPageViewModel;
            if (_loginPageViewModel == null)
            {
                return;
            }

            Header.SetBinding("IssueText", new Binding
            {
                Source = _loginPageViewModel,
                Path = "IssueText",
                SourceValue = () => _loginPageViewModel.IssueText,
                UIValue = (arg1, arg2) =>
                {
                    // The header is assigned only when the text differs. A null or non-string
                    // value leaves it unchanged, and the current header text is returned in every
                    // case.
                    if (arg2 && arg1 is string text && text != Header.Text)
                    {
                        SetUiValue(() => Header.Text = text);
                    }
                    return Header.Text;
                }
            });
            // This follows the shared colour property but is registered under its own key,
            // separate from the IssueText binding on the same view.
            Header.SetBinding("IssueTextTextColor", new Binding
            {
                Source = _loginPageViewModel,
                Path = "GeneralUiControlTextForegroundHexColor",
                SourceValue = () => _loginPageViewModel.GeneralUiControlTextForegroundHexColor,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2 && arg1 is EldeNo.ComplexDataTypes.BrarariaColor color)
                    {
                        SetUiValue(() => Header.SetTextColor(new Color(color.ArgbInt)));
                    }
                    return Header.Text;
                }
            });
            // Visibility is read once here and not bound, so a later change to
            // HideAddAccountHelpButton takes effect only on the next Bind.
            if(_addLoginHelp != null)
            _addLoginHelp.Visibility = _loginPageViewModel.HideAddAccountHelpButton ? ViewStates.Gone : ViewStates.Visible;
        }

        /// <summary>
        /// Every view change made by a binding callback passes through here, so it runs on the UI
        /// thread through ThreadingUtil.
        /// </summary>
        protected static void SetUiValue(Action valueAction)
        {
            ThreadingUtil.RunOnUiThread(valueAction);
        }
    }
}
