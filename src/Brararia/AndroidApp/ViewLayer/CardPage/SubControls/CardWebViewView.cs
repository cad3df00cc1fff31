/*
 * Shows card HTML content in a web view. The web view sits either inside a nested scroll view with
 * a bound height or on its own for fullscreen presentation. Bind sets up the view model bindings:
 * HtmlFilePath loads the page. CustomWebViewClient injects the JavaScript helper functions once
 * loading ends and then raises a WebViewData change. The WebViewData binding applies zoom and runs
 * the data as script. The page reaches native code through the object registered as jsBridge,
 * which is built with this view. DestroyExplicit tears the web view down and must come last.
 */
using System;
using System.Text;
using System.Linq.Expressions;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Brararia.AndroidApp.ViewModel.Card.Items;
using EldeNo;
using AndroidX.Core.Widget;
using Brararia.AndroidApp.Extensions.Binding;
using Brararia.AndroidApp.Helper;
using Java.Lang;
using EldeNo.Tools;
using Object = Java.Lang.Object;

namespace Brararia.AndroidApp.ViewLayer.CardPage.SubControls
{
  public class CardWebViewView : CardItemView
  {

    /// <summary>
    /// In fullscreen mode this is the root returned by GetView; otherwise it is the only child of
    /// _scrollView.
    /// </summary>
    private readonly CustomWebView _webView;

    private readonly NestedScrollView _scrollView;

    /// <summary>
    /// Null until Bind receives a CardWebViewViewModel; the bindings, RunScriptOnRecordInvokeAction
    /// and AnvDebugInvokeAction all read it.
    /// </summary>
    private CardWebViewViewModel _cardWebViewViewModel;
    
    private readonly bool _isFullscreenPresentation;

    private readonly Context _context;

    /// <summary>
    /// When exactly 1, the height binding makes the scroll view fill its parent instead of
    /// computing a height.
    /// </summary>
    private readonly int _tabChildrenCount;


    public CardWebViewView(Context context, bool isFullscreenPresentation = false, int tabChildrenCount = 0)
    {

      _context = context;
      _tabChildrenCount = tabChildrenCount;
      _scrollView = new NestedScrollView(context);
      _isFullscreenPresentation = isFullscreenPresentation;
      
      _webView = new CustomWebView(context);
      _webView.SetBackgroundColor(Color.White);
      _webView.Settings.JavaScriptEnabled = true;

      _webView.FocusableInTouchMode = true;
      _webView.Settings.SetSupportZoom(true);
      _webView.Settings.BuiltInZoomControls = true;
      _webView.Settings.DisplayZoomControls = false;


      // Only the wrapped layout goes through InitItemViews; in fullscreen the bare web view is
      // never added to _scrollView.
      if (isFullscreenPresentation == false)
      {
        _scrollView.AddView(_webView, new ViewGroup.LayoutParams(
          ViewGroup.LayoutParams.MatchParent,
          ViewGroup.LayoutParams.MatchParent));//Initialize a parent of the webview
        InitItemViews(_scrollView, null);
      }

    }


    public override View GetView()
    {
      if (_isFullscreenPresentation == true)
      {
        return _webView;
      }
      return _scrollView;
    }


