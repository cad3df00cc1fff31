/*
 * Shows one web view card as a full page. OnCreate wraps the page model in a WebViewPageViewModel,
 * passes it to Init, then takes the first page item of the first card line of the first tab. Only
 * when that item is a CardWebViewViewModel is a CardWebViewView built and added to RootView. The
 * register and unregister overrides bind and unbind that view, and OnDestroy destroys it
 * explicitly.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.CardPage.SubControls;
using Brararia.AndroidApp.ViewLayer.Presenter;
using Brararia.AndroidApp.ViewModel.Card.Items;
using Brararia.AndroidApp.ViewModel.WebViewPage;
using EldeNo.Model.WebView;
using System.Linq;

namespace Brararia.AndroidApp.ViewLayer.WebViewPage
{
    [Activity(WindowSoftInputMode = SoftInput.StateHidden | SoftInput.AdjustResize)]
    public class WebViewPageActivity : OnlinePageActivity
    {
        WebViewPageViewModel _viewModel;
        CardWebViewViewModel _cardWebViewViewModel;
        CardWebViewView _cardWebViewView;

        public override bool CanZoom => false;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // Stops when the base class cancels creation, so no view model or view is built.
            if (GetCancelOnCreate())
                return;
            // Casting through object makes the compiler accept the conversion; it throws
            // InvalidCastException at run time if PageModel is not a WebViewPageModel.
            _viewModel = new WebViewPageViewModel((WebViewPageModel)(object)PageModel);

            Init(_viewModel);

            if (_viewModel.Tabs.FirstOrDefault()?.CardLines.FirstOrDefault()?.PageItems.FirstOrDefault() is CardWebViewViewModel cardWebViewVM)
                _cardWebViewViewModel = cardWebViewVM;

            // Without a web view item the page keeps only what Init built; the null checks in the
            // bind, unbind and destroy methods cover this case.
            if (_cardWebViewViewModel != null)
                _cardWebViewView = new CardWebViewView(this, true);
            else
                return;

            var lin = new LinearLayout(this);
            // The same value is used for all four margins.
            int pX = AndroidHelper.PxToDp(30);
            lin.AddView(_cardWebViewView.GetView(), CreateLinearLayoutParams(pX, pX, pX, pX));

            RootView.AddView(lin, new ViewGroup.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.MatchParent));
        }

        protected override void OnStop()
        {
            base.OnStop();

            _viewModel.UnRegisterSingleProperty("BackgroundColor");
        }

        protected override void RegisterViewModelsProperties()
        {
            base.RegisterViewModelsProperties();

            _cardWebViewView?.Bind(_cardWebViewViewModel);
        }

        protected override void UnregisterViewModelsProperties()
        {
            base.UnregisterViewModelsProperties();

            _cardWebViewView?.Unbind();
        }

        private LinearLayout.LayoutParams CreateLinearLayoutParams(int marginLeft, int marginTop, int marginRight, int marginBottom)
        {
            var result = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.MatchParent, LinearLayout.LayoutParams.MatchParent);
            result.SetMargins(marginLeft, marginTop, marginRight, marginBottom);
            return result;
        }

        protected override void OnDestroy()
        {
            // The web view is released before the base teardown runs.
            if (_cardWebViewView != null)
                _cardWebViewView.DestroyExplicit();
            base.OnDestroy();
        }
    }
}
