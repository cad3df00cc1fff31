/*
 * Builds the main menu screen and keeps it in step with its view model. The screen is a
 * full-screen background image behind a horizontally scrolling row of menu sections, with a status
 * bar underneath for sync status and company text. OnCreate builds this fixed view tree and stores
 * the views that later change in fields. The bindings registered in RegisterViewModelsProperties
 * then push view model values into those views through SetUiValue. A notification on
 * UpdateMainMenuSource rebuilds all sections with BuildMainMenu, which asks GetTileView for one
 * square tile per menu entry.
 */
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.EmergencyFileUploadDialog;
using Brararia.AndroidApp.ViewLayer.Presenter;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.Widgets;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Widget;
using EldeNo.ComplexDataTypes;
using EldeNo.Model;
using EldeNo.Tools;
using MainMenuPageModel = EldeNo.Model.MainMenuPage.MainMenuPageModel;
using Android.Views;
using System.Linq;
using EldeNo.Model.MainMenuPage;

namespace Brararia.AndroidApp.ViewLayer.MainMenu
{
    [Activity]
    public class MainMenuPageActivity : OnlinePageActivity
    {
        /// <summary>
        /// Sizes scale with the shared grid unit. A tile is ten units square and a normal icon is
        /// five units, so with a grid unit of 8 px a tile is 80 px and an icon is 40 px.
        /// </summary>
        private readonly int _tileSizePx = AndroidHelper.Grid_1_0 * 10;
        private readonly int _iconSizePx = AndroidHelper.Grid_1_0 * 5;
        private readonly int _cellTitleMargin = AndroidHelper.Grid_0_5;

        /// <summary>
        /// Both stay null until OnCreate gets past the cancel check. That is why BuildMainMenu and
        /// UnregisterViewModelsProperties test _viewModel for null.
        /// </summary>
        private MainMenuPageModel _model;
        private MainMenuPageViewModel _viewModel;

        /// <summary>
        /// Created in OnCreate and kept so the binding callbacks can update them later.
        /// </summary>
        private TextView _companyText;
        private TextView _simpleSyncStatus;
        private ImageView _bodyBackgroundImageView;
        private LinearLayout _sectionsContainer;

        #region Protected Methods

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // When the base class asks to cancel, no views or view model are created and every
            // field stays null.
            if (GetCancelOnCreate())
            {
                return;
            }

            // A null bundle means a fresh start rather than a restore from saved state. Only then
            // is the login process lock cleared.
            if (bundle == null)
            {
                EldeNo.Model.AppModel.Singleton.LoginProcessIsLocked.Set(false);
            }

            _model = (MainMenuPageModel)PageModel;
            _viewModel = new MainMenuPageViewModel(_model);

            Init(_viewModel);

            // In the layout params, -1 is MatchParent and -2 is WrapContent. The FrameLayout
            // stacks its children, so the background image added first is drawn beneath the menu
            // content.
            var frameLayout = ViewManager.AddView(new FrameLayout(this), RootView, new LinearLayout.LayoutParams(-1, -1));

            _bodyBackgroundImageView = ViewManager.AddView(new ImageView(this), frameLayout, new LinearLayout.LayoutParams(-1, -1) { Gravity = GravityFlags.Center });
            _bodyBackgroundImageView.SetAdjustViewBounds(true);
            // CenterCrop fills the whole screen and crops whatever does not fit the view's aspect
            // ratio.
            _bodyBackgroundImageView.SetScaleType(ImageView.ScaleType.CenterCrop);

            var responsiveLayout = ViewManager.AddView(new LinearLayout(this) { Orientation = Android.Widget.Orientation.Vertical}, frameLayout, new LinearLayout.LayoutParams(-1, -1));
            // Weight 1 gives the scroll view all the height the status bar does not need. The
            // status bar wraps its height, so it stays at the bottom.
            var scrollView = ViewManager.AddView(new HorizontalScrollView(this), responsiveLayout, new LinearLayout.LayoutParams(-1, -1, 1f));

