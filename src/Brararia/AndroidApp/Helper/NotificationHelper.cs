/*
 * The app's notifications all use one low-importance channel, which must be created before they
 * are posted. UpdatePersistingNotification both records the foreground activity and refreshes the
 * lasting notification. ShowCrashNotification uses its own id, so it appears next to the lasting
 * notification instead of replacing it.
 */
using System;
using Android.App;
using Android.Content;
using Android.OS;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.ViewLayer.Presenter;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// The app's notifications (one channel): a lasting one that leads back to the screen in
    /// front, and one that leads to the crash-for-log screen. Also remembers that screen.
    /// </summary>
    public static class NotificationHelper
    {
        /// <summary>
        /// The activity in the foreground (set on every resume of a page screen).
        /// </summary>
        public static Activity LastActivity { get; set; }

        static string AppLabel => Application.Context.ApplicationInfo.LoadLabel(Application.Context.PackageManager);

        public static void CreateChannels()
        {
            // Notification channels exist only from Android 8 (API 26) onward, so there is nothing
            // to create on older systems.
            if (ThreadingUtil.SdkInt < BuildVersionCodes.O)
                return;

            var manager = (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
            manager?.CreateNotificationChannel(new NotificationChannel(App.CHANNEL_ID, AppLabel, NotificationImportance.Low));
        }

        public static void UpdatePersistingNotification(BindingActivity activity)
        {
            LastActivity = activity;
            // An intent for the activity's own class with ReorderToFront brings the existing
            // screen back to the front instead of stacking a new copy of it.
            Show(activity, App.NOTIFICATION_ID, AppLabel, new Intent(activity, activity.GetType()).SetFlags(ActivityFlags.ReorderToFront), true);
        }

        public static void ShowCrashNotification(Activity activity)
        {
            // The id one above the lasting notification gives the crash notification its own slot
            // and its own pending intent.
            Show(activity, App.NOTIFICATION_ID + 1, "Tap to write a log report and restart the app.", new Intent(activity, typeof(CrashActivity)), false);
        }

        static void Show(Context context, int id, string text, Intent intent, bool ongoing)
        {
            try
            {
                // The notification id also serves as the request code, so the two notifications
                // keep separate pending intents. UpdateCurrent refreshes an existing pending
                // intent with the new intent's data.
                var pendingIntent = PendingIntent.GetActivity(context, id, intent, PendingIntentFlags.UpdateCurrent | PendingIntentFlags.Immutable);
                // A lasting notification is marked ongoing, so the user cannot swipe it away. The
                // crash notification can be dismissed.
                var notification = new Notification.Builder(context, App.CHANNEL_ID)
                    .SetSmallIcon(context.ApplicationInfo.Icon)
                    .SetContentTitle(AppLabel)
                    .SetContentText(text)
                    .SetContentIntent(pendingIntent)
                    .SetOngoing(ongoing)
                    .Build();
                var manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
                manager?.Notify(id, notification);
            }
            catch (Exception e)
            {
                // Failures are only logged, so a notification problem never breaks the resume or
                // crash path that called this method.
                EldeNo.DebugUtil.LogError($"NotificationHelper->Show, exception:{e.Message}");
            }
        }
    }
}
