/*
 * Groups the card items of one layout line and tracks whether the line should show. The
 * constructor builds a model for each layout item and skips items that get none. It makes the line
 * their owner and binds their subscriptions to the line's. The line is visible when at least one
 * item has Sfa.Visible set, and this is rechecked whenever an item raises an IsVisible change
 * while subscribed.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using EldeNo.Dal.Page;
using EldeNo.Model.Card.CardItems;
using EldeNo.Tools;

namespace EldeNo.Model.Card
{
    public class CardLineModel : BaseModel
    {
        public readonly List<CardItemModel> ItemModels;
        public CardTabModel Parent { get; set; }

        public readonly ModelDependencyProperty<bool> IsVisible = new ModelDependencyProperty<bool>(nameof(IsVisible));

        public CardLineModel(CardTabModel parent, DalLine dalLine)
        {
            ItemModels = new List<CardItemModel>();
            foreach (var dalItem in dalLine.DalItems)
            {
                // Items are created for the card page that owns the tab, not for the tab itself.
                var itemModel = CardItemHelper.GetModel(parent.Parent, dalItem);
                if (itemModel != null)
                {
                    itemModel.OwnerModel = this;
                    itemModel.Subscriptions.BindToParentHandler(Subscriptions);
                    ItemModels.Add(itemModel);
                }
            }

            RegisterProperties(IsVisible);

            // Sets the first visibility value before any item handlers are attached.
            UpdateVisibility();
        }

        void ItemModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The trigger is the IsVisible property name, but UpdateVisibility reads Sfa.Visible.
            if (e.PropertyName == nameof(CardItemModel.IsVisible))
            {
                UpdateVisibility();
            }
        }

        /// <summary>
        /// Stops at the first visible item. An empty line, or one with no visible item, gets false.
        /// </summary>
        void UpdateVisibility()
        {
            foreach(var model in ItemModels)
            {
                if (model.Sfa.Visible)
                {
                    IsVisible.Set(true);
                    return;
                }
            }
            IsVisible.Set(false);
        }

        protected override void Subscribe()
        {
            base.Subscribe();

            foreach (var model in ItemModels)
            {
                model.PropertyChanged += ItemModel_PropertyChanged;
            }

            // Recomputes here because item changes made while unsubscribed triggered no update.
            UpdateVisibility();
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();

            foreach (var model in ItemModels)
            {
                model.PropertyChanged -= ItemModel_PropertyChanged;
            }
        }

        /// <summary>
        /// Destroys every item before clearing the list, then drops the parent reference.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            foreach (var model in ItemModels)
                model.Destroy();

            ItemModels.Clear();
            IsVisible.Destroy();

            Parent = null;
        }
    }
}
