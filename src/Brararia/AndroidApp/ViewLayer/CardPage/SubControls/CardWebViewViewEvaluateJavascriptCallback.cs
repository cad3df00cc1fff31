/*
 * Wraps a .NET action as the IValueCallback that EvaluateJavascript expects, passing each result
 * straight to it; a null action is ignored.
 */
using System;
using Android.Webkit;
using Object = Java.Lang.Object;
namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  //https://stackoverflow.com/questions/5347793/how-to-get-a-result-value-from-the-javascript-in-android
  //https://developer.android.com/reference/android/webkit/ValueCallback
  //https://stackoverflow.com/questions/33645968/android-webview-evaluatejavascript-issue
  public class CardWebViewViewEvaluateJavascriptCallback : Object, IValueCallback
  {
    private readonly Action<Object> _callback;
    public CardWebViewViewEvaluateJavascriptCallback(Action<Object> callback)
    {
      _callback = callback;
    }
    public void OnReceiveValue(Object value)
    {
      _callback?.Invoke(value);
    }
  }
}
