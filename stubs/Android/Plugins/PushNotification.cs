// Stand-in for the push plug-in (Plugin.FirebasePushNotification): no Firebase; it issues the installation's token itself,
// kept in the app's data folder; the device stand-in program refreshes it with FirebasePushNotificationManager.RefreshToken.
using System.IO;
using System.Security.Cryptography;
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

        /// <summary>The installation's token: the one kept in the data folder, a new one at the first start or when reset.</summary>
        public static void Initialize(Context context, bool resetToken, bool createDefaultNotificationChannel = true, bool autoRegistration = true)
        {
            if (resetToken || !File.Exists(TokenFile))
                RefreshToken();
            else
                ((FirebasePushNotificationManager)CrossFirebasePushNotification.Current).Token = File.ReadAllText(TokenFile);
        }

        static string TokenFile => Path.Combine(AndroidSystem.DataDir, "push_token");

        /// <summary>A notification that opened the app would be reported here; the app subscribes to no such event.</summary>
        public static void ProcessIntent(Activity activity, Intent intent)
        {
        }

        /// <summary>A new token for the installation, kept and announced as a token refresh (also the device program's hook).</summary>
        public static void RefreshToken()
        {
            var current = (FirebasePushNotificationManager)CrossFirebasePushNotification.Current;
            var token = Convert.ToHexString(RandomNumberGenerator.GetBytes(8)).ToLowerInvariant() + ":APA91b" + Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Replace('+', '-').Replace('/', '_');
            Directory.CreateDirectory(AndroidSystem.DataDir);
            File.WriteAllText(TokenFile, current.Token = token);
            current.OnTokenRefresh?.Invoke(current, new FirebasePushNotificationTokenEventArgs(token));
        }
    }
}
