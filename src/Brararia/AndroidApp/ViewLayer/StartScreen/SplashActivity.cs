/*
 * Entry activity for both launches and view-intent app links. Each resume starts the keep-alive
 * service if needed, then routes by NotificationHelper.LastActivity. With no earlier activity it
 * opens the login page and passes any link as the AppLinkData extra; if the login page is already
 * open it hands the link to that page. Otherwise it closes, and shows a logout-required error when
 * a link came in. It shows no content of its own.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using EldeNo;
using EldeNo.Model;
using AndroidX.AppCompat.App;
using Brararia.AndroidApp.Helper;
using Brararia.AndroidApp.ViewLayer.LoginPage;
using Brararia.AppTranslation;

namespace Brararia.AndroidApp.ViewLayer.StartScreen
{
    /// <summary>
    /// Browsable view intents with the custom scheme land here; SingleTask and NoHistory keep one
    /// instance and drop it from the back stack once the user leaves it.
    /// </summary>
    [IntentFilter(new[] { Intent.ActionView }, DataScheme = "anveonav", Categories = new[] { Intent.CategoryDefault, Intent.CategoryBrowsable })]
    [Activity(MainLauncher = true, LaunchMode = LaunchMode.SingleTask, NoHistory = true, Theme = "@style/BrarariaSplash")]
    public class SplashActivity : AppCompatActivity
    {
        protected override void OnResume()
        {
            base.OnResume();
            // Skipped when the App flag reports that the service has already started.
            if (!App.WatchAppAliveServiceIsStarted)
            {
                BaseContext.StartService(new Intent(this.BaseContext,typeof(WatchAppAliveService)));
            }
            try
            {
                if (NotificationHelper.LastActivity == null || NotificationHelper.LastActivity is LoginPageActivity)
                {
                    // Only for Login Page
                    if (Intent.Data != null)
                    {
                        if (NotificationHelper.LastActivity is LoginPageActivity loginActivity)
                        {
                            // The open login activity reads the link itself, so the splash
                            // finishes without starting anything.
                            loginActivity.AppLinkData = Intent.Data == null ? "" : Intent.Data.ToString();
                            Finish();
                            return;
                        }
                    }

                    if (NotificationHelper.LastActivity == null)
                    {
                        var intent = new Intent(Application.Context, typeof(LoginPageActivity));
                        // The extra is always set, as an empty string when there is no link.
                        intent.PutExtra("AppLinkData", Intent.Data == null ? "" : Intent.Data.ToString());
                        StartActivity(intent);
                    }
                    else
                    {
                        Finish();
                    }
                }
                else
                {
                    Finish();
                    if (Intent?.Data != null)
                    {
                        AppModel.Singleton.Dialogs.ShowSimpleError(StaticTranslationContract.GetStaticTranslation(StaticTranslationContract.OverridableConstants.LOGOUT_REQUIRED));
                    }
                }
            }
            catch (System.Exception ex)
            {
                // Failures are logged and swallowed, and the splash stays as it is.
                DebugUtil.LogError("SplashActivity->exception:" + ex.Message + ", stack:" + ex.StackTrace);
            }
        }

        public override void OnBackPressed()
        {
            // Do not exit app while splash activity is at foreground
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // Passes the launch intent to the push notification plugin, so a launch from a
            // notification is processed.
            Plugin.FirebasePushNotification.FirebasePushNotificationManager.ProcessIntent(this, Intent);
        }
    }
}
