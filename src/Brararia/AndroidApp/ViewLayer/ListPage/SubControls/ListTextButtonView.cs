/*
 * Shows a list-page field's caption as a single-line, optionally clickable text button and mirrors
 * a CardButtonViewModel's icon, background, font size, text color, alignment, font style and focus
 * onto it. The constructor fixes text and layout from the DalItem, and BindProperties attaches
 * bindings whose callbacks send every UI change through SetUiValue. While binding runs, SetUiValue
 * queues changes in a shared list, and the delegate handed to the caller drains that list in one
 * pass. After binding, changes are posted to the UI thread one at a time. Each change first checks
 * that the row is still in the root list's visible rows and hides the view if it is not.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Text;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using EldeNo.ComplexDataTypes;
using EldeNo.Dal.Page;
using EldeNo.ImportedCode;
using EldeNo.Tools;
using View = Android.Views.View;

namespace Brararia.AndroidApp.ViewLayer.ListPage.SubControls
{
    public class ListTextButtonView : TextView, IListControl
    {
        private readonly string _fieldName;
        /// <summary>
        /// Read by binding callbacks and UI-thread actions, hence volatile; null means unbound, and
        /// every path in SetUiValue then skips its work.
        /// </summary>
        private volatile CardButtonViewModel _viewModel;
        private readonly DalItem _dalItem;
        private readonly bool _isTableLayout;
        /// <summary>
        /// UI changes collected during BindProperties, guarded by locking the list itself; an
        /// action returns true to stop the rest of the queue from running.
        /// </summary>
        private readonly List<Func<bool>> _actionToRunOnUiThread = new();
        /// <summary>
        /// True only while BindProperties registers its bindings, switching SetUiValue from posting
        /// each change to queueing it.
        /// </summary>
        private bool _useCollectSetValueActionOnInit = false;

        public ListTextButtonView(Context context, DalItem dalItem, int leftMargin, bool isTableLayout, int viewWidth) :
            base(context)
        {
            _fieldName = dalItem.FieldName;
            _dalItem = dalItem;
            _isTableLayout = isTableLayout;

            // Table cells get vertical padding; in a plain layout the parent decides spacing.
            if (isTableLayout)
            {
                SetPadding(0, AndroidHelper.DefaultGrid_0_2_5, 0, AndroidHelper.DefaultGrid_0_2_5);
            }

            this.SetSingleLine();
            this.Ellipsize = TextUtils.TruncateAt.End;

            // Specify the size of the text
            this.SetTextSize(Android.Util.ComplexUnitType.Px,
                AndroidHelper.CalculateFontSize(dalItem.FontSizeInPercent, AndroidHelper.DefaultListControlTextSize,
                    isTableLayout));

            this.Gravity = GravityFlags.CenterVertical;

            // The click handler is attached only when there is an action code, so views without
            // one ignore taps.
            if (!string.IsNullOrEmpty(_dalItem.ClickActionCode))
            {
                this.Click += OnClick;
            }

            // Only table cells get a fixed width and a start margin; other layouts keep the
            // default parameters.
            if (isTableLayout)
            {
                // Width is reduced to leave room for the online update indicator, e.g. 200 px
                // minus OnlineFieldUpdateIndicatorSize.
                if (dalItem.IsOnlineField)
                    viewWidth -= AndroidHelper.OnlineFieldUpdateIndicatorSize;

                this.LayoutParameters = new LinearLayout.LayoutParams(viewWidth, ViewGroup.LayoutParams.WrapContent)
                {
                    MarginStart = leftMargin
                };
            }
        }

        private void OnClick(object sender, EventArgs e)
        {
            // CanExecute is queried with null, while Execute receives the DalItem's click action
            // code; when unbound, a tap does nothing.
            if (_viewModel?.ClickCommand is not null && _viewModel.ClickCommand.CanExecute(null))
            {
                _viewModel.ClickCommand.Execute(_dalItem.ClickActionCode);
            }
        }

        #region IListControl

        public string FieldName()
        {
            return _fieldName;
        }

        public void HideView()
        {
            // In a table the LinearLayout cell is hidden, so the background that the
            // BackgroundColor binding paints on it disappears as well; Invisible keeps the space
            // in the layout.
            if (_isTableLayout && Parent is LinearLayout linearLayout)
            {
                linearLayout.Visibility = ViewStates.Invisible;
            }
            else
            {
                this.Visibility = ViewStates.Invisible;
            }
        }

        public void ShowView()
        {
            if (_isTableLayout && Parent is LinearLayout linearLayout)
            {
                linearLayout.Visibility = ViewStates.Visible;
            }
            else
            {
                this.Visibility = ViewStates.Visible;
            }
        }

        public void BindProperties(CardItemViewModel viewModel, Action<Action> delegateInitProperties)
        {
            // Set before any binding is created, so the changes that bindings apply while being
            // set up are queued rather than posted.
            _useCollectSetValueActionOnInit = true;
            // The previous view model drops all its registrations except DataIsUpToDate before the
            // new one is attached.
            _viewModel?.UnRegisterAllPropertiesExcept(nameof(_viewModel.DataIsUpToDate));
            if (viewModel is CardButtonViewModel childViewModel)
            {
                _viewModel = childViewModel;
                this.SetBinding("Icon", new Binding
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.Icon),
                    SourceValue = () => _viewModel.Icon,
                    CompareValues = false,
                    UIValue = (value, dataIsUpToDate) =>
                    {
                        // Changes are applied only once the data is up to date. An empty icon code
                        // in a table cell gets a small left padding instead of a drawable; outside
                        // a table, an empty code changes nothing.
                        if (dataIsUpToDate && value is string iconCode)
                        {
                            if (!string.IsNullOrEmpty(iconCode))
                            {
                                Drawable drawable = AndroidHelper.GetIconDrawable(Context,
                                    new BrarariaIcon(iconCode, AndroidHelper.Grid_1_5, _viewModel.IconColor),
                                    PlatformVariables.ForegroundColor);
                                SetUiValue(() => { this.SetCompoundDrawablesWithIntrinsicBounds(drawable, null, null, null); });
                            }
                            else if (_isTableLayout)
                            {
                                SetUiValue(() => { this.SetPadding(AndroidHelper.Grid_0_2_5, 0, 0, 0); });
                            }
                        }

                        return null;
                    }
                });
                this.SetBinding("BackgroundColor", new Binding
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.BackgroundColor),
                    SourceValue = () => _viewModel.BackgroundColor,
                    CompareValues = false,
                    UIValue = (value, dataIsUpToDate) =>
                    {
                        if (dataIsUpToDate)
                        {
                            // A missing or fallback color becomes Transparent, which clears any
                            // earlier background.
                            bool backgroundHasContent =
                                _viewModel.BackgroundColor != null && !_viewModel.BackgroundColor.IsFallback;
                            Color backgroundColor = backgroundHasContent
                                ? new Color(_viewModel.BackgroundColor.ArgbInt)
                                : Color.Transparent;
                            SetUiValue(() =>
                            {
                                // The table cell's parent is colored so the whole cell is filled,
                                // not only the text area.
                                if (_isTableLayout && Parent is LinearLayout linearLayout)
                                {
                                    linearLayout.SetBackgroundColor(backgroundColor);
                                }
                                else
                                {
                                    this.SetBackgroundColor(backgroundColor);
                                }
                            });
                        }

                        return null;
                    }
                });
                this.SetBinding("FontSize", new Binding
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.FontSize),
                    SourceValue = () => _viewModel.FontSize,
                    CompareValues = false,
                    UIValue = (value, dataIsUpToDate) =>
                    {
                        if (dataIsUpToDate && value is int fontSize)
                        {
                            float textSize =
                                AndroidHelper.CalculateFontSize(fontSize, AndroidHelper.DefaultListControlTextSize,
                                    _isTableLayout);
                            // Text is resized only for a change of more than 1 px, e.g. current
                            // 30.0 and target 30.6 is skipped, which avoids layout passes for
                            // rounding noise.
                            if (Math.Abs(TextSize - textSize) > 1.0F)
                                SetUiValue(() => { this.SetTextSize(Android.Util.ComplexUnitType.Px, textSize); });
                        }

                        return null;
                    }
                });
                this.SetBinding("TextColor", new Binding
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.TextColor),
                    SourceValue = () => _viewModel.TextColor,
                    CompareValues = false,
                    UIValue = (value, dataIsUpToDate) =>
                    {
                        if (dataIsUpToDate)
                        {
                            // Comparing with the current ARGB value avoids posting changes that
                            // would leave the color as it is.
                            if (value is BrarariaColor textColor && textColor.ArgbInt != CurrentTextColor)
                            {
                                SetUiValue(() => { this.SetTextColor(new Color(textColor.ArgbInt)); });
                            }
                        }

                        return null;
                    }
                });
                this.SetBinding("TextAlign", new Binding
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.HorizontalContentAlignment),
                    SourceValue = () => _viewModel.HorizontalContentAlignment,
                    CompareValues = false,
                    UIValue = (value, dataIsUpToDate) =>
                    {
                        if (dataIsUpToDate && value is GravityFlags textAlignment)
                        {
                            if (_isTableLayout)
                            {
                                SetUiValue(() =>
                                {
                                    // Table cells keep vertical centering combined with the
                                    // horizontal alignment from the view model.
                                    this.Gravity = textAlignment | GravityFlags.CenterVertical;
                                });

                            }
                            else
                            {
                                SetUiValue(() =>
                                {
                                    this.Gravity = textAlignment;
                                });
                            }
                        }

                        return null;
                    }
                });
                this.SetBinding("FontStyle", new Binding
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.FontStyle),
                    SourceValue = () => _viewModel.FontStyle,
                    CompareValues = false,
                    UIValue = (value, dataIsUpToDate) =>
                    {
                        if (dataIsUpToDate && value is TypefaceStyle fontStyle)
                        {
                            // The style changes only when a typeface is already set and its style
                            // differs; SetTypeface with a null family applies the style to the
                            // default family.
                            if (this.Typeface is not null)
                            {
                                if (this.Typeface.Style != fontStyle)
                                {
                                    SetUiValue(() =>
                                    {
                                        this.SetTypeface(null, fontStyle);
                                    });
                                }
                            }
                        }

                        return null;
                    }
                });

                // Focus is bound only in table layout, and ReadInitValue false means the value
                // present at bind time is not acted on.
                if (_isTableLayout)
                {
                    this.SetBinding("HasFocus", new Binding
                    {
                        Source = _viewModel,
                        Path = _viewModel.GetName(x => x.HasFocus),
                        SourceValue = () => _viewModel.HasFocus,
                        CompareValues = false,
                        ReadInitValue = false,
                        UIValue = (value, dataIsUpToDate) =>
                        {
                            if (dataIsUpToDate && value is bool hasFocus)
                            {
                                // Only gaining focus acts; losing focus is ignored.
                                if (hasFocus)
                                {
                                    SetUiValue(() =>
                                    {
                                        // Walks from the cell to its row to the list page, which
                                        // scrolls so that this field's control becomes visible.
                                        if (_viewModel.ParentViewModel is ListPageRowViewModel childViewModel &&
                                            childViewModel.ParentViewModel is ListPageViewModel rootViewModel)
                                        {
                                            rootViewModel.SetScrollControlToVisible(
                                                new FocusedListPageControl { FieldName = _fieldName });
                                        }
                                    });

                                    return null;
                                }
                            }

                            return null;
                        }
                    });
                }

                // Caption and visibility go through the same checked path, so a row outside the
                // visible rows is hidden instead of shown.
                SetUiValue(() => { this.Text = _dalItem.Caption; });
                SetUiValue(ShowView);

                // Cleared before the drain is handed over, so changes arriving from now on are
                // posted directly rather than added to the list.
                _useCollectSetValueActionOnInit = false;
                // The caller decides when the drain runs. It executes the queued actions in order,
                // stops at the first that returns true (unbound or row out of view), and the
                // finally block empties the list even when an action throws.
                delegateInitProperties?.Invoke(() =>
                {
                    lock (_actionToRunOnUiThread)
                    {
                        try
                        {
                            foreach (Func<bool> action in _actionToRunOnUiThread)
                            {
                                if (action())
                                    return;
                            }
                        }
                        finally
                        {
                            _actionToRunOnUiThread.Clear();
                        }
                    }
                });
            }
        }

        /// <summary>
        /// Both paths apply a change only while a view model is bound and the row is visible; the
        /// queued path defers to the drain, and the other path posts to the UI thread.
        /// </summary>
        public void SetUiValue(Action setValueAction)
        {
            if (_viewModel is null)
                return;

            if (_useCollectSetValueActionOnInit)
            {
                lock (_actionToRunOnUiThread)
                {
                    // Checks run when the action executes, not when it is queued, because
                    // unbinding or scrolling may happen in between.
                    _actionToRunOnUiThread.Add(() =>
                    {
                        if (_viewModel is null)
                            return true;

                        // A row whose position is missing from VisibleRows is hidden, and true
                        // ends the drain, so the rest of the queued values are not applied to it.
                        if (_viewModel.ParentViewModel is ListPageRowViewModel childViewModel && 
                            childViewModel.ParentViewModel is ListPageViewModel rootViewModel 
                            && !rootViewModel.VisibleRows.ContainsKey(childViewModel.Position))
                        { 
                            HideView();
                            return true;
                        }
                        setValueAction();
                        return false;
                    });
                }
            }
            else
            {
                // The null check is repeated inside the posted action because UnbindProperties may
                // clear the view model before the UI thread runs it.
                ThreadingUtil.RunOnUiThread(() =>
                {
                    if (_viewModel is null)
                        return;

                    if (_viewModel.ParentViewModel is ListPageRowViewModel childViewModel && 
                        childViewModel.ParentViewModel is ListPageViewModel rootViewModel 
                        && !rootViewModel.VisibleRows.ContainsKey(childViewModel.Position))
                    {
                        HideView();
                        return;
                    }
                    setValueAction();
                });
            }
        }

        /// <summary>
        /// Hides first, then removes every registration, DataIsUpToDate included; clearing the
        /// field makes queued and posted actions that are still pending do nothing.
        /// </summary>
        public void UnbindProperties()
        {
            HideView();
            _viewModel?.UnRegisterAllProperties();
            _viewModel = null;
        }

        #endregion
    }
}
