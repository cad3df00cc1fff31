/*
 * Shows a bound button's icon in a list row and forwards taps to the view model's click command.
 * BindProperties swaps in a new CardButtonViewModel and registers bindings for the icon, the
 * background colour and, in table layout, focus. Each binding sends its UI change through
 * SetUiValue. While BindProperties runs, SetUiValue only queues changes, and the queue is handed
 * to the caller as one batch through delegateInitProperties. Later changes are posted to the UI
 * thread one by one. Each queued or posted change first checks that the view model is still bound
 * and that its row is still among the list's visible rows, and hides the view otherwise.
 */
using Android.Content;
using EldeNo.Dal.Page;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo.ImportedCode;
using EldeNo;
using EldeNo.Tools;
using Android.Widget;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;
using Brararia.AndroidApp.Extensions.Binding;

namespace Brararia.AndroidApp.ViewLayer.ListPage.SubControls
{
    public class ListImageButtonView : ImageView, IListControl
    {
        private readonly string _fieldName;
        private readonly DalItem _dalItem;
        private CardButtonViewModel? _viewModel;
        private readonly bool _isTableLayout;

        /// <summary>
        /// True only while BindProperties registers bindings. In that time SetUiValue adds to
        /// _actionToRunOnUiThread instead of posting to the UI thread.
        /// </summary>
        private bool _useCollectSetValueActionOnInit = false;
        /// <summary>
        /// Queued UI changes, where each returns true when the batch must stop. The list itself is
        /// locked both while adding and while draining.
        /// </summary>
        private readonly List<Func<bool>> _actionToRunOnUiThread = [];

        public ListImageButtonView(Context context, DalItem dalItem, bool isTableLayout) : base(context)
        {
            _dalItem = dalItem;
            _fieldName = dalItem.FieldName;
            _isTableLayout = isTableLayout;

            // Table layout gets vertical grid padding; otherwise all padding is cleared to zero.
            if (isTableLayout)
                SetPadding(0, AndroidHelper.DefaultGrid_0_2_5, 0, AndroidHelper.DefaultGrid_0_2_5);
            else
                SetPadding(0, 0, 0, 0);

            // The handler is attached only when the item defines an action code, so items without
            // one never reach the command.
            if (!string.IsNullOrEmpty(_dalItem.ClickActionCode))
                Click += OnClick;
        }

        private void OnClick(object? sender, EventArgs e)
        {
            // Nothing happens before a CardButtonViewModel is bound. CanExecute is asked with
            // null, and Execute receives the item's action code.
            if (_viewModel?.ClickCommand != null && _viewModel.ClickCommand.CanExecute(null))
                _viewModel.ClickCommand.Execute(_dalItem.ClickActionCode);
        }

        public string FieldName()
        {
            return _fieldName;
        }

        public void HideView()
        {
            Visibility = ViewStates.Invisible;
        }

        public void ShowView()
        {
            Visibility = ViewStates.Visible;
        }

