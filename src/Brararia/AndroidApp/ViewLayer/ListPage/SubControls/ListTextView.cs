/*
 * Shows one field of a list row as a single-line text that ends in an ellipsis when too long, kept
 * in step with a card field view model through property bindings. BindProperties drops the
 * previous model's registrations, picks the text binding's path and source by the model's kind,
 * and registers bindings for text, font style, alignment, text color, font size, background,
 * border and focus. Every binding callback routes its view change through SetUiValue. While
 * binding runs, those changes are collected in a list and run later by the flush action handed to
 * the caller; after that they are posted to the UI thread. In table layout, visibility and
 * background go to the parent LinearLayout instead of the text view.
 */
using Android.Content;
using Android.Graphics;
using Android.Text;
using Android.Util;
using Android.Views;
using Android.Widget;
using EldeNo.Dal.Page;
using EldeNo.Tools;
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.ViewModel.Card;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo.ComplexDataTypes;

namespace Brararia.AndroidApp.ViewLayer.ListPage.SubControls
{
    public sealed class ListTextView : TextView, IListControl
    {
        private readonly string _fieldName;
        /// <summary>
        /// Current model, replaced on each bind; queued UI actions read it again when they run, not
        /// when they are queued.
        /// </summary>
        private volatile CardFieldViewModel _viewModel;
        private readonly DalItem _field;
        private readonly bool _isTableLayout;
        private readonly bool _allowEditMode;
        /// <summary>
        /// Maximum number of characters shown; 0 means no limit. With 5, "Monday" is shown as
        /// "Monda".
        /// </summary>
        private int _parentSize;
        /// <summary>
        /// True only while BindProperties registers bindings; SetUiValue then queues actions
        /// instead of posting them to the UI thread.
        /// </summary>
        private bool _useCollectSetValueActionOnInit;
        /// <summary>
        /// Binding path for the value text; option and check box models overwrite it with their own
        /// property name.
        /// </summary>
        private string _valueTextBinding = nameof(CardTextViewModel.TextValue);
        /// <summary>
        /// Actions queued during binding; each returns true when the rest of the flush must stop.
        /// </summary>
        private readonly List<Func<bool>> _actionToRunOnUiThread = new List<Func<bool>>();

        public ListTextView(Context context, DalItem dalItem, bool isTableLayout, bool allowEditMode) : base(context)
        {
            _fieldName = dalItem.FieldName;
            _isTableLayout = isTableLayout;
            _allowEditMode = allowEditMode;
            _field = dalItem;

            // Single line with end ellipsis, and a pixel font size from the field's percentage of
            // the default list text size, which also depends on table layout.
            SetSingleLine();
            Ellipsize = TextUtils.TruncateAt.End;
            SetTextSize(ComplexUnitType.Px, AndroidHelper.CalculateFontSize(dalItem.FontSizeInPercent, AndroidHelper.DefaultListControlTextSize, isTableLayout));
        }

