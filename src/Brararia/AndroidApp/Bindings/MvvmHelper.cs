/*
 * Opens the screen for a page id. The page model is looked up in the app-wide AppModel, and its
 * runtime type picks the activity class. The id travels in the intent extras under "PageId", so
 * the new activity can find its model again. The start is posted to the UI thread, so
 * StartActivity can be called from any thread.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.CardPage;
using Brararia.AndroidApp.ViewLayer.ListPage;
using Brararia.AndroidApp.ViewLayer.MainMenu;
using Brararia.AndroidApp.ViewLayer.WebViewPage;
using EldeNo.Model;
using EldeNo.Model.BrarariaPage;
using EldeNo.Model.Card;
using EldeNo.Model.MainMenuPage;
using EldeNo.Model.WebView;

namespace Brararia.AndroidApp.Bindings
{
    public static class MvvmHelper
    {
        public static void StartActivity(Activity contextActivity, int pageId)
        {
            var model = AppModel.Singleton.PageModels.GetPageModel(pageId);

            // An unknown page id ends the call silently: no activity starts and nothing is logged.
            if (model == null)
                return;

            var intent = GetPageActivityIntent(contextActivity, model);

            var bundle = new Bundle();
            bundle.PutInt("PageId", pageId);

            intent.PutExtras(bundle);

            ThreadingUtil.RunOnUiThread(() =>
            {
                contextActivity.StartActivity(intent);
            });
        }

        private static Intent GetPageActivityIntent(Context context, BaseModel model)
        {
            Intent intent;

            // Cases are tested top to bottom and the first matching type wins. A model of any
            // other type throws here, on the caller's thread, before anything is posted.
            switch (model)
            {
                case MainMenuPageModel:
                    intent = new Intent(context, typeof(MainMenuPageActivity));
                    break;
                case ListPageModel:
                    intent = new Intent(context, typeof(ListPageActivity));
                    break;
                case CardPageModel:
                    intent = new Intent(context, typeof(CardPageActivity));
                    break;
                case WebViewPageModel:
                    intent = new Intent(context, typeof(WebViewPageActivity));
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            return intent;
        }
    }
}