    public override void Bind(CardItemViewModel itemViewModel, bool isPresentedInEditList = false)
    {
      base.Bind(itemViewModel, false);
      // Any other view model type stops here after the base binding, so no web bindings are set
      // and a previously bound view model stays in place.
      if (itemViewModel is CardWebViewViewModel cardWebViewViewModel == false)
      {
        return;
      }
      _cardWebViewViewModel = cardWebViewViewModel;
      // Each Bind installs a fresh client, bridge and chrome client, so the injected helpers and
      // console logging follow the newly bound view model.
      _webView.SetWebViewClient(new CustomWebViewClient(_cardWebViewViewModel));
      _webView.AddJavascriptInterface(new JsBridge(this), "jsBridge");
      _webView.SetWebChromeClient(new CustomWebChromeClient());

      _webView.Settings.AllowContentAccess = true;
      _webView.Settings.AllowFileAccess = true;

      _webView.SetBinding("HtmlFilePath", new Extensions.Binding.Binding
      {
        Source = _cardWebViewViewModel,
        Path = _cardWebViewViewModel.GetName(x => x.HtmlFilePath),
        SourceValue = () => _cardWebViewViewModel.HtmlFilePath,
        CompareValues = false,
        UIValue = (arg1, arg2) =>
        {
          if (arg2)
          {
            // Loads only when the second argument is true; a non-string value, null included,
            // clears the page to about:blank.
            SetUiValue(() =>
            {
              if (arg1 is string filePath)
              {
                _webView.LoadUrl("file:///" + Android.Net.Uri.Parse(filePath)?.Path);
              }
              else
              {
                _webView.LoadUrl("about:blank");
              }
            });
          }
          return null;
        }
      });

      // ReadInitValue is false, so nothing runs at bind time; it fires on later property changes,
      // such as the one CustomWebViewClient raises after a page finishes.
      _webView.SetBinding("WebViewData", new Extensions.Binding.Binding
      {
        Source = _cardWebViewViewModel,
        Path = _cardWebViewViewModel.GetName(x => x.WebViewData),
        SourceValue = () => _cardWebViewViewModel.WebViewData,
        CompareValues = false,
        ReadInitValue = false,
        UIValue = (arg1, arg2) =>
        {
          SetUiValue(() =>
          {
            if (arg2)
            {
              if (arg1 is byte[] data)
              {
                if (data.Length > 0)
                {
                  var url = _webView.Url;
                  // A null Url makes the comparison null rather than false, so the script is
                  // skipped both before any load and while about:blank is shown.
                  if (url?.Contains("about:blank") == false)
                  {
                    var extraZoomValue = 20;//The base size of the javascript document seems to be a little smaller, that's why more needs to be added to get a good zoom 
                    // Example: with GlobalZoomFactor 100, zoomVal is 120, giving "120%" and
                    // "1.2em"; the invariant culture keeps the decimal point a dot for JavaScript.
                    var zoomVal = App.GlobalZoomFactor + extraZoomValue;
                    var jsFontSizeValue = (zoomVal / 100f).ToString(System.Globalization.CultureInfo.InvariantCulture);
                    var webViewJsZoomAndTextSize = $"document.body.style.zoom =\"{zoomVal}%\"; document.body.style.fontSize = \"{jsFontSizeValue}em\";";
                    _webView.EvaluateJavascript(webViewJsZoomAndTextSize, new CardWebViewViewEvaluateJavascriptCallback(firstResult =>
                    {
                      if (firstResult is Java.Lang.String firstStringResult)
                      {
                        DebugUtil.Log($"CardPageWebView->SetWebViewData->CardWebViewViewEvaluateJavascriptCallback, zoom, result:{firstStringResult}");
                      }
                    }));

                    // The data bytes are decoded as UTF-8 and run after the zoom script; both
                    // callbacks only log string results.
                    _webView.EvaluateJavascript(Encoding.UTF8.GetString(data), new CardWebViewViewEvaluateJavascriptCallback(firstResult =>
                    {
                      if (firstResult is Java.Lang.String firstStringResult)
                      {
                        DebugUtil.Log($"CardPageWebView->SetWebViewData->CardWebViewViewEvaluateJavascriptCallback, result:{firstStringResult}");
                      }
                    }));
                  }
                }
              }
            }
          });
          return null;
        }
      });
      _webView.SetBinding("IsEnabled", new Extensions.Binding.Binding
      {
        Path = _cardWebViewViewModel.GetName(x => x.IsEnabled),
        SourceValue = () => _cardWebViewViewModel.IsEnabled,
        Source = _cardWebViewViewModel,
        UIValue = (arg1, arg2) =>
        {

          // Returns the view's own Enabled state, not the flag passed to SetIsEnabled.
          if (arg2 && arg1 is bool isEnabled)
          {
            SetUiValue(() =>
            {
              _webView.SetIsEnabled(isEnabled);
            });
          }
          return _webView.Enabled;
        }
      });

      if (_isFullscreenPresentation == false)
      {
        //Only set height if it's not fullscreen presentation
        _webView.SetBinding(nameof(_webView.Height), new Extensions.Binding.Binding
        {
          Path = _cardWebViewViewModel.GetName(x => x.Height),
          SourceValue = () => _cardWebViewViewModel.Height,
          Source = _cardWebViewViewModel,
          CompareValues = false,
          UIValue = (arg1, arg2) =>
          {
            if (arg2)
            {
              if (arg1 is double val)
              {
                SetUiValue(() =>
                {
                  if (_scrollView.LayoutParameters != null)
                  {
                    if (_context?.Resources != null)
                    {
                      // A lone child of a vertical layout fills it and skips the screen-based cap
                      // below.
                      if (_tabChildrenCount == 1){//if we are the only fame for a vertical linear layout
                        _scrollView.LayoutParameters.Height = ViewGroup.LayoutParams.MatchParent;
                        return;
                      }
                      var maxHeight = _context.Resources.DisplayMetrics?.HeightPixels;
                      // The height is the smaller of Grid_2_5 times the model value and a share of
                      // screen height: 66% on tablets, 60% in portrait, otherwise 40%. Example:
                      // 2000 px in portrait caps at 1200, so a computed 1500 becomes 1200. If
                      // DisplayMetrics is missing, the height is left as it is.
                      var p4xHeightVal = (int)(AndroidHelper.Grid_2_5 * val);
                      var maxHeightUnitCalculatePercentage = AndroidHelper.IsTablet ? 66.0f : (_context.Resources.Configuration?.Orientation == Android.Content.Res.Orientation.Portrait ? 60.0f : 40.0f);
                      if (maxHeight != null)
                      {
                        var newMaxHeightCalculated = (maxHeight.Value * (maxHeightUnitCalculatePercentage / 100.0f));
                        if (newMaxHeightCalculated < p4xHeightVal)
                        {
                          _scrollView.LayoutParameters.Height = (int)newMaxHeightCalculated;
                        }
                        else
                        {

                          _scrollView.LayoutParameters.Height = p4xHeightVal;
                        }
                      }
                    }
                  }
                });
              }
            }
            return null;
          }
        });
      }
      

    }