        /// <summary>
        /// Attaches this view to a new model; the caller's delegateInitProperties receives the
        /// action that runs the UI work queued during binding.
        /// </summary>
        public void BindProperties(CardItemViewModel viewModel, Action<Action> delegateInitProperties)
        {
            // Set first, so initial values the bindings read here are queued rather than posted
            // one by one.
            _useCollectSetValueActionOnInit = true;
            // Stops the old model from driving this view, keeping only its "DataIsUpToDate"
            // registration.
            _viewModel?.UnRegisterAllPropertiesExcept("DataIsUpToDate");
            // Only field view models are bound; any other kind leaves bindings, listeners and
            // visibility as they were.
            switch (viewModel)
            {
                case CardFieldViewModel fieldViewModel:
                {
                    _viewModel = fieldViewModel;

                    switch (_viewModel)
                    {
                        // Date and time models bind to DisplayText and use the pushed string
                        // itself as the text.
                        case BaseDateTimeViewModel baseDateTimeViewModel:
                        {
                            this.SetBinding("TextValue", new Binding
                            {
                                Source = _viewModel,
                                Path = NameReaderExtensions.GetName<BaseDateTimeViewModel>(baseDateTimeViewModel, x => x.DisplayText),
                                SourceValue = () => baseDateTimeViewModel.DisplayText,
                                CompareValues = false,
                                UIValue = (arg1, arg2) =>
                                {
                                    // Acts only when the second argument is true and the value is
                                    // a string.
                                    if (arg2 && arg1 is string val)
                                    {
                                        // Truncate to the parent size; an empty or short value is
                                        // left as is.
                                        if (_parentSize != 0 && val.Length > _parentSize)
                                            val = val.Substring(0, _parentSize);
                                        // Prefix the caption when it is visible outside table
                                        // layout: "Due" and "12.03" give "Due 12.03", while an
                                        // empty value gives "Due" with no trailing space.
                                        if (_viewModel.IsCaptionVisible && !_isTableLayout)
                                            val = _viewModel.Caption + (val == "" ? "" : " ") + val;
                                        SetUiValue(() =>
                                        {
                                            // When this view is the only child of its
                                            // LinearLayout, the whole container collapses on empty
                                            // text and comes back when text appears.
                                            if (_isTableLayout == false)
                                            {
                                                if (Parent is LinearLayout linearLayout && linearLayout.ChildCount == 1)
                                                {
                                                    linearLayout.Visibility =
                                                        string.IsNullOrEmpty(val)
                                                            ? ViewStates.Gone
                                                            : ViewStates.Visible;
                                                }
                                            }

                                            SetText(val, BufferType.Normal);
                                        });
                                    }

                                    return null;
                                }
                            });
                            break;
                        }
                        default:
                        {
                            // For other models the path and source follow the model type; the
                            // callback then reads the model's display string rather than the
                            // pushed value.
                            Func<object> sourceValue = null;
                            switch (_viewModel)
                            {
                                case CardOptionViewModel listViewModel:
                                    // Option models refresh the text whenever SelectedIndex
                                    // changes.
                                    _valueTextBinding = NameReaderExtensions.GetName<CardOptionViewModel>(listViewModel, x => x.SelectedIndex);
                                    sourceValue = () => listViewModel.SelectedIndex;
                                    break;
                                case CardCheckBoxViewModel checkBoxViewModel:
                                    // Check box models refresh the text whenever IsChecked
                                    // changes.
                                    _valueTextBinding = NameReaderExtensions.GetName<CardCheckBoxViewModel>(checkBoxViewModel, x => x.IsChecked);
                                    sourceValue = () => checkBoxViewModel.IsChecked;
                                    break;
                                // Text models keep the path already stored in _valueTextBinding.
                                case CardTextViewModel textBaseViewModel:
                                    sourceValue = () => textBaseViewModel.TextValue;
                                    break;
                            }
                            this.SetBinding("TextValue", new Binding
                            {
                                Source = _viewModel,
                                Path = _valueTextBinding,
                                SourceValue = sourceValue,
                                CompareValues = false,
                                UIValue = (arg1, arg2) =>
                                {
                                    if (arg2)
                                    {
                                        // The type test uses _viewModel as it is when the callback
                                        // runs.
                                        var val = _viewModel is BaseDateTimeViewModel ? _viewModel.DisplayListValueString : _viewModel.DisplayValueString;
                                        // Unlike the date branch, a null display string is
                                        // tolerated here and passed on to SetText.
                                        if (_parentSize != 0 && val != null && val.Length > _parentSize)
                                            val = val.Substring(0, _parentSize);
                                        if (_viewModel.IsCaptionVisible && !_isTableLayout)
                                            val = _viewModel.Caption + (val == "" ? "" : " ") + val;
                                        SetUiValue(() =>
                                        {
                                            if (_isTableLayout == false)
                                            {
                                                if (Parent is LinearLayout linearLayout && linearLayout.ChildCount == 1)
                                                {
                                                    linearLayout.Visibility =
                                                        string.IsNullOrEmpty(val)
                                                            ? ViewStates.Gone
                                                            : ViewStates.Visible;
                                                }
                                            }

                                            SetText(val, BufferType.Normal);
                                        });
                                    }

                                    return null;
                                }
                            });
                            break;
                        }
                    }

                    #region Font style

                    // Font style is reapplied only when a Typeface is set and its style differs;
                    // with no Typeface nothing changes.
                    this.SetBinding("FontStyle", new Binding
                    {
                        Source = _viewModel,
                        Path = NameReaderExtensions.GetName<CardFieldViewModel>(_viewModel, x => x.FontStyle),
                        SourceValue = () => _viewModel.FontStyle,
                        CompareValues = false,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2 && arg1 is TypefaceStyle fontStyle)
                            {
                                if (Typeface != null && Typeface.Style != fontStyle)
                                    SetUiValue(() =>
                                    {
                                        SetTypeface(null, fontStyle);
                                    });
                            }

                            return null;
                        }
                    });

                    #endregion Font style

                    #region HorizontalContentAlignment

                    // In table layout the horizontal gravity is combined with CenterVertical so
                    // the text stays centred in the cell height.
                    this.SetBinding("HorizontalContentAlignment", new Binding
                    {
                        Source = _viewModel,
                        Path = NameReaderExtensions.GetName<CardFieldViewModel>(_viewModel, x => x.HorizontalContentAlignment),
                        SourceValue = () => _viewModel.HorizontalContentAlignment,
                        CompareValues = false,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2 && arg1 is GravityFlags gravity)
                            {
                                if (_isTableLayout)
                                    SetUiValue(() =>
                                    {
                                        Gravity = gravity | GravityFlags.CenterVertical;
                                    });
                                else
                                    SetUiValue(() =>
                                    {
                                        Gravity = gravity;
                                    });
                            }

                            return null;
                        }
                    });

