/*
 * Displays a picture held by a CardPictureViewModel in a list row. Picture bytes arriving through
 * PictureValue start a background UpdateBitmap call sized by the layout, while the Bitmap binding
 * is what puts an image, or nothing, onto the view. In table layout a focus binding also asks the
 * list page to scroll this field into view. UI changes made during BindProperties are queued and
 * handed to the caller as one batch. Later changes are posted to the UI thread, and each one
 * checks that its row is still visible before it is applied.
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
using Android.Graphics.Drawables;
using Android.Graphics;
using Android.Views;
using Java.Nio;
using Brararia.AndroidApp.Extensions.Binding;

namespace Brararia.AndroidApp.ViewLayer.ListPage.SubControls
{
    public class ListImageView : ImageView, IListControl
    {
        private readonly string _fieldName;
        private readonly DalItem _dalItem;
        private CardPictureViewModel? _viewModel;
        private readonly bool _isTableLayout;

        private bool _useCollectSetValueActionOnInit = false;
        private readonly List<Func<bool>> _actionToRunOnUiThread = [];

        public ListImageView(Context context, DalItem dalItem, bool isTableLayout) : base(context)
        {
            _dalItem = dalItem;
            _isTableLayout = isTableLayout;
            _fieldName = dalItem.FieldName;
            // FitStart keeps the aspect ratio and aligns the image to the start edge.
            SetScaleType(ScaleType.FitStart);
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
            // Set before binding so that every change triggered during registration is collected.
            // The old model keeps only its DataIsUpToDate registration, which the indicator
            // control handles itself.
            _useCollectSetValueActionOnInit = true;
            _viewModel?.UnRegisterAllPropertiesExcept(nameof(CardItemViewModel.DataIsUpToDate));

            // Any other view model type returns before anything is bound.
            if (viewModel is not CardPictureViewModel cardViewModel)
                return;

            _viewModel = cardViewModel;

            // Configured with ReadInitValue off and FireOnlyPropertyChange on. The callback reads
            // _viewModel.Bitmap itself instead of the passed value.
            this.SetBinding(
                nameof(Bitmap),
                new Binding()
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.Bitmap),
                    SourceValue = () => _viewModel.Bitmap,
                    CompareValues = false,
                    FireOnlyPropertyChange = true,
                    ReadInitValue = false,
                    UIValue = (value, change) =>
                                {
                                    if (change)
                                    {
                                        var bitmap = _viewModel.Bitmap;
                                        // A null bitmap clears the image instead of leaving the
                                        // previous picture on the view.
                                        if (bitmap != null)
                                        {
                                            SetUiValue(() => SetImageDrawable(new BitmapDrawable(Context!.Resources, bitmap)));
                                        }
                                        else
                                        {
                                            SetUiValue(() => SetImageDrawable(null));
                                        }
                                    }
                                    return null;
                                }
                });

            this.SetBinding(
                nameof(CardPictureViewModel.PictureValue),
                new Binding()
                {
                    Source = _viewModel,
                    Path = _viewModel.GetName(x => x.PictureValue),
                    SourceValue = () => _viewModel.PictureValue,
                    CompareValues = false,
                    UIValue = (value1, change) =>
                    {
                        if (change)
                        {
                            // A non-array value, or one with fewer than two bytes, counts as no
                            // picture. For example, an empty or one-byte array clears the image at
                            // once.
                            if (value1 is byte[] value && value.Length > 1)
                            {
                                // Runs via TaskUtil.Run off the calling thread. Table layout
                                // passes 0 for both limits; otherwise the item's ImageMaxWidth and
                                // ImageMaxHeight are used. The null-conditional call covers an
                                // unbind that happens before the task starts. This call does not
                                // set the view itself.
                                TaskUtil.Run(() => _viewModel?.UpdateBitmap(true, _isTableLayout ? 0 : _dalItem.ImageMaxWidth, _isTableLayout ? 0 : _dalItem.ImageMaxHeight));
                            }
                            else
                            {
                                SetUiValue(() => SetImageDrawable(null));
                            }
                        }
                        return null;
                    }
                });

            // Focus tracking exists only in table layout.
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
                                    // Reacts only when focus changes to true.
                                    if (change && value1 is bool value && value)
                                    {
                                        SetUiValue(() =>
                                        {
                                            // Scrolls only when both parent links resolve to a row
                                            // and a list page view model.
                                            if (_viewModel.ParentViewModel is ListPageRowViewModel rowViewModel && rowViewModel.ParentViewModel is ListPageViewModel viewModel)
                                                viewModel.SetScrollControlToVisible(new FocusedListPageControl() { FieldName = _fieldName });
                                        });

                                        return null;
                                    }

                                    return null;
                                }
                   });
            }

            // Queued last, so the view becomes visible only if no earlier queued change stopped
            // the batch on an invisible row.
            SetUiValue(ShowView);

            //alle collected Setvalues ausführen
            _useCollectSetValueActionOnInit = false;
            // The batch runs queued actions in order and stops at the first true result. The list
            // is cleared in finally, so a throwing action cannot leave stale entries behind.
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

        public void SetUiValue(Action setValueAction)
        {
            if (_viewModel == null)
                return;

            // During BindProperties the action is queued for the batch; otherwise it is posted to
            // the UI thread and its result is ignored.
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

            // Checked when it actually runs: an unbound control, or a row Position missing from
            // VisibleRows, stops the change and, in the second case, hides the view.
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
            // Clearing the view model turns any pending change into a no-op that returns true.
            HideView();
            _viewModel?.UnRegisterAllProperties();
            _viewModel = null;
        }
    }
}