    /// <summary>
    /// Called with an action code and data from the page; a null or empty action code does nothing.
    /// The work is handed to TaskUtil.Run.
    /// </summary>
    public void RunScriptOnRecordInvokeAction(string actionCode, string data)
    {
      DebugUtil.Log($@"CardWebViewView->Native invoke action, actionCode:{actionCode}, data:{data}");
      if (string.IsNullOrEmpty(actionCode))
      {
        return;
      }
      TaskUtil.Run(() =>
      {
        // The data is wrapped in single quotes, with backslashes and quotes inside it escaped.
        _cardWebViewViewModel.RunScriptOnRecordWithParameter(actionCode, new System.Collections.Generic.Dictionary<string, object> {{"RunScriptOnRecordData", "\'" + data?.Replace("\\", "\\\\").Replace("\'", "\\\'") + "\'"}});
      });
    }

    /// <summary>
    /// Logs a debug message from the page, adding the field name only once a view model is bound.
    /// </summary>
    public void AnvDebugInvokeAction(string msg)
    {
      if (_cardWebViewViewModel != null)
      {
        DebugUtil.Log($@"Anv_Debug->fieldName:{_cardWebViewViewModel.FieldName}, val:{msg}");
      }
      else
      {
        DebugUtil.Log($@"Anv_Debug->val:{msg}");
      }

    }

    /// <summary>
    /// Each step has its own try block that logs the step name and rethrows, so a failure stops all
    /// later steps. Destroy runs last because the web view cannot be used after it.
    /// </summary>
    public void DestroyExplicit()
    {
      DebugUtil.Log("CardWebViewView->DestroyExplicit, execute begin");
      try
      {
        _webView.RemoveAllViews();
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->RemoveAllViews, exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.ClearHistory();
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->ClearHistory, exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }

      try
      {
        _webView.ClearCache(true);
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->ClearCache(true), exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.LoadUrl("about:blank");
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->LoadUrl('about:blank'), exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.OnPause();
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->OnPause, exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.RemoveAllViews();
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->RemoveAllViews, exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.DestroyDrawingCache();
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->DestroyDrawingCache, exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.SetWebChromeClient(null);
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->SetWebChromeClient(null), exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.SetWebViewClient(null);
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->SetWebViewClient(null), exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      try
      {
        _webView.Destroy();
      }
      catch (System.Exception ex)
      {
        DebugUtil.LogError($@"CardWebViewView->DestroyExplicit->Destroy, exception:{ex.Message}, stack:{ex.StackTrace}");
        throw;
      }
      DebugUtil.Log("CardWebViewView->DestroyExplicit, execute end");
    }
  }
}
