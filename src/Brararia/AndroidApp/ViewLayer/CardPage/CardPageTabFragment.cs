/*
 * Builds the scrolling content of one card tab from its view model and keeps it in sync through
 * data bindings. OnCreateView finds the tab view model through the hosting ViewPager's adapter and
 * picks a container: a two-column GridLayout on tablets or a vertical LinearLayout on phones. It
 * then adds one section view or one horizontal line per non-empty card line, and every binding is
 * registered as a bind/unbind pair through AddViewBindingActions. The item views it creates are
 * kept in a shared list, which OnStart uses to scroll to the selected field and OnDestroy uses to
 * tear down web views.
 */
using Android.Graphics;
using Android.OS;
using Android.Text;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.CardPage.SubControls;
using Brararia.AndroidApp.ViewModel.Card;
using Brararia.AndroidApp.ViewModel.Card.Items;
using AndroidX.AppCompat.App;
using AndroidX.Core.Widget;
using AndroidX.Fragment.App;
using AndroidX.ViewPager.Widget;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GridLayout = Android.Widget.GridLayout;

namespace Brararia.AndroidApp.ViewLayer.CardPage
{
    /// <summary>
    /// Each instance renders a single tab, chosen by the "TabIndex" argument. The layout-param
    /// helpers read _isTablet, so OnCreateView must set it before any of them is called.
    /// </summary>
    public class CardPageTabFragment: Bindings.BindingFragment
    {
        //View->ViewModel
        private readonly List<CardItemView> _currentTabViews = new List<CardItemView>();

        //not editable
        private int _lineSpacing = AndroidHelper.Grid_0_5;

        //Binding parts
        CardTabViewModel _cardTabViewModel;

        //generated UI
        private ScrollView _rootView;
        /// <summary>
        /// Receives every caption, line row, section and caption-less web view. Its type decides
        /// which layout-param class the helpers must produce: GridLayout params on tablets,
        /// LinearLayout params on phones.
        /// </summary>
        private ViewGroup _cardLinesContainer;
        /// <summary>
        /// Copied from AndroidHelper.IsTablet in OnCreateView and read by every Create… helper to
        /// choose between grid and linear params.
        /// </summary>
        private bool _isTablet;
        /// <summary>
        /// Horizontal margin (and, in the grid, the top margin of captions and lines) passed into
        /// the layout-param builders.
        /// </summary>
        private int _elementSpacing;
        /// <summary>
        /// Top margin that sections and full-width web views get, which separates groups from the
        /// lines above them.
        /// </summary>
        private int _groupingSpacing;
        /// <summary>
        /// Limits how many times OnStart re-fires SelectedFieldId while the target view has no size
        /// yet. It counts down and is not refilled here, so at most three retries happen for the
        /// fragment.
        /// </summary>
        private int _maxSelectedFieldIdLoops = 3;

        /// <summary>
        /// Builds the whole view tree at once. Bindings are not applied here; they are only
        /// registered as actions that bind or unbind later.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            // The tab index selects which tab view model of the card page this fragment shows.
            int tabIndex = Arguments.GetInt("TabIndex");

            // The view model is reached only when the container is the card ViewPager and its
            // adapter is CardPageFragmentPagerAdapter. Under any other host, _cardTabViewModel
            // stays null.
            if (container is ViewPager cardPageViewPager)
            {
                if (cardPageViewPager.Adapter is CardPageFragmentPagerAdapter adapter)
                {
                    _cardTabViewModel = adapter.CardPageViewModel.GetTabViewModelByTabIndex(tabIndex);
                }
            }

            // Without a view model, an empty placeholder View is returned. No bindings are
            // registered and _rootView stays null.
            if (_cardTabViewModel == null)
            {
                return new View(container.Context);
            }

            _isTablet = AndroidHelper.IsTablet;

            {
                //Root View Group
                _rootView = new ScrollView(Activity)
                {
                    LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent),
                    Tag = "CardPageTabFragmentScrollView"
                };
                // The ScrollView gets a generated id, presumably so Android can tell it apart when
                // restoring state.
                ViewManager.SetViewId(_rootView);

