/*
 * When a real page finishes loading, defines the JavaScript functions RunScriptOnRecord and
 * Anv_Debug, which forward to the jsBridge object. It then raises a WebViewData change so the
 * view's binding runs the data script on that page.
 */
using Android.Graphics;
using Android.Webkit;
using Brararia.AndroidApp.ViewModel.Card.Items;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CustomWebViewClient : WebViewClient
  {
    private const string ToNativeRunScriptOnRecordFunction = "function RunScriptOnRecord(actionCode, data){jsBridge.RunScriptOnRecord(actionCode,data);};";
    private const string ToNativeDebugFunction = "function Anv_Debug(msg){jsBridge.Anv_Debug(msg);};";
    private readonly CardWebViewViewModel _cardWebViewViewModel;

    public CustomWebViewClient(CardWebViewViewModel cardWebViewViewModel)
    {
      _cardWebViewViewModel = cardWebViewViewModel;
    }

    public override void OnPageFinished(WebView view, string url)
    {
      base.OnPageFinished(view, url);
      // Skips about:blank and partial progress, so the helpers and data script are only sent once
      // a real page has fully loaded.
      if (url != "about:blank")
      {
        if (view.Progress == 100)
        {
          view.EvaluateJavascript(ToNativeRunScriptOnRecordFunction + ToNativeDebugFunction, null);
          _cardWebViewViewModel?.NotifyPropertyChanged(nameof(_cardWebViewViewModel.WebViewData));
        }
      }

    }
  }
}
