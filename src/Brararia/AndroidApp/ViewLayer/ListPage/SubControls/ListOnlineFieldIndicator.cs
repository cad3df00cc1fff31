/*
 * Paints a view green when a view model's DataIsUpToDate is true and red when it is false. It
 * accepts any CardItemViewModel and touches only that one property registration, both when
 * rebinding and when unbinding. Colour changes take the same collect-then-batch path as the other
 * list controls. They are queued during BindProperties and posted to the UI thread afterwards. A
 * change is skipped, with the view hidden, when its row is not among the visible rows.
 */
using Android.Content;
using EldeNo.Dal.Page;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using EldeNo.Tools;
using Android.Views;
using Android.Graphics;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.Extensions.Binding;

namespace Brararia.AndroidApp.ViewLayer.ListPage.SubControls
{
    public class ListOnlineFieldIndicator : View, IListControl
    {
        private readonly string _fieldName;
        /// <summary>
        /// Volatile because it is read inside actions posted to the UI thread while other calls
        /// replace or clear it.
        /// </summary>
        private volatile CardItemViewModel? _viewModel;

        private bool _useCollectSetValueActionOnInit = false;
        private readonly List<Func<bool>> _actionToRunOnUiThread = [];

        public ListOnlineFieldIndicator(Context context, DalItem dalItem) : base(context)
        {
            _fieldName = dalItem.FieldName;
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
            // Returns before the collect flag is set or the old registration is dropped, so a null
            // argument leaves the previous binding in place.
            if (viewModel == null)
                return;

            _useCollectSetValueActionOnInit = true;
            // Only the DataIsUpToDate registration of the old view model is removed, the one
            // property the image controls leave registered.
            _viewModel?.UnRegisterSingleProperty(nameof(CardItemViewModel.DataIsUpToDate));

            _viewModel = viewModel;

            this.SetBinding(nameof(CardItemViewModel.DataIsUpToDate),
                new Binding
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.DataIsUpToDate),
                    SourceValue = () => _viewModel.DataIsUpToDate,
                    CompareValues = false,
                    UIValue = (value, change) =>
                     {
                         // Non-bool values are ignored.
                         if (change && value is bool dataIsUpToDate)
                         {
                             SetUiValue(() => SetBackgroundColor(dataIsUpToDate ? Color.Green : Color.Red));
                         }

                         return null;
                     }
                });

            // Queued after the colour setter, so the batch shows the view only if the colour
            // change did not stop it.
            SetUiValue(ShowView);

            //alle collected Setvalues ausführen
            _useCollectSetValueActionOnInit = false;
            // The caller runs this batch: queued actions run in order up to the first true result,
            // and the list is emptied in finally.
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

        public void UnbindProperties()
        {
            HideView();
            // Removes only this field's registration, leaving the other cells in the row bound.
            _viewModel?.UnRegisterSingleProperty(nameof(CardItemViewModel.DataIsUpToDate));
            _viewModel = null;
        }

        public void SetUiValue(Action setValueAction)
        {
            if (_viewModel == null)
                return;

            // Queued while binding; posted to the UI thread otherwise, where the return value is
            // ignored.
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

            // Rechecks state when it runs. An unbound control stops the batch. A row whose
            // Position is missing from VisibleRows gets the indicator hidden instead of
            // recoloured.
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
    }
}
