using Android.App;
using Android.Content;
using Android.OS;

namespace Brararia.AndroidApp.ViewLayer.StartScreen
{
    /// <summary>
    /// Started once with the app so the process is kept while the app is in the background; tells
    /// the app it runs.
    /// </summary>
    [Service]
    public class WatchAppAliveService : Service
    {
        public override IBinder OnBind(Intent intent)
        {
            return null;
        }

        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            App.WatchAppAliveServiceIsStarted = true;
            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            App.WatchAppAliveServiceIsStarted = false;
            base.OnDestroy();
        }
    }
}
