/*
 * Shows a dialog-styled screen that starts the shared uploader, mirrors its message and flags, and
 * stops the back key from leaving while an upload runs.
 */
using System;
using Android.App;
using Android.OS;
using Android.Widget;

namespace Brararia.AndroidApp.ViewLayer.Presenter
{
	[Activity(Icon = "@drawable/ic_launcher", Theme="@android:style/Theme.Holo.Light.Dialog.NoActionBar.MinWidth")]
	public class UploadActivity : Activity
	{
		TextView stateText;
		Button startButton;
		Button cancelButton;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);

			Title = "Database Upload";

			// Set our view from the "upload" layout resource
			SetContentView(Resource.Layout.Upload);

			//get our UI controls from the loaded layout
			stateText = FindViewById< TextView>(Resource.Id.TextViewState);
			startButton = FindViewById<Button>(Resource.Id.ButtonUpload);
			cancelButton = FindViewById<Button>(Resource.Id.ButtonBack);

			// Touches outside the dialog do not close it, so only the back button or the back key
			// leaves.
			SetFinishOnTouchOutside(false);

			// Wire up events
			startButton.Click += delegate {
				UploaderWrapper.Instance.StartCompleteExport();
			};

			cancelButton.Click += delegate
			{
				if (UploaderWrapper.Instance.Running)
				{
					UploaderWrapper.Instance.Cancel();
				}
				Finish();
			};
		}

		protected override void OnStart()
		{
			base.OnStart ();
			// The screen subscribes while visible and unsubscribes in OnStop, so the static
			// uploader does not keep a stopped activity referenced.
			UploaderWrapper.Instance.StateChanged += Instance_StateChanged;
			UpdateState ();
		}

		protected override void OnStop()
		{
			base.OnStop ();
			UploaderWrapper.Instance.StateChanged -= Instance_StateChanged;
		}

		void Instance_StateChanged(object sender, EventArgs e)
		{
			// StateChanged is raised from the export thread, so the UI update is posted to the UI
			// thread.
			RunOnUiThread (UpdateState);
		}

		void UpdateState()
		{
			stateText.Text = UploaderWrapper.Instance.LastMessage;
			startButton.Enabled = !UploaderWrapper.Instance.Running;
			// Cancel stays disabled once the user has cancelled, until the run's finally block
			// clears the flag.
			cancelButton.Enabled = !UploaderWrapper.Instance.UserCanceledProcess;
		}

		public override void OnBackPressed()
		{
			//disable back key while uploading.
			if (UploaderWrapper.Instance.Running)
			{
				return;
			}

			base.OnBackPressed();
		}
	}
}