            frameLayout.SetBackgroundColor(new Color(_model.Sfa.BodyBackgroundColor.ArgbInt));

            _sectionsContainer = new LinearLayout(this) { Orientation = Android.Widget.Orientation.Horizontal };
            // The container wraps its width, so a wide set of sections can grow past the screen
            // and scroll sideways.
            scrollView.AddView(_sectionsContainer, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.MatchParent));

            var statusBar = ViewManager.AddView(new LinearLayout(this) { Orientation = Android.Widget.Orientation.Horizontal }, responsiveLayout, new LinearLayout.LayoutParams(-1, -2));

            statusBar.SetBackgroundColor(new Color(_model.Sfa.FrameBackgroundColor.ArgbInt));

            // The sync status wraps its width, while the company text takes the remaining width
            // with weight 1 and is right-aligned. Both are kept to one ellipsized line.
            _simpleSyncStatus = ViewManager.AddView(new TextView(this) { Gravity = GravityFlags.CenterVertical | GravityFlags.Left }, statusBar, new LinearLayout.LayoutParams(-2, -1));
            _simpleSyncStatus.SetTextColor(new Color(_model.Sfa.FrameTextColor.ArgbInt));
            _simpleSyncStatus.SetPadding(15, 5, 5, 5);
            _simpleSyncStatus.Ellipsize = TextUtils.TruncateAt.End;
            _simpleSyncStatus.SetTextSize(Android.Util.ComplexUnitType.Dip, 12);
            _simpleSyncStatus.SetMaxLines(1);

