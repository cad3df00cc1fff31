using System;
using Android.OS;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Runs work on the UI (main looper) thread and tells the platform level.
    /// </summary>
    public static class ThreadingUtil
    {
        static readonly Handler MainHandler = new Handler(Looper.MainLooper);

        public static bool IsUiThread => Looper.MyLooper() == Looper.MainLooper;

        public static BuildVersionCodes SdkInt => Build.VERSION.SdkInt;

        /// <summary>
        /// Runs the action at once on the UI thread, else posts it there.
        /// </summary>
        public static void RunOnUiThread(Action action)
        {
            if (IsUiThread)
                action();
            else
                MainHandler.Post(action);
        }

        public static void RunOnUiThreadDelayed50Ms(Action action)
        {
            MainHandler.PostDelayed(action, 50);
        }
    }
}
