/*
 * View model for one tab of a web view page. It passes the title and index through to the model
 * and builds a WebViewLineViewModel for each line model, chaining each line's Subscriptions into
 * the tab.
 */
using EldeNo.Model.WebView;
using System.Collections.Generic;

namespace Brararia.AndroidApp.ViewModel.WebViewPage
{
    public class WebViewTabViewModel : AndroidBaseViewModel
    {
        public WebViewPageViewModel ParentViewModel;
        readonly WebViewPageTabModel _model;

        public string TabTitle => _model.TabTitle.Get();
        public int TabIndex => _model.TabIndex;

        public readonly List<WebViewLineViewModel> CardLines = new List<WebViewLineViewModel>();

        public WebViewTabViewModel(WebViewPageTabModel model, WebViewPageViewModel parentViewModel) : base(model)
        {
            _model = model;
            ParentViewModel = parentViewModel;

            foreach (var webViewPageLineModel in model.CardLineModels)
            {
                // The object initializer assigns ParentViewModel only after the line constructor
                // returns, so it is still null while that constructor runs.
                var lineModel = new WebViewLineViewModel(webViewPageLineModel) { ParentViewModel = this };
                CardLines.Add(lineModel);
                lineModel.Subscriptions.BindToParentHandler(Subscriptions);
            }
        }
    }
}
