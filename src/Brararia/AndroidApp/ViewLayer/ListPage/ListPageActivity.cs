/*
 * Shows a list page either as a horizontally scrollable table with a caption header or as a grid
 * of cards, and lets the user edit one selected field of a row in a panel docked below the list.
 * OnCreate builds all views once, and RegisterViewModelsProperties then wires ListPageViewModel
 * properties and commands to them, routing each view change through SetUiValue. A field selection
 * flows from the SelectedField binding into UpdateEditModelBinding, which rebinds one of four
 * reusable field editors, fills the quick buttons, scrolls the row into view and shows or hides
 * the keyboard. The lifecycle overrides freeze the RecyclerView layout while the page is paused,
 * finishing or destroyed, and OnPause and OnDestroy also give the adapter a new executor id or
 * destroy it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;
using AndroidX.AppCompat.App;
using AndroidX.Core.View;
using AndroidX.RecyclerView.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.AlertDialogMenuChooser;
using Brararia.AndroidApp.ViewLayer.CardPage;
using Brararia.AndroidApp.ViewLayer.CardPage.SubControls;
using Brararia.AndroidApp.ViewLayer.Filter;
using Brararia.AndroidApp.ViewLayer.ListPage.SubControls;
using Brararia.AndroidApp.ViewLayer.Presenter;
using Brararia.AndroidApp.ViewLayer.SpecialViews;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.ViewModel.Card.Items;
using Brararia.AppTranslation;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.ImportedCode;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.BrarariaPage.ListPage;
using EldeNo.Model.Card.CardItems;
using EldeNo.Model.Filter;
using static EldeNo.Queueing.QueueCommand;
using EldeNo.Tools;
using Java.Lang;
using Exception = System.Exception;
using Math = System.Math;

namespace Brararia.AndroidApp.ViewLayer.ListPage
{
    [Activity]
    public class ListPageActivity : OnlinePageActivity
    {
        /// <summary>
        /// View model for the whole page; created in OnCreate from PageModel and read by every
        /// binding, click handler and menu handler below.
        /// </summary>
        private ListPageViewModel _listPageViewModel;
        private RecyclerView _recyclerView;
        private TextView _listEmptyPlaceHolder;
        private ListPageAdapter _adapter;

        /// <summary>
        /// Bottom edit panel: an inner row with the field editor, quick buttons and (on tablets)
        /// navigation arrows, plus the keyboard placeholder row; hidden whenever no field is
        /// selected.
        /// </summary>
        private LinearLayout _editViewGroup;
        /// <summary>
        /// Row holding the keyboard placeholder view; KeyboardIsShown toggles it, and
        /// UpdateEditModelBinding hides it when an enabled text field brings up the real keyboard.
        /// </summary>
        private LinearLayout _editLineForKeyboardPlaceholder;
        private FrameLayout _editViewContainer;
        /// <summary>
        /// Layout-specific scroll routine set in OnCreate; it stays null if OnCreate returned
        /// early, which is why callers use ?.Invoke.
        /// </summary>
        private Action<int> _scrollToPosition;
        private CardTextView _fieldTextView;
        private CardCheckBoxView _fieldCheckBoxView;
        private CardOptionView _fieldOptionView;
        private CardDateTimeView _fieldDateTimeView;
        private EditableListKeyboardPlaceholderView _keyboardPlaceholder;
        private IMenuItem _menuItemSort;
        private IMenuItem _menuItemFilter;
        private IMenuItem _menuItemToggleEditMode;
        private BrarariaColor _buttonIconColor;
        /// <summary>
        /// Created only in table layout and null in grid layout; the ItemsSource binding checks it,
        /// and the CurrentControlWithFocusPosition binding that uses it is registered only for
        /// tables.
        /// </summary>
        private HorizontalScrollView _tableScrollview;
        private readonly int _editViewMargin = AndroidHelper.DefaultGrid_0_5;
        /// <summary>
        /// Field view model currently bound into the edit panel and subscribed while bound;
        /// RemoveEditBinding unsubscribes it and sets it back to null.
        /// </summary>
        private CardFieldViewModel _currentEditViewModel;

        /// <summary>
        /// Three image buttons in the edit panel; a button's position in this list is the index of
        /// the linked item model it displays and clicks.
        /// </summary>
        private readonly List<ImageButton> _quickButtons = new List<ImageButton>();

        /// <summary>
        /// Looked up on each access; UpdateEditModelBinding uses it to request the soft keyboard
        /// for the text editor.
        /// </summary>
        InputMethodManager GetInputMethodManager =>
            (InputMethodManager) GetSystemService(InputMethodService);

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // When the base class cancels creation, return before any view is built; every field
            // then stays null, so later handlers rely on their null checks.
            if (GetCancelOnCreate())
            {
                return;
            }

            // PageModel must be a ListPageModel, otherwise this cast throws before any view
            // exists.
            _listPageViewModel = new ListPageViewModel((ListPageModel) PageModel);
            Init(_listPageViewModel);

            // Calc maxValues to have a good initial size values for fields
            var lastSizes = AndroidHelper.Grid_0_2_5 * 3;
            // Screen size in pixels; the width handed to the width calculation is reduced by
            // lastSizes and converted to dp, e.g. a 1080 px wide screen with lastSizes of 30 px
            // passes PxToDp(1050).
            var point = new Point();
            WindowManager.DefaultDisplay.GetSize(point);
            _listPageViewModel.CollectAllControlsAndCalcMaxWidthValues(new System.Drawing.Size(AndroidHelper.PxToDp(point.X - lastSizes), AndroidHelper.PxToDp(point.Y)),
                0, AndroidHelper.TableLayoutCellSpaceHolderSize);

            // Quick-button icons later use this app bar foreground color, converted once here.
            _buttonIconColor = BrarariaColor.FromInteger((int) AppBarForegroundColor);
            if (_listPageViewModel.IsTableLayout)
            {
                // The horizontal scroll view takes the remaining height (weight 1) of RootView;
                // its content group wraps its width (-2), so the table can be wider than the
                // screen, and the header and the rows scroll sideways together.
                _tableScrollview = ViewManager.AddView(new HorizontalScrollView(this), RootView, Lp.LinearLayoutLp(-1, 0, 1));

                var contentViewGroup = ViewManager.AddView(new LinearLayout(this) {Orientation = Orientation.Vertical}, _tableScrollview, new ViewGroup.LayoutParams(-2, -1));

                // Header row for column captions, with lastSizes margins above and below.
                var tableHeaderView = ViewManager.AddView(new LinearLayout(this) {Orientation = Orientation.Horizontal}, contentViewGroup,
                    Lp.SetMargins(new LinearLayout.LayoutParams(-2, -2), 0, lastSizes, 0, lastSizes));

                // With no row layout the table gets an empty header and only the rows are shown.
                var rowLayout = _listPageViewModel.ListTableLayoutRowLayout();
                if (rowLayout != null)
                {
                    // One caption per control, walking every column in order and each column's
                    // controls in order, so caption order follows the row layout.
                    foreach (var control in rowLayout.ListTableColumnLayout.SelectMany(x => x.ListDalItemControls.Select(y => y)))
                    {
                        TextView txtView = new TextView(this)
                        {
                            Text = control.ControlDalItem.Caption, Ellipsize = Android.Text.TextUtils.TruncateAt.End
                        };
                        txtView.SetPadding(0, AndroidHelper.DefaultGrid_0_2_5, AndroidHelper.DefaultGrid_0_2_5, AndroidHelper.DefaultGrid_0_2_5);
                        txtView.SetTextSize(ComplexUnitType.Px, AndroidHelper.DefaultListHeaderControlTextSize);
                        // OrientationWidth comes from CollectAllControlsAndCalcMaxWidthValues
                        // above; the truncated value sizes both the caption and its wrapper,
                        // fixing the header column to that width.
                        var width = (int) control.OrientationWidth;
                        txtView.SetWidth(width);
                        txtView.SetSingleLine();
                        
                        // Each caption sits between two square CellSpaceHolder views of
                        // TableLayoutCellSpaceHolderSize, the same size passed to the width
                        // calculation.
                        var spaceHolderLayout = new LinearLayout(this) {Orientation = Orientation.Horizontal};
                        ViewManager.AddLayout(spaceHolderLayout, tableHeaderView, new LinearLayout.LayoutParams(width, -2));
                        spaceHolderLayout.AddView(new CellSpaceHolder(spaceHolderLayout.Context)
                        {
                            LayoutParameters = new ViewGroup.MarginLayoutParams(AndroidHelper.TableLayoutCellSpaceHolderSize, AndroidHelper.TableLayoutCellSpaceHolderSize)
                        });
                        spaceHolderLayout.AddView(txtView);
                        spaceHolderLayout.AddView(new CellSpaceHolder(spaceHolderLayout.Context)
                        {
                            LayoutParameters = new ViewGroup.MarginLayoutParams(AndroidHelper.TableLayoutCellSpaceHolderSize, AndroidHelper.TableLayoutCellSpaceHolderSize)
                        });

                        // Right-aligned columns get right-aligned captions; every other alignment
                        // keeps the TextView default.
                        if (control.ControlDalItem.HorizontalContentAlignment == EldeNo.Dal.Page.ElementFieldEnums.HorizontalContentAlignment.Right)
                        {
                            txtView.Gravity = GravityFlags.Right | GravityFlags.CenterVertical;
                        }
                
                        txtView.SetTextColor(new Color(_listPageViewModel.BodyCaptionColor.ArgbInt));

                        // Button columns keep their caption space but show no text; Invisible,
                        // unlike Gone, still takes the width, so later captions stay above their
                        // columns.
                        if (control.ControlDalItem is DalButton)
                        {
                            txtView.Visibility = ViewStates.Invisible;
                        }
                    }
                }
                
                // Rows fill the height left under the header and wrap their width so they match
                // the header inside the shared horizontal scroll view.
                _recyclerView = ViewManager.AddView(new RecyclerView(new ContextThemeWrapper(this, Resource.Style.ThemeOverlay_AppCompat_Dark)), contentViewGroup, new LinearLayout.LayoutParams(-2, 0, 1)
                {
                    LeftMargin = 0, RightMargin = 0
                });

                // Table scroll routine: does nothing while the page is closing and only scrolls
                // while a field is selected; exceptions from the RecyclerView are logged, not
                // thrown.
                _scrollToPosition = (pos) =>
                {
                    try
                    {
                        if (_listPageViewModel.IsClosing)
                        {
                            return;
                        }

                        // Dön't scroll if field is still not selected. Prevent "back jump" if some field will be deselected via scrollview in the recyclerView
                        if (_listPageViewModel.SelectedField != null)
                        {
                            // Handling of position is right. The AppAdapter with some callbacks fills this layout until visible field index is found.
                            _recyclerView?.ScrollToPosition(pos);
                        }
                    }
                    catch (Exception e)
                    {
                        DebugUtil.LogError("ListPageActivity->ScrollToPosition, exception:" + e.Message);
                    }
                };
                // One row per line, with a vertical divider drawn between rows.
                _recyclerView.SetLayoutManager(new WrapContentLinearLayoutManager(this));

                _recyclerView.AddItemDecoration(new DividerItemDecoration(this, DividerItemDecoration.Vertical));
            }
            else
            {
                // Grid layout: the RecyclerView fills the remaining height of RootView, padded by
                // lastSizes except on the right.
                _recyclerView = ViewManager.AddView(new RecyclerView(new ContextThemeWrapper(this, Resource.Style.ThemeOverlay_AppCompat_Dark)), RootView, Lp.LinearLayoutLp(-1, 0, 1));
                _recyclerView.SetPadding(lastSizes, lastSizes, 0, lastSizes);

                // Column count: screen width minus both side paddings and the scrollbar allowance,
                // divided by the item width in pixels.
                var screenWidthPx = point.X;
                screenWidthPx -= (2 * lastSizes); // for recyclerview paddings
                screenWidthPx -= AndroidHelper.Grid_0_2_5 * 3; // for scrollBar

                double inPx = AndroidHelper.DpToPx(_listPageViewModel.ItemWidth(), true);

                // For example 1000 px available and an item width of 300 px gives floor(3.33) = 3
                // columns; an item width of 0 or an item wider than the screen falls back to 1
                // column.
                var spanCount = inPx == 0 ? 1 : (int) Math.Floor(screenWidthPx / inPx);
                if (spanCount < 1) spanCount = 1;
                
                var layoutManager = new GridLayoutManager(this, spanCount);
                // Grid scroll routine: skips only while closing; unlike the table routine it
                // scrolls even with no selected field.
                _scrollToPosition = (pos) =>
                {
                    try
                    {
                        if (_listPageViewModel.IsClosing)
                        {
                            return;
                        }

                        _recyclerView?.ScrollToPosition(pos);
                    }
                    catch (Exception e)
                    {
                        DebugUtil.LogError("ListPageActivity->ScrollToPosition, exception:" + e.Message);
                    }
                };
                _recyclerView.SetLayoutManager(layoutManager);
            }
            
            // Empty-list message sharing the remaining height; it starts Gone and the ItemsSource
            // binding swaps it with the list when the item count is zero.
            _listEmptyPlaceHolder = ViewManager.AddView(new TextView(this) {Text = StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.NO_DATA_AVAILABLE)}, RootView,
                new LinearLayout.LayoutParams(-1, 0, 1) {Gravity = GravityFlags.Center});
            _listEmptyPlaceHolder.Visibility = ViewStates.Gone;
            _listEmptyPlaceHolder.Gravity = GravityFlags.Center;

            AndroidHelper.SetTextAppearance(_listEmptyPlaceHolder, AndroidHelper.TextAppearance.large);
            // One adapter for both layouts; it reads rows from the page view model.
            _adapter = new ListPageAdapter(_listPageViewModel);
            _recyclerView.SetAdapter(_adapter);

            // The edit panel is added to RootView after the list and placeholder, so it sits below
            // them; elevation and app bar color set it apart from the rows.
            _editViewGroup = ViewManager.AddView(new LinearLayout(this) {Orientation = Orientation.Vertical}, RootView, Lp.LinearLayoutLp(-1, -2));
            ViewCompat.SetElevation(_editViewGroup, 16);
            _editViewGroup.SetBackgroundColor(AppBarBackgroundColor);

            var editViewGroupInner = ViewManager.AddView(new LinearLayout(this) {Orientation = Orientation.Horizontal}, _editViewGroup,
                Lp.SetMargins(Lp.LinearLayoutLp(-1, -2), _editViewMargin, _editViewMargin, _editViewMargin, _editViewMargin));

            // Editor slot with fixed height DefaultGrid_3_0 and weight 1, so it takes the width
            // the buttons leave.
            _editViewContainer = ViewManager.AddLayout(new FrameLayout(this), editViewGroupInner, Lp.LinearLayoutLp(0, AndroidHelper.DefaultGrid_3_0, 1));

            // The four editors are created once and reused for every selection; they are stacked
            // in the same FrameLayout and start Invisible, and UpdateEditModelBinding makes
            // exactly one visible.
            _fieldTextView = new CardTextView(this, ViewManager, false, false);
            _fieldCheckBoxView = new CardCheckBoxView(this, false);
            _fieldCheckBoxView.ItemViewGroup.SetBackgroundColor(Color.White);
            _fieldCheckBoxView.ItemViewGroup.SetPadding(AndroidHelper.DefaultGrid_1_0, AndroidHelper.DefaultGrid_1_0, AndroidHelper.DefaultGrid_1_0, AndroidHelper.DefaultGrid_1_0);
            _fieldOptionView = new CardOptionView(this, false);
            _fieldDateTimeView = new CardDateTimeView(this, false);

            _fieldTextView.ItemViewGroup.Visibility = ViewStates.Invisible;
            _fieldCheckBoxView.ItemViewGroup.Visibility = ViewStates.Invisible;
            _fieldOptionView.ItemViewGroup.Visibility = ViewStates.Invisible;
            _fieldDateTimeView.ItemViewGroup.Visibility = ViewStates.Invisible;

            // One layout params object is used for all four editors, each with a 3 dp top margin.
            var lp = Lp.LinearLayoutLp(-1, AndroidHelper.DefaultGrid_2_5, 1);
            lp.SetMargins(0, AndroidHelper.DpToPx(3), 0, 0);
            _editViewContainer.AddView(_fieldTextView.ItemViewGroup, lp);
            _editViewContainer.AddView(_fieldCheckBoxView.ItemViewGroup, lp);
            _editViewContainer.AddView(_fieldOptionView.ItemViewGroup, lp);
            _editViewContainer.AddView(_fieldDateTimeView.ItemViewGroup, lp);
            
            // Quick buttons start Gone; UpdateEditModelBinding shows those whose linked model has
            // a click action.
            var buttonsLayout = Lp.LinearLayoutLp(-2, -2);
            buttonsLayout.Gravity = GravityFlags.CenterVertical;
            _quickButtons.Add(ViewManager.AddView(new ImageButton(this), editViewGroupInner, Lp.SetMargins(buttonsLayout, _editViewMargin, 0, 0, 0)));
            _quickButtons.Add(ViewManager.AddView(new ImageButton(this), editViewGroupInner, Lp.SetMargins(buttonsLayout, _editViewMargin, 0, 0, 0)));
            _quickButtons.Add(ViewManager.AddView(new ImageButton(this), editViewGroupInner, Lp.SetMargins(buttonsLayout, _editViewMargin, 0, 0, 0)));
            // buttonIndex copies x per iteration because the lambdas would otherwise all capture
            // the same x, which is 3 once the loop ends.
            var x = 0;
            foreach (var v in _quickButtons)
            {
                var z = (View) v;
                z.Visibility = ViewStates.Gone;
                AndroidHelper.SetItemBackgroundSelectable(z);
                var buttonIndex = x;
                z.Click += (a, b) =>
                {
                    // Linked models are read when the button is clicked, not when it is created,
                    // and only a CardButtonModel at this button's index is clicked; any other
                    // model type is ignored.
                    var model = _listPageViewModel?.GetAllLinkedItemModels()?.ToArray();
                    if (model != null && model.Count() >= buttonIndex)
                    {
                        (model[buttonIndex] as CardButtonModel)?.Click();
                    }
                };
                x++;
            }

            // Navigation arrows that move the selection left, up, down or right through the list.
            var ibLeft = new ImageButton(this);
            var ibUp = new ImageButton(this);
            var ibDown = new ImageButton(this);
            var ibRight = new ImageButton(this);

            var navigationParentViewGroup = new LinearLayout(this) {Orientation = Orientation.Horizontal, LayoutParameters = new ViewGroup.LayoutParams(-2, -1)};
            var bottomMarginNavigation = AndroidHelper.IsTablet ? 0 : _editViewMargin; // On tablet there is a bad jump, when group is added during the keyboardShow occurs
            ViewManager.AddView(ibLeft, navigationParentViewGroup, Lp.SetMargins(buttonsLayout, _editViewMargin, 0, 0, bottomMarginNavigation));
            ViewManager.AddView(ibUp, navigationParentViewGroup, Lp.SetMargins(buttonsLayout, _editViewMargin, 0, 0, bottomMarginNavigation));
            ViewManager.AddView(ibDown, navigationParentViewGroup, Lp.SetMargins(buttonsLayout, _editViewMargin, 0, 0, bottomMarginNavigation));
            ViewManager.AddView(ibRight, navigationParentViewGroup, Lp.SetMargins(buttonsLayout, _editViewMargin, 0, _editViewMargin, bottomMarginNavigation));

            // On tablets the arrows share the editor row; on phones they form a second row inside
            // the edit panel, under the editor.
            if (AndroidHelper.IsTablet)
            {
                editViewGroupInner.AddView(navigationParentViewGroup);
            }
            else
            {
                _editViewGroup.AddView(navigationParentViewGroup);
            }

            // Each arrow only asks the view model to move the selection; any resulting
            // SelectedField change reaches the edit panel through the SelectedField binding.
            ibUp.Click += (a, b) =>
            {
                TaskUtil.Run(() => { _listPageViewModel.SelectFieldInDirection(ListPageModel.SelectFieldDirection.Up); });
            };
            ibDown.Click += (a, b) =>
            {
                TaskUtil.Run(() => { _listPageViewModel.SelectFieldInDirection(ListPageModel.SelectFieldDirection.Down); });
            };
            ibLeft.Click += (a, b) =>
            {
                TaskUtil.Run(() => { _listPageViewModel.SelectFieldInDirection(ListPageModel.SelectFieldDirection.Left); });
            };
            ibRight.Click += (a, b) =>
            {
                TaskUtil.Run(() => { _listPageViewModel.SelectFieldInDirection(ListPageModel.SelectFieldDirection.Right); });
            };

            AndroidHelper.SetItemBackgroundSelectable(ibLeft);
            AndroidHelper.SetItemBackgroundSelectable(ibUp);
            AndroidHelper.SetItemBackgroundSelectable(ibDown);
            AndroidHelper.SetItemBackgroundSelectable(ibRight);

            ibLeft.SetImageDrawable(AndroidHelper.GetNavigationBarIcon(this, "arrow_left", AppBarIconBrarariaColor));
            ibUp.SetImageDrawable(AndroidHelper.GetNavigationBarIcon(this, "arrow_up", AppBarIconBrarariaColor));
            ibDown.SetImageDrawable(AndroidHelper.GetNavigationBarIcon(this, "arrow_down", AppBarIconBrarariaColor));
            ibRight.SetImageDrawable(AndroidHelper.GetNavigationBarIcon(this, "arrow_right", AppBarIconBrarariaColor));

            // Keyboard placeholder with a 100 dp logo, sized to App.VirtualKeyboardHeight as it is
            // at creation, hidden until KeyboardIsShown needs it.
            _keyboardPlaceholder = new EditableListKeyboardPlaceholderView(this, ViewManager, AppBarBackgroundColor);
            _keyboardPlaceholder.LogoView.SetImageBitmap(AndroidHelper.GetSimpleBrarariaLogo(Assets, AndroidHelper.DpToPx(100)));

            var layout2 = new LinearLayout(this) {Orientation = Orientation.Horizontal};
            _editLineForKeyboardPlaceholder = ViewManager.AddView(layout2, _editViewGroup, Lp.LinearLayoutLp(-1, -2));
            layout2.AddView(_keyboardPlaceholder.RootView, new ViewGroup.LayoutParams(-1, App.VirtualKeyboardHeight));
            _editLineForKeyboardPlaceholder.Visibility = ViewStates.Gone;

            // Start with no selected field: this hides the edit panel and the keyboard and shows
            // the promoted buttons.
            UpdateEditModelBinding(null);
        }

        /// <summary>
        /// Each UIValue callback below acts only when its second argument is true and always
        /// returns null; view changes are wrapped in SetUiValue under the property name they belong
        /// to.
        /// </summary>
        protected override void RegisterViewModelsProperties()
        {
            base.RegisterViewModelsProperties();

            // Bindings...
            SetBinding(nameof(ListPageViewModel.FocusedRow), new Binding
            {
                Source = _listPageViewModel,
                Path = _listPageViewModel.GetName(x => x.FocusedRow),
                SourceValue = () => _listPageViewModel.FocusedRow,
                BindingId = BindingActivityId,
                CompareValues = false,
                UIValue = (arg1, arg2) =>
                {
                    // Just focus field if is added via PageScript, if OnRowLoaded is triggered before adapterIsLoaded...
                    if (arg2 && arg1 is QueueParamsPageSelectField selectAfterLoadRow && selectAfterLoadRow.RowId != -1)
                    {
                        // Scrolls only for a QueueParamsPageSelectField with a real row (RowId
                        // other than -1), to that row's Position; other values are ignored.
                        SetUiValue(() => { _scrollToPosition?.Invoke(selectAfterLoadRow.Position); }, nameof(ListPageViewModel.FocusedRow));
                    }

                    return null;
                }
            });

            // Hides the soft keyboard when the view model raises HideSoftKeyboard; no initial
            // value is read, so registration alone does nothing.
            SetBinding(nameof(ListPageViewModel.HideSoftKeyboard), new Binding
            {
                Source = _listPageViewModel,
                CompareValues = false,
                ReadInitValue = false,
                FireOnlyPropertyChange = true,
                Path = _listPageViewModel.GetName(x => x.HideSoftKeyboard),
                SourceValue = () => _listPageViewModel.HideSoftKeyboard,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2)
                    {
                        SetUiValue(() => { this.HideSoftKeyboard(); }, nameof(ListPageViewModel.HideSoftKeyboard));
                    }

                    return null;
                }
            });
            // Registered only for tables, because the horizontal scroll it drives exists only
            // there.
            if (_listPageViewModel.IsTableLayout)
            {
                SetBinding(nameof(ListPageViewModel.CurrentControlWithFocusPosition), new Binding
                {
                    Source = _listPageViewModel,
                    Path = _listPageViewModel.GetName(x => x.CurrentControlWithFocusPosition),
                    SourceValue = () => _listPageViewModel.CurrentControlWithFocusPosition,
                    BindingId = BindingActivityId,
                    CompareValues = false,
                    UIValue = (arg1, arg2) =>
                    {
                        if (arg2 && arg1 is FocusedListPageControl control)
                        {
                            SetUiValue(() =>
                            {
                                // Uses the first visible row as a template: adds up its children's
                                // drawing-rect right edges (for an unscrolled child, its width) up
                                // to and including the child tagged with the focused field name.
                                var scrollDistance = 0;
                                var lastMarginRight = 0;
                                try
                                {
                                    var child = _recyclerView?.GetChildAt(0);
                                    if (child != null)
                                    {
                                        var viewHolder = _recyclerView.GetChildViewHolder(child);
                                        if (viewHolder != null)
                                        {
                                            if (viewHolder.ItemView is LinearLayout linearLayout)
                                            {
                                                // If no child's tag matches FieldName, the loop ends
                                                // with the total width of all cells and the width of
                                                // the last cell.
                                                for (int i = 0; i < linearLayout.ChildCount; i++)
                                                {
                                                    var obj = linearLayout.GetChildAt(i).Tag;
                                                    var rect = new Rect();
                                                    linearLayout.GetChildAt(i).GetDrawingRect(rect);
                                                    scrollDistance += rect.Right;
                                                    lastMarginRight = rect.Right;
                                                    if (obj?.ToString() == control.FieldName)
                                                    {
                                                        break;
                                                    }
                                                }
                                                var screenWidth = Android.Content.Res.Resources.System.DisplayMetrics.WidthPixels;
                                                // E.g. cells 200, 300 and 250 px wide with the
                                                // focused one third give scrollDistance 750 and
                                                // lastMarginRight 250; on a 600 px screen at ScrollX
                                                // 0, 750 - 600 = 150 > 0, so the table scrolls to
                                                // 150 to bring the cell's right edge on screen.
                                                if (scrollDistance - screenWidth > _tableScrollview.ScrollX)
                                                {
                                                    _tableScrollview.SmoothScrollTo(scrollDistance - screenWidth, 0);
                                                }
                                                // Same cells at ScrollX 700: 750 - 250 = 500 < 700,
                                                // so the table scrolls back to 500 to bring the
                                                // cell's left edge on screen.
                                                if (scrollDistance - lastMarginRight < _tableScrollview.ScrollX)
                                                {
                                                    _tableScrollview.SmoothScrollTo(scrollDistance - lastMarginRight, 0);
                                                }
                                                
                                            }
                                        }
                                    }
                                } catch (Exception e)
                                {
                                    DebugUtil.LogError("ListPageActivity->Event:CurrentControlWithFocusPosition, exception:" + e.Message + ", stack:" + e.StackTrace);
                                }
                            }, nameof(ListPageViewModel.CurrentControlWithFocusPosition));
                        }

                        return null;
                    }
                });
            }

            // When the page has closed, the adapter is detached, scrolling stopped and layout
            // frozen so the list no longer binds or lays out rows.
            SetBinding(nameof(ListPageViewModel.IsClosed), new Binding
            {
                Source = _listPageViewModel,
                Path = _listPageViewModel.GetName(x => x.IsClosed),
                SourceValue = () => _listPageViewModel.IsClosed,
                BindingId = BindingActivityId,
                CompareValues = false,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2 && arg1 is bool val && val)
                    {
                        if (_recyclerView != null)
                        {
                            // Bad performance, because clear adapter will be done on closing app, so ignore actual performance 
                            SetUiValue(() =>
                            {
                                _recyclerView.SetAdapter(null);
                                _recyclerView.StopScroll();
                                _recyclerView.LayoutFrozen = true;
                            }, nameof(ListPageViewModel.IsClosed));
                        }
                    }

                    return null;
                }
            });
            // Unlike the IsClosed binding, this keeps the adapter attached and only stops
            // scrolling and freezes layout.
            SetBinding(nameof(ListPageViewModel.IsClosing), new Binding
            {
                Source = _listPageViewModel,
                Path = _listPageViewModel.GetName(x => x.IsClosing),
                SourceValue = () => _listPageViewModel.IsClosing,
                BindingId = BindingActivityId,
                CompareValues = false,
                UIValue = (arg1, arg2) =>
                {
                    // Stop scrolling, before adapter items will be cleared
                    if (arg2 && arg1 is bool val && val)
                    {
                        if (_recyclerView != null)
                        {
                            SetUiValue(() =>
                            {
                                // Only StopScroll doesn't fire listview bug
                                _recyclerView.StopScroll();
                                _recyclerView.LayoutFrozen = true;
                            }, nameof(ListPageViewModel.IsClosing));
                        }
                    }

                    return null;
                }
            });
            // Drives the edit panel: each SelectedField change rebinds the editors; no initial
            // value is read, because OnCreate already set the empty state.
            SetBinding(nameof(ListPageViewModel.SelectedField), new Binding
            {
                Source = _listPageViewModel,
                Path = _listPageViewModel.GetName(x => x.SelectedField),
                SourceValue = () => _listPageViewModel.SelectedField,
                BindingId = BindingActivityId,
                ReadInitValue = false,
                CompareValues = false,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2)
                    {
                        // Anything that is not a CardItemModel, null included, becomes null, which
                        // hides the edit panel.
                        CardItemModel model = arg1 as CardItemModel;

                        SetUiValue((() =>
                        {
                            UpdateEditModelBinding(model);
                        }), nameof(ListPageViewModel.SelectedField));
                    }

                    return null;
                }
            });

            // Reacts only while the adapter is alive and the page is not closed.
            SetBinding(nameof(ListPageViewModel.ItemsSource), new Binding
            {
                Source = _listPageViewModel,
                Path = _listPageViewModel.GetName(x => x.ItemsSource),
                SourceValue = () => _listPageViewModel.ItemsSource,
                BindingId = BindingActivityId,
                FireOnlyPropertyChange = true,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2 && _adapter != null && !_adapter.IsDestroyed && !_listPageViewModel.IsClosed)
                    {
                        // Clear all views in recyclerViews recycledPool to fresh create viewHolders. So the position determination of recyclerView will be done with new "spanCount" 
                        _recyclerView?.GetRecycledViewPool()?.Clear();

                        // A nonzero item count shows the list (and table scroll view) and hides
                        // the empty message; zero does the opposite. This call also gives the
                        // adapter a new executor service id.
                        if (_adapter.IsDestroyed || _adapter.UpdateItemCountAndSetNewExecutorServiceId() != 0)
                        {
                            SetUiValue(() =>
                            {
                                if (_recyclerView != null && _listEmptyPlaceHolder != null && _adapter != null)
                                {
                                    if (_tableScrollview != null)
                                    {
                                        _tableScrollview.Visibility = ViewStates.Visible;
                                    }
                                    _recyclerView.Visibility = ViewStates.Visible;
                                    _listEmptyPlaceHolder.Visibility = ViewStates.Gone;
                                    // The data-set change is posted to the RecyclerView's queue
                                    // and runs after the visibility change; exceptions there are
                                    // logged.
                                    _recyclerView.Post(() =>
                                    {
                                        try
                                        {
                                            _adapter.NotifyDataSetChanged();
                                        }
                                        catch (Exception e)
                                        {
                                            DebugUtil.LogError("ListPageActivity->NotifyPropertyChange->ItemsSource, exception:" + e.Message + ", stack:" + e.StackTrace);
                                        }
                                    });
                                }
                            }, nameof(ListPageViewModel.ItemsSource));
                        }
                        else
                        {
                            // The adapter is notified in the empty case as well, so rows from the
                            // previous items source are dropped.
                            SetUiValue(() =>
                            {
                                if (_recyclerView != null && _listEmptyPlaceHolder != null && _adapter != null)
                                {
                                    if (_tableScrollview != null)
                                    {
                                        _tableScrollview.Visibility = ViewStates.Gone;
                                    }
                                    _recyclerView.Visibility = ViewStates.Gone;
                                    _listEmptyPlaceHolder.Visibility = ViewStates.Visible;
                                    _recyclerView.Post(() =>
                                    {
                                        try
                                        {
                                            _adapter.NotifyDataSetChanged();
                                        }
                                        catch (Exception e)
                                        {
                                            DebugUtil.LogError("ListPageActivity->NotifyPropertyChange->ItemsSource, exception:" + e.Message + ", stack:" + e.StackTrace);
                                        }
                                    });
                                }
                            }, nameof(ListPageViewModel.ItemsSource));
                        }
                    }

                    return null;
                }
            });

            // CommandBindings...
            SetBinding("ListPageShowSort", new Binding
            {
                Source = _listPageViewModel,
                BindingId = BindingActivityId,
                ReadInitValue = false,
                FireOnlyPropertyChange = true,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2)
                    {
                        // Opens the sorting chooser for this page's id.
                        SetUiValue((() => { new PageLineMenuPresenter(this, _listPageViewModel.PageId).ShowChooser("SORTING"); }), nameof(ListPageViewModel.ListPageShowSort));
                    }

                    return null;
                }
            });
            SetBinding("ListPageShowFilter", new Binding
            {
                Source = _listPageViewModel,
                BindingId = BindingActivityId,
                ReadInitValue = false,
                FireOnlyPropertyChange = true,
                UIValue = (arg1, arg2) =>
                {
                    if (arg2)
                    {
                        // Opens the filter dialog built by ShowFilterDialog.
                        SetUiValue((ShowFilterDialog), nameof(ListPageViewModel.ListPageShowFilter));
                    }

                    return null;
                }
            });
            SetBinding("ToggleEditMode", new Binding
            {
                Source = _listPageViewModel,
                BindingId = BindingActivityId,
                ReadInitValue = false,
                FireOnlyPropertyChange = true,
                UIValue = (arg1, arg2) =>
                {
                    // Edit mode toggled: pending listed entries get a new executor id first, then
                    // the menu item and orientation are updated, then every row is rebound in the
                    // new mode.
                    if (arg2 && _adapter != null)
                    {
                        SetUiValue(() =>
                        {
                            _adapter?.SetNewExecutorServiceIdForCancelListedEntries();
                            UpdateEditMenu();
                            _adapter?.NotifyDataSetChanged();
                        }, nameof(ListPageViewModel.ToggleEditMode));
                    }

                    return null;
                }
            });
        }

        /// <summary>
        /// Shows the placeholder in the real keyboard's space only while a field is selected, the
        /// field needs it and the real keyboard is hidden; nothing changes when no field is
        /// selected.
        /// </summary>
        protected override void KeyboardIsShown(VirtualKeyboardChange virtualKeyboardChange)
        {
            if (_listPageViewModel?.SelectedField != null)
            {
                var showKeyBoard = true;
                if (_listPageViewModel.SelectedField is CardTextModel cardTextModel)
                {
                    // Editable textboxes bring their own keyboard, so the placeholder is only needed if the textbox is readonly
                    showKeyBoard = !cardTextModel.IsEnabled;
                }

                // In landscape the placeholder is shown, in any other orientation it is hidden; it
                // is also hidden whenever the real keyboard is up or an enabled text field is
                // selected.
                if (showKeyBoard && !virtualKeyboardChange.KeyboardIsShown)
                {
                    switch (App.GetOrientation())
                    {
                        case VirtualKeyboardChange.DeviceOrientation.Landscape34:
                        case VirtualKeyboardChange.DeviceOrientation.Landscape:
                            // If the placeholder row measured to zero height, its child row gets
                            // the current App.VirtualKeyboardHeight again before the row is shown.
                            if (_editLineForKeyboardPlaceholder.Height == 0 && _editLineForKeyboardPlaceholder.ChildCount != 0)
                            {
                                if (_editLineForKeyboardPlaceholder.GetChildAt(0) is LinearLayout childLayout && childLayout.LayoutParameters != null)
                                {
                                    childLayout.LayoutParameters.Height = App.VirtualKeyboardHeight;
                                }
                            }

                            _editLineForKeyboardPlaceholder.Visibility = ViewStates.Visible;
                            break;
                        default:
                            _editLineForKeyboardPlaceholder.Visibility = ViewStates.Gone;
                            break;
                    }
                }
                else
                {
                    _editLineForKeyboardPlaceholder.Visibility = ViewStates.Gone;
                }
            }
        }

        /// <summary>
        /// Builds the filter dialog from the page's filter models, loading them on first use; each
        /// model gets a caption and, when FilterView supports it, an input row whose updateModel
        /// action is kept for the OK button.
        /// </summary>
        private void ShowFilterDialog()
        {
            if (_listPageViewModel.FilterFieldModels == null)
            {
                _listPageViewModel.GetFilterFieldModels();
            }

            var filterCategoryLayout = new LinearLayout(this) {Orientation = Orientation.Vertical};
            var paddingWholeLayout = AndroidHelper.DefaultGrid_1_5;
            filterCategoryLayout.SetPadding(paddingWholeLayout, paddingWholeLayout, paddingWholeLayout, paddingWholeLayout);
            var updateModelActions = new List<Action>();
            // One caption group per filter model, in dictionary value order.
            foreach (var filterAllCategories in _listPageViewModel.FilterFieldModels.Values)
            {
                var viewGroup = new LinearLayout(this) {Orientation = Orientation.Vertical};
                TextView textViewFilter = new TextView(this) {Gravity = GravityFlags.Bottom | GravityFlags.Left};
                viewGroup.AddView(textViewFilter, new LinearLayout.LayoutParams(-1, AndroidHelper.DefaultGrid_2_5));

                // Only one-value and two-value filter models get caption text; any other model
                // type leaves the caption empty.
                switch (filterAllCategories)
                {
                    case FilterOneValueBaseModel filterOneValue:
                        textViewFilter.Text = filterOneValue.Caption;
                        break;
                    case FilterTwoValueBaseModel filterTwoValue:
                        textViewFilter.Text = filterTwoValue.Caption;
                        break;
                }

                filterCategoryLayout.AddView(viewGroup);

                // A null FilterView leaves that filter with only its caption and no input or
                // update action.
                FilterView singleFilter = FilterView.GetFilterView(this, filterAllCategories);
                if (singleFilter != null)
                {
                    filterCategoryLayout.AddView(singleFilter.view, new LinearLayout.LayoutParams(-1, AndroidHelper.DefaultGrid_2_5));
                    updateModelActions.Add(singleFilter.updateModel);
                }
            }

            // The filter rows are placed in a ScrollView so a long filter list scrolls inside the
            // dialog.
            ScrollView scrollView = new ScrollView(this);
            scrollView.SetBackgroundColor(Color.WhiteSmoke);

            // Add View dynamically
            scrollView.AddView(filterCategoryLayout);

            // Build dialog
            var title = new TextView(this) {Text = "Filter"};
            // Custom title colored with the view model's menu header colors instead of the default
            // dialog title.
            AndroidHelper.SetTextAppearance(title, AndroidHelper.TextAppearance.large, false);
            title.SetTextColor(new Color(_listPageViewModel.MenuHeaderTextColor.ArgbInt));
            title.SetBackgroundColor(new Color(_listPageViewModel.MenuHeaderBackgroundColor.ArgbInt));
            title.SetPadding(20, 20, 0, 20);
            title.LayoutParameters = new LinearLayout.LayoutParams(-1, -1);
            title.Gravity = GravityFlags.Left | GravityFlags.CenterVertical;

            // Clear resets all filters through the view model; OK applies the dialog's values.
            var dialog = new AndroidX.AppCompat.App.AlertDialog.Builder(this)
                .SetCustomTitle(title)
                .SetNegativeButton(DataBaseTextConstant.WINDOWCLEARBUTTON, new EventHandler<DialogClickEventArgs>((a, b) => { _listPageViewModel.ResetFilter(); }))
                .SetPositiveButton(DataBaseTextConstant.WINDOWOKBUTTON, new EventHandler<DialogClickEventArgs>((a, b) =>
                {
                    // OK first updates the adapter item count and executor id, then copies each
                    // input row into its model, and only then calls SetFilter, so the filters see
                    // the values entered.
                    _adapter.UpdateItemCountAndSetNewExecutorServiceId();
                    foreach (var action in updateModelActions)
                        action();

                    // Two-value models are called through FilterTwoValueBaseModel, all others
                    // through the base type of the dictionary.
                    foreach (var filterAllCategories in _listPageViewModel.FilterFieldModels.Values)
                    {
                        if (filterAllCategories is FilterTwoValueBaseModel filterTwoValue)
                        {
                            filterTwoValue.SetFilter();
                        }
                        else
                        {
                            filterAllCategories.SetFilter();
                        }
                    }
                }))
                .SetView(scrollView)
                .Show();

            // Button captions are shown without forced capitals, and AdjustResize lets the soft
            // keyboard shrink the dialog instead of covering its inputs.
            if (dialog != null)
            {
                dialog.DeactivateAllButtonCapitalLetters();
            }

            dialog?.Window?.SetSoftInputMode(SoftInput.AdjustResize);
        }

        /// <summary>
        /// Freezes list layout before finishing so no further layout passes run while the page goes
        /// away.
        /// </summary>
        public override void Finish()
        {
            if (_recyclerView != null)
            {
                _recyclerView.LayoutFrozen = true;
            }

            base.Finish();
        }

        /// <summary>
        /// Freezes layout while paused and gives the adapter a new executor id for listed entries;
        /// OnResume unfreezes the layout.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            if (_recyclerView != null)
            {
                _recyclerView.LayoutFrozen = true;
            }

            _adapter?.SetNewExecutorServiceIdForCancelListedEntries();
        }

        /// <summary>
        /// Layout resumes after a pause; OnCreate never freezes it, so the first resume just keeps
        /// it unfrozen.
        /// </summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (_recyclerView != null)
            {
                _recyclerView.LayoutFrozen = false;
            }
        }

        /// <summary>
        /// Stops the list before the base class tears the page down, then destroys the adapter and
        /// disposes the RecyclerView.
        /// </summary>
        protected override void OnDestroy()
        {
            if (_recyclerView != null)
            {
                _recyclerView.LayoutFrozen = true;
                _recyclerView.StopScroll(); // Stop scroll before free adapter and listenerItems, to don't cause exception error
            }

            base.OnDestroy();
            // Adapter destruction and RecyclerView disposal are in separate try blocks, so a
            // failure in the first still lets the second run; both only log exceptions.
            try
            {
                _adapter?.DestroyAdapter();
            }
            catch (Exception e)
            {
                DebugUtil.LogError("ListPageActivity->OnDestroy->DestroyAdapter, exception:" + e.Message + ", stack:" + e.StackTrace);
            }

            try
            {
                _recyclerView?.Dispose();
            }
            catch (Exception e)
            {
                DebugUtil.LogError("ListPageActivity->OnDestroy->RecyclerView dispose, exception:" + e.Message + ", stack:" + e.StackTrace);
            }
        }

        /// <summary>
        /// Detaches the edit panel from the current field: ends its subscriptions and unbinds all
        /// four editors; with nothing bound it returns without touching the editors.
        /// </summary>
        private void RemoveEditBinding()
        {
            if (_currentEditViewModel == null)
            {
                return;
            }

            if (_currentEditViewModel.Subscriptions.IsSubscribed)
            {
                _currentEditViewModel.Subscriptions.SetSubscription(false);
            }

            _currentEditViewModel = null;

            _fieldTextView.Unbind();
            _fieldCheckBoxView.Unbind();
            _fieldOptionView.Unbind();
            _fieldDateTimeView.Unbind();
        }

        /// <summary>
        /// Always drops the previous binding first; a null model hides the panel and keyboard and
        /// brings back the promoted buttons, otherwise the matching editor is bound, shown and
        /// focused.
        /// </summary>
        private void UpdateEditModelBinding(CardItemModel fieldModel)
        {
            RemoveEditBinding();
            if (fieldModel == null)
            {
                _editViewGroup.Visibility = ViewStates.Gone; // Hide top layout
                // The promoted button layout and the edit panel are never visible at the same
                // time.
                if (_promotedButtonLayout != null)
                {
                    _promotedButtonLayout.Visibility = ViewStates.Visible;
                }
                this.HideSoftKeyboard();
                return;
            }

            // Quick buttons are filled by index from the linked item models; buttons beyond the
            // model count stay Gone, and a model's button is shown only if it has a click action
            // code.
            var buttons = _listPageViewModel.GetAllLinkedItemModels()?.ToArray();
            int c = 0;
            foreach (var button in _quickButtons)
            {
                if (buttons != null && buttons.Count() > c)
                {
                    // Every linked model's item is cast to DalButton; an empty Icon falls back to
                    // the "actions" icon.
                    var btn = (DalButton) buttons[c].DalItem;
                    button.Visibility = string.IsNullOrEmpty(btn.ClickActionCode) ? ViewStates.Gone : ViewStates.Visible;
                    button.SetImageDrawable(AndroidHelper.GetIconDrawable(this,
                        new BrarariaIcon(string.IsNullOrEmpty(btn.Icon) ? "actions" : btn.Icon, AndroidHelper.DefaultGrid_1_5, AppBarIconBrarariaColor), _buttonIconColor));
                }
                else
                {
                    button.Visibility = ViewStates.Gone;
                }
                c++;
            }
            // Models that produce no CardFieldViewModel leave the editors unbound and hide the
            // keyboard.
            _currentEditViewModel = CardItemViewFactory.CreateMatchingViewModel(fieldModel) as CardFieldViewModel;
            if (_currentEditViewModel == null)
            {
                this.HideSoftKeyboard();
                return;
            }
            
            _currentEditViewModel.Subscriptions.SetSubscription(true);
            // Picks the editor for the view model type; any other type throws.
            CardItemView cardItemViewToShow = _currentEditViewModel switch
            {
                CardTextViewModel => _fieldTextView,
                CardCheckBoxViewModel => _fieldCheckBoxView,
                CardOptionViewModel => _fieldOptionView,
                BaseDateTimeViewModel => _fieldDateTimeView,
                _ => throw new Exception("Unknown Field")
            };

            // All editors are hidden before binding, so only the chosen one is visible afterwards.
            _fieldTextView.ItemViewGroup.Visibility = ViewStates.Invisible;
            _fieldCheckBoxView.ItemViewGroup.Visibility = ViewStates.Invisible;
            _fieldOptionView.ItemViewGroup.Visibility = ViewStates.Invisible;
            _fieldDateTimeView.ItemViewGroup.Visibility = ViewStates.Invisible;

            // Bound with the second argument true, then made visible together with the edit panel,
            // which replaces the promoted buttons.
            cardItemViewToShow.Bind(_currentEditViewModel, true);

            cardItemViewToShow.ItemViewGroup.Visibility = ViewStates.Visible;
            _editViewGroup.Visibility = ViewStates.Visible; // Show top layout
            if (_promotedButtonLayout != null)
            {
                _promotedButtonLayout.Visibility = ViewStates.Gone;
            }

            // Rows owned by a ListPageRowModel2 are scrolled into view 250 ms later through the
            // layout-specific scroll routine; errors are logged.
            if (_listPageViewModel.SelectedField?.OwnerModel is ListPageRowModel2 listPageRowModel2)
            {
                _recyclerView?.PostDelayed(new Action(() =>
                {
                    try
                    {
                        _scrollToPosition?.Invoke(listPageRowModel2.Position);
                    }
                    catch (Exception e)
                    {
                        DebugUtil.LogError("ListPageActivity->scrollToPosition, exception:" + e.Message + ", stack:" + e.StackTrace);
                    }
                }), 250);
            }


            if (_currentEditViewModel is CardTextViewModel && _currentEditViewModel.IsEnabled)
            {
                // Request showing keyboard, becuase after last loaded, just a request was called to show keyboard directly from "OnRowLoaded". 
                // So "OnPause" hides the noon flushed "ShowSoftInput" command, and "OnResume" would not show it again, so Binding-updating has to request showing it again.
                _fieldTextView._editText.ClearFocus();
                // Focus is cleared first so RequestFocus is a fresh focus change before the soft
                // keyboard is requested.
                _fieldTextView._editText.RequestFocus();
                GetInputMethodManager.ShowSoftInput(_fieldTextView._editText, default(ShowFlags));

                // prevent keyboard placeholder
                _editLineForKeyboardPlaceholder.Visibility = ViewStates.Gone;
            }
            else
            {
                this.HideSoftKeyboard();
            }
        }

        /// <summary>
        /// Adds the toolbar items; the edit toggle is always added and UpdateEditMenu then sets its
        /// icon and visibility, while Filter and Sort are added only when filter models or sortable
        /// fields exist.
        /// </summary>
        public void AddListMenuItems(IMenu menu)
        {
            _menuItemToggleEditMode = menu.Add("Edit List");
            _menuItemToggleEditMode.SetShowAsAction(ShowAsAction.Always);
            UpdateEditMenu();

            if (_listPageViewModel.FilterFieldModels == null)
            {
                _listPageViewModel.GetFilterFieldModels();
            }

            if (_listPageViewModel.FilterFieldModels.Count > 0)
            {
                _menuItemFilter = menu.Add("Filter");
                _menuItemFilter.SetIcon(AndroidHelper.GetNavigationBarIcon(this, "search", AppBarIconBrarariaColor));
                _menuItemFilter.SetShowAsAction(ShowAsAction.Always);
            }

            if (_listPageViewModel.GetSortableDalFields()?.Count > 0)
            {
                _menuItemSort = menu.Add("Sort");
                _menuItemSort.SetIcon(AndroidHelper.GetNavigationBarIcon(this, "sort", AppBarIconBrarariaColor));
                _menuItemSort.SetShowAsAction(ShowAsAction.Always);
            }
        }

        /// <summary>
        /// Hides the keyboard before any menu action; the edit toggle and sort items are handled
        /// here, while the filter item asks the view model to show its menu and still reaches the
        /// base handler.
        /// </summary>
        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            this.HideSoftKeyboard();

            if (item == _menuItemToggleEditMode)
            {
                _listPageViewModel.ToggleEditableMode();
                return true;
            }

            if (item == _menuItemSort)
            {
                _listPageViewModel.ShowSortMenu();
                return true;
            }

            if (item == _menuItemFilter)
            {
                _listPageViewModel.ShowFilterMenu();
            }

            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Reads the current edit mode from the view model and updates the toggle item; it needs
        /// the toggle item assigned by AddListMenuItems. Edit mode locks screen orientation and
        /// view mode releases it.
        /// </summary>
        private void UpdateEditMenu()
        {
            switch (_listPageViewModel.ToggleEditMode())
            {
                case EldeNo.Dal.Page.ElementFieldEnums.ListPageEditMode.Deactivated:
                    _menuItemToggleEditMode.SetVisible(false);
                    break;
                case EldeNo.Dal.Page.ElementFieldEnums.ListPageEditMode.Edit:
                    _menuItemToggleEditMode.SetIcon(AndroidHelper.GetNavigationBarIcon(this, "document", AppBarIconBrarariaColor));
                    _menuItemToggleEditMode.SetVisible(true);
                    RequestedOrientation = ScreenOrientation.Locked;
                    break;
                case EldeNo.Dal.Page.ElementFieldEnums.ListPageEditMode.View:
                    _menuItemToggleEditMode.SetIcon(AndroidHelper.GetNavigationBarIcon(this, "pencil", AppBarIconBrarariaColor));
                    _menuItemToggleEditMode.SetVisible(true);
                    RequestedOrientation = ScreenOrientation.Unspecified;
                    break;
            }
        }

        /// <summary>
        /// With a field selected, back only clears the selection; back leaves the page only when
        /// nothing is selected.
        /// </summary>
        public override void OnBackPressed()
        {
            if (_listPageViewModel.SelectedField != null)
            {
                _listPageViewModel.DeselectField();
            }
            else
            {
                base.OnBackPressed();
            }
        }
    }
}
