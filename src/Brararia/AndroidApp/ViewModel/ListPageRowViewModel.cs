using System.Collections.Generic;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.AlertDialogMenuChooser;
using Brararia.AndroidApp.ViewLayer.CardPage;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage.ListPage;

namespace Brararia.AndroidApp.ViewModel
{
    /// <summary>
    /// One list row: a view model per field of the row, its position and record id, and the
    /// long press.
    /// </summary>
    public class ListPageRowViewModel : AndroidBaseViewModel
    {
        readonly ListPageRowModel2 _model;
        bool _rowModelSubscribed;

        public ListPageViewModel ParentViewModel { get; }

        public readonly List<CardItemViewModel> CardFieldViewModels = new List<CardItemViewModel>();

        public int Position => _model.Position;
        public long RowId => _model.RecordModel.RowId;

        public ListPageRowViewModel(ListPageRowModel2 model, ListPageViewModel parentViewModel) : base(model)
        {
            _model = model;
            ParentViewModel = parentViewModel;

            foreach (var itemModel in model.ItemModels.Values)
            {
                var itemVm = CardItemViewFactory.CreateMatchingViewModel(itemModel);
                if (itemVm == null)
                    continue;

                itemVm.ParentViewModel = this;
                CardFieldViewModels.Add(itemVm);
                itemVm.Subscriptions.BindToParentHandler(Subscriptions);
            }
        }

        /// <summary>
        /// Subscribes the row and its fields while the row is shown. The row model may be shared
        /// by several rows (cache), so it is counted.
        /// </summary>
        public void SetSubscriptions(bool value)
        {
            if (value == _rowModelSubscribed)
                return;

            _rowModelSubscribed = value;
            if (value)
            {
                _model.Subscriptions.SubCounterUp();
                Subscriptions.SetSubscription(true);
            }
            else
            {
                Subscriptions.SetSubscription(false);
                _model.Subscriptions.SubCounterDown();
            }
        }

        /// <summary>
        /// A tap on the row runs the list's short-press script on it.
        /// </summary>
        public void RowShortPress() => _model.ShortClick();

        /// <summary>
        /// Runs the list's long-press script on this row, or opens the row's line menu when the
        /// list has none.
        /// </summary>
        public void RowLongPress()
        {
            var actionCode = _model.ParentListPageModel.LongPressActionCode;
            if (actionCode != PageModel.NoScript)
            {
                _model.RowRunActionClick(actionCode);
                return;
            }

            var activity = NotificationHelper.LastActivity;
            if (activity != null)
                ThreadingUtil.RunOnUiThread(() => new PageLineMenuPresenter(activity, ParentViewModel.PageId, Position).ShowChooser("LISTPAGELINEMENU"));
        }
    }
}