                var cardLinesPlaceLayoutParams = new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    ViewGroup.LayoutParams.WrapContent);

                // On tablets, captions go in column 0 and lines in column 1, while sections and
                // caption-less web views span both columns. ColumnOrderPreserved = false lets the
                // grid place cells without keeping column indices in order.
                if (_isTablet)
                {
                    _cardLinesContainer = ViewManager.AddView(new GridLayout(Activity)
                    {
                        ColumnCount = 2,
                        AlignmentMode = global::Android.Widget.GridAlign.Bounds,
                        ColumnOrderPreserved = false,
                    }, _rootView, cardLinesPlaceLayoutParams);
                }
                else
                {
                    // On phones, captions and lines are simply stacked vertically, with a start
                    // margin that indents the whole list.
                    cardLinesPlaceLayoutParams.MarginStart = AndroidHelper.Grid_1_0;
                    _cardLinesContainer = ViewManager.AddView(new LinearLayout(Activity)
                    {
                        Orientation = Orientation.Vertical,
                    }, _rootView, cardLinesPlaceLayoutParams);
                }
                // Adds top and bottom padding inside the scroll area, so the first and last lines
                // are not flush with its edges.
                _cardLinesContainer.SetPadding(0, AndroidHelper.Grid_0_5, 0, AndroidHelper.Grid_1_0);

            }

            // Lines without items are skipped entirely, so First() below cannot throw.
            foreach (CardLineViewModel lineViewModel in _cardTabViewModel.CardLines.Where(lineViewModel => lineViewModel.Items.Count > 0))
            {
                CardItemViewModel firstItemInLine = lineViewModel.Items.First();

                // When a line starts with a section, only that first item is rendered, as a
                // full-width header. Any other items in that line are not looked at.
                if (firstItemInLine is CardSectionViewModel cardSectionViewModel)
                {
                    CardSectionView cardSectionView = new CardSectionView(Activity);

                    AddViewBindingActions(
                        () => cardSectionView.Bind(cardSectionViewModel,false), 
                        () => cardSectionView.Unbind());

                    // The section is added straight to the container, so on tablets it spans both
                    // grid columns.
                    ViewManager.AddView(cardSectionView.ItemViewGroup, _cardLinesContainer, CreateLayoutParamSection());
                }
                else
                {
                    AddLineView(lineViewModel);
                }

            }

            // Registered after all item bindings of the tab. Its unbind action does nothing; the
            // null-conditional guards against the view model being gone when it runs.
            AddViewBindingActions(()=> _cardTabViewModel?.AndroidOnAfterResumeExecuteRetainNotifies(), () => { return;});
            return _rootView;
        }

        /// <summary>
        /// Turns one card line into an optional caption in the container, followed by a horizontal
        /// row of item views. Captions are added before the row, so they come first in the grid or
        /// the vertical stack. For example, a line with a field and a button gives: the field's
        /// caption, then a row holding the field view and the button view.
        /// </summary>
        private void AddLineView(CardLineViewModel lineViewModel)
        {
            LinearLayout horizontalLinearLayout = new LinearLayout(Activity)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = CreateLayoutParamFill(),
                Tag = "LineHorizontalLinearLayout",
            };

            //so all new line is ok
            bool isFirstColumn = true;

            // Remembers the most recent caption created for this line, so the line's IsVisible
            // binding can hide or show it together with the row.
            CardCaptionTextView? captionView = null;

            foreach (CardItemViewModel item in lineViewModel.Items)
            {
                if (item is CardFieldViewModel cardFieldViewModel)
                {
                    // Only the first item in a line gets a caption. On a tablet it fills grid
                    // column 0, which puts the row in column 1.
                    if (isFirstColumn)
                    {
                        captionView = ViewManager.AddView(new CardCaptionTextView(Activity), _cardLinesContainer, CreateLayoutParamsCaption());
                        // A separate local is captured by the binding lambdas. captionView itself
                        // can be reassigned later in the loop when a web view with a caption
                        // follows.
                        CardCaptionTextView fieldCaptionView = captionView;

                        // On tablets the caption cell is always counted as visible, so the grid
                        // keeps its columns aligned. On phones the field's IsCaptionVisible
                        // decides it, and Gone removes the caption's vertical space.
                        if (AndroidHelper.IsTablet)
                        {
                            captionView.IsDefinedAsCaptionIsVisible = true;
                        }
                        else
                        {
                            captionView.Visibility = cardFieldViewModel.IsCaptionVisible ? ViewStates.Visible : ViewStates.Gone;
                            captionView.IsDefinedAsCaptionIsVisible = cardFieldViewModel.IsCaptionVisible;
                        }

                        AddViewBindingActions(() =>
                        {
                            // Caption text binding: only string values are applied, and the UI
                            // update goes through SetUiValue.
                            BindingExtensions.SetBinding(fieldCaptionView, nameof(CardFieldViewModel.Caption), new Binding
                            {
                                Source = cardFieldViewModel,
                                CompareValues = false,
                                Path = NameReaderExtensions.GetName<CardFieldViewModel>(cardFieldViewModel, x => x.Caption),
                                SourceValue = () => cardFieldViewModel.Caption,
                                UIValue = (newValue, apply) =>
                                {
                                    if (apply && newValue is string val)
                                        SetUiValue(() => fieldCaptionView.Text = val);
                                    return null;
                                }
                            });

                            // Label colour binding: only BrarariaColor values are applied, and
                            // they are turned into an Android Color through their ARGB int.
                            BindingExtensions.SetBinding(fieldCaptionView, nameof(CardFieldViewModel.LabelColor), new Binding
                            {
                                Source = cardFieldViewModel,
                                CompareValues = false,
                                Path = NameReaderExtensions.GetName<CardFieldViewModel>(cardFieldViewModel, x => x.LabelColor),
                                SourceValue = () => cardFieldViewModel.LabelColor,
                                UIValue = (newValue, apply) =>
                                {
                                    if (apply && newValue is BrarariaColor val)
                                        SetUiValue(() => fieldCaptionView.SetTextColor(new Color(val.ArgbInt)));
                                    return null;
                                }
                            });
                        }, () =>
                        {
                            // Unbinding removes the two property registrations by the same paths
                            // the bindings used. A mismatch here would leave the caption
                            // subscribed.
                            cardFieldViewModel.UnRegisterSingleProperty(NameReaderExtensions.GetName<CardFieldViewModel>(cardFieldViewModel, x => x.Caption));
                            cardFieldViewModel.UnRegisterSingleProperty(NameReaderExtensions.GetName<CardFieldViewModel>(cardFieldViewModel, x => x.LabelColor));
                        });
                    }

                    // The factory chooses the concrete view type for the field; the view is
                    // tracked so it can be found by FieldName.
                    CardItemView cardFieldView = CardItemViewFactory.CreateMatchingView(Activity, ViewManager, cardFieldViewModel);
                    _currentTabViews.Add(cardFieldView);

                    AddViewBindingActions(
                        () => { cardFieldView.Bind(cardFieldViewModel,false); },
                        () => { cardFieldView.Unbind(); });

                    // Fields always stretch, using their Width as the weight, so fields sharing a
                    // row split it in proportion.
                    ViewManager.AddView(cardFieldView.ItemViewGroup, horizontalLinearLayout, CreateLayoutParamMultiItem(true,cardFieldViewModel.Width));
                }
                else if (item is CardButtonViewModel buttonViewModel)
                {
                    // A button that starts a line gets an invisible Space instead of a caption.
                    // Invisible (not Gone) keeps the space reserved, so on tablets the button row
                    // still falls into column 1.
                    if (isFirstColumn)
                    {
                        Space captionSpace = ViewManager.AddView(new Space(Activity), _cardLinesContainer, CreateLayoutParamsCaption());
                        captionSpace.Visibility = ViewStates.Invisible;
                    }

                    CardButtonView buttonView = new CardButtonView(Activity);
                    _currentTabViews.Add(buttonView);

                    AddViewBindingActions(
                        () => { buttonView.Bind(buttonViewModel,false); },
                        () => { buttonView.Unbind(); });

                    // Buttons stretch only when they have a positive Width. Otherwise they wrap
                    // their content with weight 0.
                    ViewManager.AddView(buttonView.ItemViewGroup, horizontalLinearLayout, CreateLayoutParamMultiItem(buttonViewModel.Width > 0, buttonViewModel.Width));
                }
                else if (item is CardWebViewViewModel webViewViewModel)
                {
                    // Web views are not gated on isFirstColumn and never get the field-style
                    // caption.
                    CardWebViewView cardWebViewView = new CardWebViewView(Activity, false, 0);

                    // Height is measured in Grid_2_5 units, and the cast truncates any fraction.
                    // For example, a Height of 3 gives three times Grid_2_5, and 1.5 gives the
                    // whole part of one and a half units.
                    int webViewHeightDp = (int)(AndroidHelper.Grid_2_5 * webViewViewModel.Height);

                    _currentTabViews.Add(cardWebViewView);

                    AddViewBindingActions(
                        () => { cardWebViewView.Bind(webViewViewModel,false); },
                        () => { cardWebViewView.Unbind(); });

                    // A web view with a caption sits in the row like a field, with weight 1 and
                    // its caption before the row. Without a caption it bypasses the row and is
                    // added straight to the container.
                    if (webViewViewModel.WithCaption)
                    {
                        // Overwrites captionView, so the line's visibility binding then controls
                        // this caption.
                        captionView = ViewManager.AddView(new CardCaptionTextView(Activity), _cardLinesContainer, CreateLayoutParamsCaption());
                        AddViewBindingActions(() =>
                        {
                            BindingExtensions.SetBinding(captionView, nameof(CardWebViewViewModel.Caption), new Binding
                            {
                                Source = webViewViewModel,
                                CompareValues = false,
                                Path = NameReaderExtensions.GetName<CardWebViewViewModel>(webViewViewModel, x => x.Caption),
                                SourceValue = () => webViewViewModel.Caption,
                                UIValue = (newValue, apply) =>
                                {
                                    if (apply && newValue is string val)
                                        SetUiValue(() => captionView.Text = val);
                                    return null;
                                }
                            });

                            BindingExtensions.SetBinding(captionView, nameof(CardWebViewViewModel.LabelColor), new Binding
                            {
                                Source = webViewViewModel,
                                CompareValues = false,
                                Path = NameReaderExtensions.GetName<CardWebViewViewModel>(webViewViewModel, x => x.LabelColor),
                                SourceValue = () => webViewViewModel.LabelColor,
                                UIValue = (newValue, apply) =>
                                {
                                    if (apply && newValue is BrarariaColor val)
                                        SetUiValue(() => captionView.SetTextColor(new Color(val.ArgbInt)));
                                    return null;
                                }
                            });
                        }, () =>
                        {
                            webViewViewModel.UnRegisterSingleProperty(NameReaderExtensions.GetName<CardWebViewViewModel>(webViewViewModel, x => x.Caption));
                            webViewViewModel.UnRegisterSingleProperty(NameReaderExtensions.GetName<CardWebViewViewModel>(webViewViewModel, x => x.LabelColor));
                        });

                        // Weight 1 with a fixed height; the height overrides the WrapContent set
                        // by CreateLayoutParamMultiItem.
                        var layoutParamWebView = CreateLayoutParamMultiItem(true, 1);
                        layoutParamWebView.Height = webViewHeightDp;
                        ViewManager.AddView(cardWebViewView.ItemViewGroup, horizontalLinearLayout, layoutParamWebView);
                    }
                    else
                    {
                        // The helper returns GridLayout params on tablets and LinearLayout params
                        // on phones. The type tests below apply the height to whichever one it is.
                        ViewGroup.LayoutParams layoutParamWebView = CreateLayoutParamWebView();

                        if (layoutParamWebView is GridLayout.LayoutParams gridLayoutParams)
                        {
                            gridLayoutParams.Height = webViewHeightDp;
                            ViewManager.AddView(cardWebViewView.ItemViewGroup, _cardLinesContainer, gridLayoutParams);
                        }
                        else if (layoutParamWebView is LinearLayout.LayoutParams linearLayoutParams)
                        {
                            linearLayoutParams.Height = webViewHeightDp;
                            // On phones an extra right margin keeps the full-width web view off
                            // the screen edge.
                            linearLayoutParams.RightMargin = AndroidHelper.Grid_1_0;
                            ViewManager.AddView(cardWebViewView.ItemViewGroup, _cardLinesContainer, linearLayoutParams);
                        }
                    }
                }
                else
                {
                    // Any item type other than field, button or web view aborts view creation with
                    // an exception.
                    throw new Exception();
                }

                // After the first item, later fields and buttons in the line get no caption or
                // placeholder.
                isFirstColumn = false;
            }

            // The row is added last, after any captions or caption-less web views, so it comes
            // after them in the container. It keeps the params set when it was created.
            _cardLinesContainer.AddView(horizontalLinearLayout);

            AddViewBindingActions(() =>
            {
                // Line visibility binding: it toggles the row between Visible and Gone. The
                // caption follows only when it is counted as visible, so on phones a hidden
                // caption stays hidden when the line reappears.
                BindingExtensions.SetBinding(horizontalLinearLayout, nameof(CardLineViewModel.IsVisible), new Binding
                {
                    Source = lineViewModel,
                    CompareValues = false,
                    Path = NameReaderExtensions.GetName<CardLineViewModel>(lineViewModel, x => x.IsVisible),
                    SourceValue = () => lineViewModel.IsVisible,
                    UIValue = (newValue, apply) =>
                    {
                        if (apply && newValue is bool val)
                        {
                            SetUiValue(() =>
                            {
                                horizontalLinearLayout.Visibility = val ? ViewStates.Visible : ViewStates.Gone;

                                if (captionView != null && captionView.IsDefinedAsCaptionIsVisible)
                                {
                                    captionView.Visibility = horizontalLinearLayout.Visibility;
                                }

                            });
                        }
                        return null;
                    }
                });
            }, () =>
            {
                lineViewModel.UnRegisterSingleProperty(NameReaderExtensions.GetName<CardLineViewModel>(lineViewModel, x => x.IsVisible));
            });
        }

        /// <summary>
        /// Builds params for an item inside a horizontal row. For example, when autoExpand is true,
        /// fields with widths 2 and 1 get widths of 0 with weights 2 and 1, giving two thirds and
        /// one third of the row. A width of 0 or less falls back to weight 1. When autoExpand is
        /// false, the item wraps its content and takes no extra space.
        /// </summary>
        private LinearLayout.LayoutParams CreateLayoutParamMultiItem(bool autoExpand, int width)
        {
            LinearLayout.LayoutParams layoutParams;

            if (!autoExpand)
            {
                layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent, 0);
            }
            else
            {
                layoutParams = new LinearLayout.LayoutParams(0, ViewGroup.LayoutParams.WrapContent, width <= 0 ? 1 : width);
            }

            // Each item gets a small top gap and a right gap that separates it from the next item
            // in the row.
            layoutParams.SetMargins(0, AndroidHelper.Grid_0_5, AndroidHelper.Grid_1_0, 0);

            return layoutParams;
        }

        /// <summary>
        /// Params for a line row: grid column 1 filling horizontally on tablets, or full width on
        /// phones.
        /// </summary>
        private ViewGroup.LayoutParams CreateLayoutParamFill()
        {
            if (_isTablet)
            {
                return CreateGridLayoutParameters(
                    1,
                    1,
                    GravityFlags.FillHorizontal,
                    _elementSpacing,
                    0,
                    _elementSpacing,
                    _lineSpacing
                );
            }
            else
            {
                return CreateLinearLayoutParams(
                     false,
                    _elementSpacing,
                    0,
                    _elementSpacing,
                    _lineSpacing
                );
            }
        }

        /// <summary>
        /// Same margins as CreateLayoutParamFill, but the item hugs its content: left-aligned in
        /// grid column 1 on tablets, WrapContent width on phones.
        /// </summary>
        private ViewGroup.LayoutParams CreateLayoutParamCollapse()
        {
            if (_isTablet)
            {
                return CreateGridLayoutParameters(
                    1,
                    1,
                    GravityFlags.Left,
                    _elementSpacing,
                    0,
                    _elementSpacing,
                    _lineSpacing
                );
            }
            else
            {
                return CreateLinearLayoutParams(
                    true,
                    _elementSpacing,
                    0,
                    _elementSpacing,
                    _lineSpacing
                );
            }
        }

        /// <summary>
        /// Params for a section header: it spans both grid columns from column 0 on tablets and is
        /// full width on phones. Both have a grouping gap on top.
        /// </summary>
        private ViewGroup.LayoutParams CreateLayoutParamSection()
        {
            if (_isTablet)
            {
                return CreateGridLayoutParameters(
                    0,
                    2,
                    GravityFlags.FillHorizontal,
                    _elementSpacing,
                    _groupingSpacing,
                    _elementSpacing,
                    _lineSpacing
                );
            }
            else
            {
                return CreateLinearLayoutParams(
                     false,
                    _elementSpacing,
                    _groupingSpacing,
                    _elementSpacing,
                    _lineSpacing
                );
            }
        }

        /// <summary>
        /// Params for a web view without a caption. On tablets it spans both columns with no
        /// gravity and extra side margins. On phones it wraps its width and has no bottom margin.
        /// The caller then sets the height.
        /// </summary>
        private ViewGroup.LayoutParams CreateLayoutParamWebView()
        {
            if (_isTablet)
            {
                var layoutParamGrid = CreateGridLayoutParameters(
                    0,
                    2,
                    GravityFlags.NoGravity,
                    _elementSpacing,
                    _groupingSpacing,
                    _elementSpacing,
                    _lineSpacing
                );

                layoutParamGrid.LeftMargin = AndroidHelper.Grid_1_0;
                layoutParamGrid.RightMargin = AndroidHelper.Grid_1_0;

                return layoutParamGrid;
            }
            else
            {
                return CreateLinearLayoutParams(
                     true,
                     _elementSpacing,
                    0,
                    _elementSpacing,
                    0
                );
            }
        }

        /// <summary>
        /// Params for a caption: grid column 0, centred vertically, with side margins on tablets;
        /// on phones, wrap-width with no bottom margin so the caption sits close to its row.
        /// </summary>
        private ViewGroup.LayoutParams CreateLayoutParamsCaption()
        {
            if (_isTablet)
            {
                var layoutParamGrid = CreateGridLayoutParameters(
                    0,
                    1,
                    GravityFlags.CenterVertical,
                    _elementSpacing,
                    0,
                    _elementSpacing,
                    _lineSpacing
                );

                layoutParamGrid.LeftMargin = AndroidHelper.Grid_1_0;
                layoutParamGrid.RightMargin = AndroidHelper.Grid_1_0;

                return layoutParamGrid;
            }
            else
            {
                return CreateLinearLayoutParams(
                     true,
                    _elementSpacing,
                    0,
                    _elementSpacing,
                    0
                );
            }
        }

        /// <summary>
        /// Builds GridLayout params for one cell run. Only FillHorizontal gets a width of 0, so the
        /// view takes its width from the spanned columns instead of from its content.
        /// </summary>
        private GridLayout.LayoutParams CreateGridLayoutParameters(int column, int columnSpan, GravityFlags gravity, int marginLeft, int marginTop, int marginRight, int marginBottom)
        {
            var layoutParams = new GridLayout.LayoutParams();
            if (gravity == GravityFlags.FillHorizontal)
            {
                layoutParams.Width = 0;
            }
            // column and columnSpan set only the horizontal placement; the row is left for the
            // grid to choose.
            layoutParams.ColumnSpec = GridLayout.InvokeSpec(column, columnSpan);
            layoutParams.SetGravity(gravity);
            layoutParams.SetMargins(marginLeft, marginTop, marginRight, marginBottom);

            return layoutParams;
        }

        /// <summary>
        /// The height is always MatchParent. wrapContent only decides whether the width wraps or
        /// matches the parent.
        /// </summary>
        private LinearLayout.LayoutParams CreateLinearLayoutParams(bool wrapContent, int marginLeft, int marginTop, int marginRight, int marginBottom)
        {
            var layoutParams = new LinearLayout.LayoutParams(wrapContent ? ViewGroup.LayoutParams.WrapContent : ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent);
            layoutParams.SetMargins(marginLeft, marginTop, marginRight, marginBottom);

            return layoutParams;
        }

        /// <summary>
        /// The selected-field binding is set up in OnStart, not in OnCreateView. The view tree and
        /// _currentTabViews are therefore already filled when it first fires.
        /// </summary>
        public override void OnStart()
        {
            base.OnStart();

            // If OnCreateView returned the placeholder, _cardTabViewModel is null here while
            // SourceValue still reads it.
            BindingExtensions.SetBinding(this, nameof(CardTabViewModel.SelectedFieldId), new Binding
            {
                Source = _cardTabViewModel,
                Path = NameReaderExtensions.GetName<CardTabViewModel>(_cardTabViewModel, x => x.SelectedFieldId),
                SourceValue = () => _cardTabViewModel.SelectedFieldId,
                CompareValues = false,
                ExecuteValueChangeInUiThread = true,
                UIValue = (newValue, apply) =>
                {
                    // Null or empty ids are ignored, and the first tracked view whose FieldName
                    // equals the id wins.
                    if (apply && newValue is string val && !string.IsNullOrEmpty(val))
                    {
                        CardItemView? view = _currentTabViews?.FirstOrDefault(x => x.FieldName == val);
                        if (view != null)
                        {
                            CardItemView cardFieldView = view;

                            if (_rootView != null)
                            {
                                Rect offsetViewBounds = new Rect();

                                // GetDrawingRect fills the view's own local rectangle. Before the
                                // view has been laid out, that rectangle has zero size and counts
                                // as empty.
                                View view2 = cardFieldView.GetView();
                                //returns the visible bounds
                                view2.GetDrawingRect(offsetViewBounds);

                                //View in reprogression
                                if (offsetViewBounds.IsEmpty)
                                {
                                    // While layout is not finished, the property is re-notified
                                    // after 50 ms so this callback runs again, up to the remaining
                                    // loop budget. After three empty attempts the request is
                                    // dropped.
                                    if (_maxSelectedFieldIdLoops > 0)
                                    {
                                        _maxSelectedFieldIdLoops--;
                                        // The delay runs inside the task started by TaskUtil.Run,
                                        // so it does not hold up the UI thread that runs this
                                        // callback.
                                        TaskUtil.Run(() =>
                                        {
                                            Task.Delay(50).Wait();
                                            _cardTabViewModel?.NotifyPropertyChanged(nameof(CardTabViewModel.SelectedFieldId));
                                        });
                                    }
                                    return null;
                                }

                                // Turns the view's local rectangle into ScrollView coordinates, so
                                // Top becomes the scroll offset that brings the field to the top
                                // of the screen.
                                _rootView.OffsetDescendantRectToMyCoords(view2, offsetViewBounds);
                                
                                // Posting delays the scroll to a later pass of the message loop,
                                // after any layout that is still pending.
                                _rootView.Post(() =>
                                {
                                    _rootView.SmoothScrollTo(0, offsetViewBounds.Top);
                                });
                            }
                        }
                    }

                    return null;
                }
            });
        }

        /// <summary>
        /// Web views are destroyed explicitly before the base teardown. Any exception is logged so
        /// that base.OnDestroy still runs.
        /// </summary>
        public override void OnDestroy()
        {
            try
            {
                if (_currentTabViews != null)
                {
                    // ToList takes a snapshot, so the loop does not enumerate the list while
                    // DestroyExplicit runs.
                    foreach (CardWebViewView? item in _currentTabViews.OfType<CardWebViewView>().ToList())
                    {
                        item.DestroyExplicit();
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the message and stack trace are logged; the exception is not thrown again.
                DebugUtil.LogError("CardPageTabFragment->OnDestroy, exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }
            base.OnDestroy();
        }
    }
}
