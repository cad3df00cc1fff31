/*
 * Builds the view models for one card line: each item model on the line goes through
 * CardItemViewFactory, and each resulting item gets this line as its parent. The item's
 * Subscriptions are then chained into the line's own, just as the tab chains each line.
 */
using System.Collections.Generic;
using Brararia.AndroidApp.ViewModel.Card.Items;
using Brararia.AndroidApp.ViewLayer.CardPage;
using EldeNo.Model.Card;
using EldeNo.Model.Card.CardItems;

namespace Brararia.AndroidApp.ViewModel.Card
{
    public class CardLineViewModel : AndroidBaseViewModel
    {
        readonly CardLineModel _model;
        public readonly CardTabViewModel ParentViewModel;
        public readonly List<CardItemViewModel> Items = new List<CardItemViewModel>();

        public CardLineViewModel(CardTabViewModel parentViewModel, CardLineModel model) : base(model)
        {
            _model = model;
            ParentViewModel = parentViewModel;

            foreach (var item in model.ItemModels)
            {
                // When the factory returns null that item is skipped and left out of Items; later
                // items on the line are still added.
                var itemVm = CardItemViewFactory.CreateMatchingViewModel(item);
                if (itemVm == null)
                    continue;

                // The parent link is set before the item is added, so anything that walks Items
                // can already climb back to this line and, through ParentViewModel, to the tab.
                itemVm.ParentViewModel = this;
                Items.Add(itemVm);
                itemVm.Subscriptions.BindToParentHandler(Subscriptions);
            }
        }

        public bool IsVisible => _model.IsVisible.Get();
    }
}
