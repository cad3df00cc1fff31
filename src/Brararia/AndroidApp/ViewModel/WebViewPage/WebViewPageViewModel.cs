/*
 * Builds one WebViewTabViewModel per tab model, keeping only the values in the order the model
 * enumerates them. It then points every item on every line of the tab straight at this page view
 * model and chains the tab's Subscriptions into the page.
 */
using System.Collections.Generic;
using System.Linq;
using EldeNo.Model.WebView;

namespace Brararia.AndroidApp.ViewModel.WebViewPage
{
    public class WebViewPageViewModel : PageViewModel
    {
        readonly WebViewPageModel _model;

        public List<WebViewTabViewModel> Tabs { get; }

        public WebViewPageViewModel(WebViewPageModel model) : base(model)
        {
            _model = model;

            Tabs = new List<WebViewTabViewModel>();
            foreach (var webViewPageTabModel in model.TabModels)
            {
                var tabModel = new WebViewTabViewModel(webViewPageTabModel.Value, this);
                Tabs.Add(tabModel);
                // Items get the page as their parent, not their line as on card pages. This runs
                // after the tab is built, so any parent set earlier is overwritten.
                foreach (var cardItemViewModel in tabModel.CardLines.SelectMany(x => x.PageItems))
                {
                    cardItemViewModel.ParentViewModel = this;
                }
                tabModel.Subscriptions.BindToParentHandler(Subscriptions);
            }
        }
    }
}