            _companyText = ViewManager.AddView(new TextView(this) { Gravity = GravityFlags.CenterVertical | GravityFlags.Right }, statusBar, new LinearLayout.LayoutParams(-2, -1, 1));
            _companyText.SetTextColor(new Color(_model.Sfa.FrameTextColor.ArgbInt));
            _companyText.SetPadding(5, 5, 15, 5);
            _companyText.Ellipsize = TextUtils.TruncateAt.End;
            _companyText.SetTextSize(Android.Util.ComplexUnitType.Dip, 12);
            _companyText.SetMaxLines(1);
        }

        #endregion Protected Methods

        #region Private Methods

        /// <summary>
        /// Removes all existing sections before rebuilding. Repeated calls therefore replace the
        /// tiles instead of adding more. Nothing happens until the view model has a menu.
        /// </summary>
        private void BuildMainMenu()
        {
            if (_viewModel?.DalMainMenu == null)
            {
                return;
            }

            _sectionsContainer.RemoveAllViews();

            foreach (var section in _viewModel.DalMainMenu.Sections)
            {
                // A section without entries is skipped completely, caption included.
                if (section.Entries == null)
                {
                    continue;
                }

                var margin = AndroidHelper.Grid_1_0;

                var sectionLayoutMain = new LinearLayout(this) { Orientation = Android.Widget.Orientation.Vertical };
                _sectionsContainer.AddView(sectionLayoutMain, new LinearLayout.LayoutParams(-2, -1) { LeftMargin = margin, RightMargin = margin, TopMargin = margin, BottomMargin = margin });

                var textView = new TextView(this) { Text = section.Caption };
                AndroidHelper.SetTextAppearance(textView, AndroidHelper.TextAppearance.large, true);
                textView.SetTextColor(new Color(_model.Sfa.BodyTabColor.ArgbInt));
                sectionLayoutMain.AddView(textView, new ViewGroup.LayoutParams(-2, -2));

                // In the vertical section layout, weight 1 hands the flow layout all the height
                // left below the caption. The fixed height of 10 is only the starting size before
                // that leftover is shared out.
                var flowLayoutLinearLayoutParams = new LinearLayout.LayoutParams(-2, 10, 1) { TopMargin = AndroidHelper.Grid_1_0 };
                var flowLayout = new FlowLayout(this) { CellSpacing = AndroidHelper.Grid_1_0 };
                sectionLayoutMain.AddView(flowLayout, flowLayoutLinearLayoutParams);

                // Select calls GetTileView for each entry as the loop runs. Each tile gets the
                // fixed square tile size.
                foreach (var tile in section.Entries.Select(GetTileView))
                {
                    flowLayout.AddView(tile, new ViewGroup.LayoutParams(_tileSizePx, _tileSizePx));
                }
            }
        }

        /// <summary>
        /// Each tile uses two frames. The outer frame shows the entry's background colour. The
        /// inner frame gets the selectable background from AndroidHelper and the click handler, so
        /// press feedback is drawn over the colour. Each tile has its own MainMenuItemModel, built
        /// from the entry's click action code, which handles the click.
        /// </summary>
        private Android.Views.View GetTileView(EldeNo.Dal.Menu.DalMenuEntry entry)
        {
            var entryModel = new MainMenuItemModel(_model, entry.ClickActionCode);

            var outer = new SquareFrameLayout(this);
            // Color is built from red, green and blue only, so the tile background is always
            // opaque whatever alpha the entry colour carries.
            outer.SetBackgroundColor(new Color(entry.BackgroundColor.Red, entry.BackgroundColor.Green, entry.BackgroundColor.Blue));

            var inner = new SquareFrameLayout(this);

            AndroidHelper.SetItemBackgroundSelectable(inner);

            inner.Click += (s, e) => { entryModel.EntryClicked(); };

            outer.AddView(inner, new FrameLayout.LayoutParams(-1, -1));

            var icon = new ImageView(this);

            int iconTopMargin = AndroidHelper.Grid_2_0;

            // A fill-fit icon is rendered at full tile size with no top margin. Any other icon is
            // rendered at the smaller icon size, Grid_2_0 below the top edge.
            if (entry.FillFitIcon)
            {
                icon.SetImageDrawable(AndroidHelper.GetIconDrawable(this, new EldeNo.ImportedCode.BrarariaIcon(entry.Icon, _tileSizePx, (EldeNo.ComplexDataTypes.BrarariaColor)entry.IconColor), BrarariaColor.ConstWhite));
                iconTopMargin = 0;
            }
            else
            {
                icon.SetImageDrawable(AndroidHelper.GetIconDrawable(this, new EldeNo.ImportedCode.BrarariaIcon(entry.Icon, _iconSizePx, (EldeNo.ComplexDataTypes.BrarariaColor)entry.IconColor), BrarariaColor.ConstWhite));
            }

            inner.AddView(icon, new FrameLayout.LayoutParams(-2, -2) { Gravity = GravityFlags.CenterHorizontal | GravityFlags.Top, TopMargin = iconTopMargin });

            var text = new TextView(this);

            // The text size is in pixels and equals one grid unit, so captions scale with the
            // tiles.
            text.SetTextSize(Android.Util.ComplexUnitType.Px, AndroidHelper.Grid_1_0);

            text.Text = entry.Caption;
            text.SetTextColor(new Color(entry.TextColor.ArgbInt));

            // The caption sits at the bottom left, with _cellTitleMargin on every side.
            inner.AddView(text, new FrameLayout.LayoutParams(-2, -2) { Gravity = GravityFlags.Left | GravityFlags.Bottom }.SetMargins(_cellTitleMargin));

            return outer;
        }

        #endregion Private Methods

        #region Binding

        protected override void RegisterViewModelsProperties()
        {
            base.RegisterViewModelsProperties();

            this.SetBinding(nameof(_viewModel.EmergencyFileUploadViewModel.EmergencyFileUploadIsVisible), new Binding()
            {
                Source = _viewModel.EmergencyFileUploadViewModel,
                BindingId = BindingActivityId,
                CompareValues = false,
                ReadInitValue = false,
                Path = _viewModel.EmergencyFileUploadViewModel.GetName(x => x.EmergencyFileUploadIsVisible),
                SourceValue = () => _viewModel.EmergencyFileUploadViewModel.EmergencyFileUploadIsVisible,
                UIValue = (arg1, arg2) =>
                {
                    // The dialog opens only when arg2 is true and the value is boolean true. A
                    // false value does nothing here.
                    if (arg2 && arg1 is bool val && val)
                    {
                        SetUiValue(() => new EmergencyFileUploadDialogAlertDialog().Show(this, _viewModel.EmergencyFileUploadViewModel));
                    }
                    return null;
                }
            });

            this.SetBinding(nameof(_viewModel.CompanyText), new Binding()
            {
                Source = _viewModel,
                BindingId = BindingActivityId,
                CompareValues = false,
                Path = _viewModel.GetName(x => x.CompanyText),
                SourceValue = () => _viewModel.CompanyText,
                UIValue = (arg1, arg2) =>
                {
                    // Only string values are applied. Null leaves the previous text in place, as
                    // does a callback that runs before the view exists.
                    if(arg2 && arg1 is string val && _companyText != null)
                        SetUiValue(() => _companyText.Text = val);

                    return null;
                },
            });

            this.SetBinding(nameof(_viewModel.MainMenuSimpleSyncStatus), new Binding()
            {
                Source = _viewModel,
                BindingId = BindingActivityId,
                CompareValues = false,
                Path = _viewModel.GetName(x => x.MainMenuSimpleSyncStatus),
                SourceValue = () => _viewModel.MainMenuSimpleSyncStatus,
                UIValue = (arg1, arg2) =>
                {
                    if(arg2 && arg1 is string val && _simpleSyncStatus != null)
                        SetUiValue(() => _simpleSyncStatus.Text = val);

                    return null;
                }
            });

            this.SetBinding(nameof(_viewModel.UpdateMainMenuSource), new Binding()
            {
                Source = _viewModel,
                BindingId = BindingActivityId,
                CompareValues = false,
                Path = _viewModel.GetName(x => x.UpdateMainMenuSource),
                SourceValue = () => _viewModel.UpdateMainMenuSource,
                UIValue = (arg1, arg2) =>
                {
                    // The value itself is ignored. Any callback with arg2 true rebuilds the whole
                    // menu on the UI path.
                    if (arg2)
                        SetUiValue(BuildMainMenu);
                    return null;
                }
            });

            this.SetBinding(nameof(_viewModel.ActivatePermanentFileLog), new Binding()
            {
                Source = _viewModel,
                BindingId = BindingActivityId,
                CompareValues = false,
                ReadInitValue = false,
                Path = _viewModel.GetName(x => x.ActivatePermanentFileLog),
                SourceValue = () => _viewModel.ActivatePermanentFileLog,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2 && arg1 is bool val)
                        SetUiValue(() =>
                        {
                            // Copies the flag to the App-level ActivatePermanentFileLog setting.
                            App.ActivatePermanentFileLog = val;
                        });
                    return null;
                }
            });

            // Unlike the other bindings, this one sets no BindingId.
            this.SetBinding(nameof(_viewModel.BodyBackgroundImagePath), new Binding()
            {
                Source = _viewModel,
                CompareValues = false,
                Path = _viewModel.GetName(x => x.BodyBackgroundImagePath),
                SourceValue = () => _viewModel.BodyBackgroundImagePath,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2 && arg1 is string val)
                        SetUiValue(() => _bodyBackgroundImageView.SetImageDrawable(Drawable.CreateFromPath(val)));

                    return null;
                },
            });
        }

        protected override void UnregisterViewModelsProperties()
        {
            base.UnregisterViewModelsProperties();

            // The null-conditional chain covers the case where OnCreate returned early and
            // _viewModel was never set. This property is unregistered on the nested
            // EmergencyFileUploadViewModel, which was its binding source.
            _viewModel
                ?.EmergencyFileUploadViewModel
                ?.UnRegisterSingleProperty(nameof(_viewModel.EmergencyFileUploadViewModel.EmergencyFileUploadIsVisible));
        }

        #endregion Binding
    }
}
