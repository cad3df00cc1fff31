// Stand-in for the push plug-in (Plugin.FirebasePushNotification): no Firebase; the token stays empty until the device
// stand-in program feeds one with FirebasePushNotificationManager.FeedToken.
using Android.App;
using Android.Content;

namespace Plugin.FirebasePushNotification
{
    public interface IFirebasePushNotification
    {
        string Token { get; }
        event FirebasePushNotificationTokenEventHandler OnTokenRefresh;
    }

    public delegate void FirebasePushNotificationTokenEventHandler(object source, FirebasePushNotificationTokenEventArgs e);

    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public string Token { get; }
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }
    }

    public static class CrossFirebasePushNotification
    {
        public static IFirebasePushNotification Current { get; } = new FirebasePushNotificationManager();
    }

    public class FirebasePushNotificationManager : IFirebasePushNotification
    {
        public static string DefaultNotificationChannelId { get; set; } = "FirebasePushNotificationChannel";
        public static string DefaultNotificationChannelName { get; set; } = "General";

        public string Token { get; private set; }
        public event FirebasePushNotificationTokenEventHandler OnTokenRefresh;

        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            if (resetToken)
                ((FirebasePushNotificationManager)CrossFirebasePushNotification.Current).Token = null;
        }

        /// <summary>A notification that opened the app would be reported here; the app subscribes to no such event.</summary>
        public static void ProcessIntent(Activity activity, Intent intent)
        {
        }

        /// <summary>Hook for the device program: a new push token, announced like a token refresh.</summary>
        public static void FeedToken(string token)
        {
            var current = (FirebasePushNotificationManager)CrossFirebasePushNotification.Current;
            current.Token = token;
            current.OnTokenRefresh?.Invoke(current, new FirebasePushNotificationTokenEventArgs(token));
        }
    }
}
