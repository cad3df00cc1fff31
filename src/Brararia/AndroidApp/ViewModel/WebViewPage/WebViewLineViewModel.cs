/*
 * View model for one line on a web view page. Every item model on the line must be a
 * CardWebViewModel; each becomes a CardWebViewViewModel whose Subscriptions are chained into the
 * line. The parent tab is assigned after construction by WebViewTabViewModel.
 */
using System;
using System.Collections.Generic;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo.Model.Card.CardItems;
using EldeNo.Model.WebView;

namespace Brararia.AndroidApp.ViewModel.WebViewPage
{
    public class WebViewLineViewModel : AndroidBaseViewModel
    {
        readonly WebViewPageLineModel _model;
        public WebViewTabViewModel ParentViewModel;
        public readonly List<CardItemViewModel> PageItems = new();

        public WebViewLineViewModel(WebViewPageLineModel model) : base(model)
        {
            _model = model;

            foreach (var item in model.ItemModels)
            {
                var itemVm = GetDefaultViewModel(item);
                PageItems.Add(itemVm);
                itemVm.Subscriptions.BindToParentHandler(Subscriptions);
            }
        }

        public bool IsVisible => _model.IsVisible.Get();

        /// <summary>
        /// Only CardWebViewModel items are accepted. Any other item type throws, which stops the
        /// whole line and therefore the page from being built.
        /// </summary>
        public static CardItemViewModel GetDefaultViewModel(CardItemModel model)
        {
            if (model is CardWebViewModel webViewCardItemModel)
            {
                return new CardWebViewViewModel(webViewCardItemModel);
            }

            throw new Exception("Failed to translate Model to ViewModel");
        }

        protected override void Unsubscribe()
        {
            base.Unsubscribe();
            // Runs after the base unsubscribe, and also drops every property registration this
            // line holds.
            this.UnRegisterAllProperties();
        }
    }
}
