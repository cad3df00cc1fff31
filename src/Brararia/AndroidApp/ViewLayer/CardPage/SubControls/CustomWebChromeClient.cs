/*
 * Sends every JavaScript console message to the error log, then returns the default handling
 * result.
 */
using Android.Webkit;
using EldeNo;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CustomWebChromeClient : WebChromeClient
  {
    public override bool OnConsoleMessage(ConsoleMessage consoleMessage)
    {
      DebugUtil.LogError($@"CardWebViewView->OnConsoleMessage:{consoleMessage.Message()}");
      return base.OnConsoleMessage(consoleMessage);
    }
  }
}
