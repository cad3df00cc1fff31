using System;
using Android.Webkit;
using AndroidX.AppCompat.App;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Helper;
using LannoVex;
using LannoVex.BL;
using LannoVex.Shared.RemoteManager.BrarariaOAuthentication;

namespace Brararia.AndroidApp.BrarariaOAuthentication
{
    /// <summary>
    /// Shows the OAuth sign-in page the server asked for (in the app, or in the browser when the
    /// settings say so) while the core waits for the sign-in result.
    /// </summary>
    public class BrarariaOAuthenticationWebView
    {
        AlertDialog _dialog;
        int _syncWindowId;

        public bool IsBeingPresented => _dialog != null;

        public void Show(BindingActivity activity, int syncWindowId, RemoteOAuthProperties remoteOAuthProperties)
        {
            _syncWindowId = syncWindowId;
            var requestId = Guid.NewGuid().ToString("N");
            var url = remoteOAuthProperties.BuildUrlWithParameter(Session.GetInstance().langID, requestId).ToString();

            if (remoteOAuthProperties.IsInApp)
            {
                var webView = new WebView(activity);
                webView.Settings.JavaScriptEnabled = true;
                webView.SetWebViewClient(new WebViewClient());
                webView.LoadUrl(url);
                _dialog = new AlertDialog.Builder(activity).SetView(webView).SetCancelable(true).Show();
                // Closing the page cancels the sign-in the core waits for.
                _dialog.CancelEvent += (s, e) => BrarariaOAuthWebClient.ForceWebClientIsDone = true;
            }
            else
            {
                AndroidHelper.OpenUri(url);
            }

            BrarariaOAuthWebClient.StartWebClient(remoteOAuthProperties, requestId,
                () => ThreadingUtil.RunOnUiThread(() =>
                {
                    // A newer synchronisation window keeps its own sign-in page.
                    if (_syncWindowId == syncWindowId)
                        Hide();
                }),
                (issuer, error) => ThreadingUtil.RunOnUiThread(() => activity.ShowOAuthError(issuer, new Exception(error))));
        }

        public void Hide()
        {
            _dialog?.Dismiss();
            _dialog = null;
        }
    }
}