                    #endregion HorizontalContentAlignment

                    #region Color

                    // Text color is set only when its ARGB value differs from the current text
                    // color; a null color is ignored.
                    this.SetBinding("TextColor", new Binding
                    {
                        Source = _viewModel,
                        Path = NameReaderExtensions.GetName<CardFieldViewModel>(_viewModel, x => x.TextColor),
                        SourceValue = () => _viewModel.TextColor,
                        CompareValues = false,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2 && arg1 is BrarariaColor textColor)
                            {
                                if (textColor != null && textColor.ArgbInt != CurrentTextColor)
                                    SetUiValue(() =>
                                    {
                                        SetTextColor(new Color(textColor.ArgbInt));
                                    });
                            }

                            return null;
                        }
                    });

                    #endregion Color

                    #region FontSize

                    // Font size arrives as a percentage and is converted as in the constructor.
                    this.SetBinding("FontSize", new Binding
                    {
                        Source = _viewModel,
                        Path = NameReaderExtensions.GetName<CardFieldViewModel>(_viewModel, x => x.FontSize),
                        SourceValue = () => _viewModel.FontSize,
                        CompareValues = false,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2 && arg1 is int)
                            {
                                var fontSize = (int)arg1;
                                var textSize = AndroidHelper.CalculateFontSize(fontSize, AndroidHelper.DefaultListControlTextSize, _isTableLayout);
                                // Differences up to 1 pixel are ignored: current 30.4 and new 31
                                // give 0.6, so nothing is set.
                                if (Math.Abs(TextSize - textSize) > 1)
                                    SetUiValue(() =>
                                    {
                                        SetTextSize(ComplexUnitType.Px, textSize);
                                    });
                            }

                            return null;
                        }
                    });

                    #endregion FontSize

                    #region BackgroundColor

                    // Reads BackgroundColor from the model, not from the pushed value, so
                    // DrawBorder can trigger it too.
                    this.SetBinding("BackgroundColor", new Binding
                    {
                        Source = _viewModel,
                        Path = NameReaderExtensions.GetName<CardFieldViewModel>(_viewModel, x => x.BackgroundColor),
                        SourceValue = () => _viewModel.BackgroundColor,
                        CompareValues = false,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2)
                            {
                                // A null or fallback color means transparent.
                                var hasBackgroundColor = _viewModel.BackgroundColor != null && !_viewModel.BackgroundColor.IsFallback;
                                var backgroundColor = hasBackgroundColor ? new Color(_viewModel.BackgroundColor.ArgbInt) : Color.Transparent;
                                if (hasBackgroundColor)
                                {
                                    // Hide background color the same as the list body background color
                                    if (_viewModel.ParentViewModel is ListPageRowViewModel rowViewModel && rowViewModel.ParentViewModel is ListPageViewModel list && list.BodyBackgroundColor != null)
                                    {
                                        // A color equal to the list body color is also made
                                        // transparent.
                                        if (list.BodyBackgroundColor.Equals(_viewModel.BackgroundColor))
                                            backgroundColor = Color.Transparent;
                                    }
                                }

                                // With a border, a drawable is built from the background color and
                                // the field border color; without one, only the plain color is
                                // set.
                                if (_viewModel.DrawBorder)
                                {
                                    var borderColor = _viewModel.BodyFieldBorderColor.ArgbInt;
                                    SetUiValue(() =>
                                    {
                                        if (_isTableLayout && Parent is LinearLayout linearLayout)
                                        {
                                            // In table layout the parent cell carries the
                                            // background so it fills the whole cell.
                                            linearLayout.Background = AndroidHelper.BuildFocusBorder((int)@backgroundColor, borderColor);
                                        }
                                        else
                                        {
                                            Background = AndroidHelper.BuildFocusBorder((int)@backgroundColor, borderColor);
                                        }
                                    });
                                }
                                else
                                {
                                    SetUiValue(() =>
                                    {
                                        if (_isTableLayout && Parent is LinearLayout linearLayout)
                                        {
                                            linearLayout.SetBackgroundColor(backgroundColor);
                                        }
                                        else
                                        {
                                            SetBackgroundColor(backgroundColor);
                                        }
                                    });
                                }
                            }

                            return null;
                        }
                    });

                    #endregion BackgroundColor

                    #region DrawBorder

                    // Does not read an initial value; a later change re-raises BackgroundColor so
                    // the background binding rebuilds with or without border.
                    this.SetBinding("DrawBorder", new Binding
                    {
                        Source = _viewModel,
                        Path = NameReaderExtensions.GetName<CardFieldViewModel>(_viewModel, x => x.DrawBorder),
                        SourceValue = () => _viewModel.DrawBorder,
                        CompareValues = false,
                        ReadInitValue = false,
                        UIValue = (arg1, arg2) =>
                        {
                            if (arg2 && arg1 is bool)
                            {
                                _viewModel?.NotifyPropertyChanged("BackgroundColor");
                            }

                            return null;
                        }
                    });

                    #endregion DrawBorder

                    #region FocusWorkaround

                    if (_isTableLayout)
                    {
                        // Table layout only: when the field gains focus, the list page is asked to
                        // scroll the control with this field name into view; losing focus does
                        // nothing.
                        this.SetBinding(nameof(CardFieldViewModel.HasFocus), new Binding
                        {
                            Source = _viewModel,
                            Path = NameReaderExtensions.GetName<CardFieldViewModel>(_viewModel, x => x.HasFocus),
                            SourceValue = () => _viewModel.HasFocus,
                            CompareValues = false,
                            ReadInitValue = false,
                            UIValue = (arg1, arg2) =>
                        {
                            if (arg2 && arg1 is bool)
                            {
                                var hasFocus = (bool)arg1;
                                if (hasFocus)
                                {
                                    SetUiValue(() =>
                                    {
                                        // Resolved inside the UI action, so it uses the model
                                        // current when the action runs.
                                        var listPageViewModel = (_viewModel.ParentViewModel as ListPageRowViewModel)?.ParentViewModel as ListPageViewModel;
                                        listPageViewModel?.SetScrollControlToVisible(new FocusedListPageControl{FieldName = _fieldName});
                                    });
                                }
                            }

                            return null;
                        }
                        });
                    }

                    #endregion FocusWorkaround

                    // Queued after the bindings, so click handling and visibility are applied in
                    // the same flush as the values.
                    SetUiValue(SetClickListener);
                    SetUiValue(ShowView);

                    // Cleared before the delegate runs, so later changes are posted straight to
                    // the UI thread.
                    _useCollectSetValueActionOnInit = false;
                    // If delegateInitProperties is null, the queued actions stay in the list.
                    delegateInitProperties?.Invoke(() =>
                    {
                        lock (_actionToRunOnUiThread)
                            try
                            {
                                // Runs the queue in order and stops at the first action that
                                // returns true, which happens once the model is gone or the row is
                                // no longer visible; the finally block clears the list even when
                                // an action throws.
                                foreach (var action in _actionToRunOnUiThread)
                                    if (action())
                                        break;
                            }
                            finally
                            {
                                _actionToRunOnUiThread.Clear();
                            }
                    });
                    break;
                }
            }
        }

        /// <summary>
        /// Runs a view change on the UI thread, or queues it while binding; the change runs only if
        /// the row is still visible.
        /// </summary>
        public void SetUiValue(Action setValueAction)
        {
            // Without a model nothing is queued or posted.
            if (_viewModel == null)
                return;
            // Wrapper that checks again when it runs, since the model or the visible rows can
            // change before then.
            bool SetValueAction()
            {
                if (_viewModel == null)
                    return true;
                // A row whose Position is not a key of VisibleRows gets this view hidden, and the
                // change is skipped.
                if (_viewModel.ParentViewModel is ListPageRowViewModel rowViewModel && rowViewModel.ParentViewModel is ListPageViewModel listPageViewModel && listPageViewModel.VisibleRows.ContainsKey(rowViewModel.Position) == false)
                {
                    HideView();
                    return true;
                }
                setValueAction();
                return false;
            }

            if (_useCollectSetValueActionOnInit)
            {
                lock (_actionToRunOnUiThread)
                    _actionToRunOnUiThread.Add(SetValueAction);
            }
            else
            {
                // After binding, each change is posted separately and its return value is not
                // used.
                ThreadingUtil.RunOnUiThread(() =>
                {
                    SetValueAction();
                });
            }
        }

        /// <summary>
        /// Invisible keeps the layout space. In table layout the parent LinearLayout cell is
        /// hidden; otherwise the view itself is.
        /// </summary>
        public void HideView()
        {
            if (_isTableLayout)
            {
                if (Parent is LinearLayout linearLayout)
                {
                    linearLayout.Visibility = ViewStates.Invisible;
                    return;
                }
            }

            Visibility = ViewStates.Invisible;
        }

        /// <summary>
        /// Mirror of HideView: the parent cell in table layout, otherwise the view itself.
        /// </summary>
        public void ShowView()
        {
            if (_isTableLayout)
            {
                if (Parent is LinearLayout linearLayout)
                {
                    linearLayout.Visibility = ViewStates.Visible;
                    return;
                }
            }

            Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Handlers are removed first, so repeated binds never attach them twice and a view that is
        /// no longer clickable loses them.
        /// </summary>
        private void SetClickListener()
        {
            Click -= OnClick;
            LongClick -= OnLongClick;

            // Clickable when editing is allowed and the model is enabled, or when the field has a
            // click action code.
            var clickable = _allowEditMode && _viewModel != null && _viewModel.IsEnabled;
            if (!clickable)
            {
                clickable = !string.IsNullOrEmpty(_field.ClickActionCode);
            }

            if (!clickable)
                return;

            Click += OnClick;
            // Long press is attached only when the list page enables holding click events.
            if (_viewModel?.ParentViewModel is ListPageRowViewModel listPageRowViewModel &&
                listPageRowViewModel.ParentViewModel is ListPageViewModel listPageViewModel &&
                listPageViewModel.HoldingClickEventEnabled)
            {
                LongClick += OnLongClick;
            }
        }

        /// <summary>
        /// Forwards a long press to the row's RowLongPress; does nothing when the model's parent is
        /// not a list row.
        /// </summary>
        private void OnLongClick(object sender, LongClickEventArgs e)
        {
            if (!(_viewModel?.ParentViewModel is ListPageRowViewModel listPageRowViewModel))
                return;
            listPageRowViewModel?.RowLongPress();
        }

        private void OnClick(object sender, EventArgs e)
        {
            // In edit mode a click on an enabled field gives it focus, which in table layout also
            // scrolls it into view.
            if (_allowEditMode && _viewModel != null && _viewModel.IsEnabled)
            {
                _viewModel.HasFocus = true;
            }

            // The click command runs with the field's click action code, only if it can execute
            // with a null parameter.
            if (_viewModel is CardFieldViewModel cardFieldViewModel && cardFieldViewModel.ClickCommand.CanExecute(null))
            {
                cardFieldViewModel.ClickCommand.Execute(_field.ClickActionCode);
            }
        }

        /// <summary>
        /// Hides the view, drops every registration on the model including "DataIsUpToDate", and
        /// detaches both click handlers.
        /// </summary>
        public void UnbindProperties()
        {
            HideView();
            _viewModel?.UnRegisterAllProperties();
            Click -= OnClick;
            LongClick -= OnLongClick;
        }

        public string FieldName()
        {
            return _fieldName;
        }

        /// <summary>
        /// Applies from the next text update on; 0 turns truncation off.
        /// </summary>
        public void SetParentSize(int size)
        {
            _parentSize = size;
        }
    }
}
