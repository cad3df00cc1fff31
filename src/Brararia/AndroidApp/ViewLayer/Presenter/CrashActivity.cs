using System;
using Android.App;
using Android.OS;
using EldeNo;

namespace Brararia.AndroidApp.ViewLayer.Presenter
{
    [Activity]
    public class CrashActivity : Activity
    {
        //undefined crash activity, we show it to the user to finally crash the app in order to ensure good load state at next app start
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

			try {
				base.Finish();
				EldeNo.ExceptionHandling.CreateCrashReport(new Exception("user created crash for log purpose"), "UnhandledException");
			}
			finally
			{
				Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
			}
        }
    }
}
