using Android.Webkit;
using Java.Interop;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
    /// <summary>
    /// The object JavaScript reaches as "jsBridge": RunScriptOnRecord and Anv_Debug go to the web
    /// view's item.
    /// </summary>
    public class JsBridge : Java.Lang.Object
    {
        readonly CardWebViewView _webViewView;

        public JsBridge(CardWebViewView webViewView)
        {
            _webViewView = webViewView;
        }

        [JavascriptInterface]
        [Export("RunScriptOnRecord")]
        public void RunScriptOnRecord(string actionCode, string data)
        {
            _webViewView.RunScriptOnRecordInvokeAction(actionCode, data);
        }

        [JavascriptInterface]
        [Export("Anv_Debug")]
        public void Anv_Debug(string msg)
        {
            _webViewView.AnvDebugInvokeAction(msg);
        }
    }
}
