/*
 * Groups the card item models of one web-view line and keeps IsVisible true while at least one
 * item is visible. The constructor builds items from the line's DAL items, skipping those
 * CardItemHelper returns no model for. It chains their subscriptions to this line's handler.
 * Visibility is worked out at construction, again in Subscribe, and whenever an item reports an
 * IsVisible change while subscribed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using EldeNo.Tools;
using EldeNo.Dal.Page;
using EldeNo.Model.Card.CardItems;

#nullable enable

namespace EldeNo.Model.WebView;

public class WebViewPageLineModel : BaseModel
{
    public readonly List<CardItemModel> ItemModels;

    public BaseModel? OwnerModel { get; set; }
    
    public readonly ModelDependencyProperty<bool> IsVisible = new ModelDependencyProperty<bool>(nameof(IsVisible));

    public WebViewPageLineModel(WebViewPageTabModel parent, DalLine dalLine)
    {
        ItemModels = new List<CardItemModel>();
        foreach (DalItem dalItem in dalLine.DalItems)
        {
            CardItemModel? itemModel = CardItemHelper.GetModel(parent.Parent, dalItem);
            if (itemModel != null)
            {
                itemModel.OwnerModel = this;
                // Chaining the item's subscriptions means that subscribing or unsubscribing this
                // line also reaches its items.
                itemModel.Subscriptions.BindToParentHandler(Subscriptions);
                ItemModels.Add(itemModel);
            }
        }
        RegisterProperties(IsVisible);
        
        UpdateVisibility();
    }
    
    private void ItemModel_PropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(IsVisible))
        {
            UpdateVisibility();
        }
    }

    /// <summary>
    /// Stops at the first visible item. For three items where only the second is visible, the loop
    /// sets true on the second and returns. With no items, or none visible, it sets false.
    /// </summary>
    private void UpdateVisibility()
    {
        foreach (CardItemModel itemModel in ItemModels)
        {
            if (itemModel.Sfa.Visible)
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
        foreach (CardItemModel itemModel in ItemModels)
        {
            // Item events are only handled between Subscribe and Unsubscribe, so visibility is
            // recomputed right after hooking in case items changed while unsubscribed.
            itemModel.PropertyChanged += ItemModel_PropertyChanged;
        }

        UpdateVisibility();
    }
    protected override void Unsubscribe()
    {
        base.Unsubscribe();
        foreach (CardItemModel itemModel in ItemModels)
        {
            itemModel.PropertyChanged -= ItemModel_PropertyChanged;
        }
    }
    
    
}