        public void BindProperties(CardItemViewModel viewModel, Action<Action>? delegateInitProperties)
        {
            // Set first, so every SetUiValue triggered while the bindings are being registered is
            // queued rather than posted.
            _useCollectSetValueActionOnInit = true;
            // Drops the previous view model's registrations except DataIsUpToDate, which
            // ListOnlineFieldIndicator registers and removes on its own.
            _viewModel?.UnRegisterAllPropertiesExcept(nameof(CardItemViewModel.DataIsUpToDate));

            // Any other view model type binds nothing in this call.
            if (viewModel is CardButtonViewModel cardButton)
            {
                _viewModel = cardButton;

                this.SetBinding(
                    nameof(CardButtonViewModel.Icon),
                    new Binding
                    {
                        Source = _viewModel,
                        Path = _viewModel.GetName(x => x.Icon),
                        SourceValue = () => _viewModel.Icon,
                        CompareValues = false,
                        UIValue = (value, changed) =>
                        {
                            // Only changed values repaint the icon.
                            if (!changed)
                                return null;

                            if (value is string valueIcon)
                            {
                                // The drawable is built here at AndroidHelper.Grid_1_5 in the view
                                // model's icon colour. Only setting it on the view is deferred
                                // through SetUiValue.
                                var iconDrawable = AndroidHelper.GetIconDrawable(Context!, new BrarariaIcon(valueIcon, AndroidHelper.Grid_1_5, _viewModel.IconColor), PlatformVariables.ForegroundColor);
                                SetUiValue(() => SetImageDrawable(iconDrawable));
                            }
                            return null;
                        }
                    });

                this.SetBinding(
                    nameof(CardButtonViewModel.BackgroundColor),
                    new Binding
                    {
                        Source = _viewModel,
                        Path = _viewModel.GetName(x => x.BackgroundColor),
                        SourceValue = () => _viewModel.BackgroundColor,
                        CompareValues = false,
                        UIValue = (value, changed) =>
                        {
                            if (!changed)
                                return null;

                            // A null or fallback colour becomes transparent, so the previous
                            // colour is overwritten rather than kept.
                            var isValidColor = _viewModel.BackgroundColor != null && _viewModel.BackgroundColor.IsFallback == false;
                            var backgroundColor = isValidColor ? new Color(_viewModel.BackgroundColor!.ArgbInt) : Color.Transparent;

                            SetUiValue(() =>
                            {
                                // In table layout the parent LinearLayout is tinted rather than
                                // only this image view.
                                if (_isTableLayout && Parent is LinearLayout linearLayout)
                                    linearLayout.SetBackgroundColor(backgroundColor);
                                else
                                    SetBackgroundColor(backgroundColor);
                            });

                            return null;
                        }
                    });

                // Focus tracking is bound only for table layout.
                if (_isTableLayout)
                {
                    this.SetBinding(
                       nameof(HasFocus),
                       new Binding
                       {
                           Source = _viewModel,
                           Path = _viewModel.GetName(x => x.HasFocus),
                           SourceValue = () => _viewModel.HasFocus,
                           CompareValues = false,
                           ReadInitValue = false,
                           UIValue = (value1, change) =>
                                    {
                                        // Only a change to true reacts; losing focus does nothing.
                                        if (change && value1 is bool value && value)
                                        {
                                            SetUiValue(() =>
                                            {
                                                // Asks the list page to scroll this field into view,
                                                // which works only when the view model sits in a row
                                                // that in turn sits in a ListPageViewModel.
                                                if (_viewModel.ParentViewModel is ListPageRowViewModel rowViewModel && rowViewModel.ParentViewModel is ListPageViewModel viewModel)
                                                    viewModel.SetScrollControlToVisible(new FocusedListPageControl() { FieldName = _fieldName });
                                            });

                                            return null;
                                        }

                                        return null;
                                    }
                       });
                }

                // Queued after the binding setters, so in the batch it runs only if none of them
                // stopped the loop. A row that is no longer visible therefore stays hidden.
                SetUiValue(ShowView);

                //alle collected Setvalues ausführen
                _useCollectSetValueActionOnInit = false;
                // The caller decides when and where the batch runs. It runs the queued actions in
                // order, stops at the first one that returns true, and empties the list in finally
                // even if an action throws.
                delegateInitProperties?.Invoke(new Action(() =>
                {
                    lock (_actionToRunOnUiThread)
                    {
                        try
                        {
                            foreach (var registeredAction in _actionToRunOnUiThread)
                            {
                                if (registeredAction())
                                    break;
                            }
                        }
                        finally
                        {
                            _actionToRunOnUiThread.Clear();
                        }
                    }
                }));
            }
        }

        public void SetUiValue(Action setValueAction)
        {
            if (_viewModel == null)
                return;

            // In collecting mode the wrapped action waits for the batch. Otherwise it is posted to
            // the UI thread at once, and its stop result is ignored.
            if (_useCollectSetValueActionOnInit)
            {
                lock (_actionToRunOnUiThread)
                {
                    _actionToRunOnUiThread.Add(RunSetValueAction);
                }
            }
            else
            {
                ThreadingUtil.RunOnUiThread(() => RunSetValueAction());
            }

            // Runs later than the call, so it rechecks state at that time. It returns true (stop)
            // when the control is unbound, or when the row's Position is not a key of VisibleRows;
            // in that case the view is hidden and the change is skipped.
            bool RunSetValueAction()
            {
                if (_viewModel == null)
                    return true;

                if (_viewModel.ParentViewModel is ListPageRowViewModel listRow && listRow.ParentViewModel is ListPageViewModel listViewModel && !listViewModel.VisibleRows.ContainsKey(listRow.Position))
                {
                    HideView();
                    return true;
                }

                setValueAction();
                return false;
            }
        }

        public void UnbindProperties()
        {
            // Clearing _viewModel makes later SetUiValue calls return at once. Changes already
            // queued or posted also return without touching the view.
            HideView();
            _viewModel?.UnRegisterAllProperties();
            _viewModel = null;
        }
    }
}
