/*
 * Zips the app's data directory into a uniquely named archive and uploads it on a background
 * thread. Progress is exposed through LastMessage, Running and UserCanceledProcess, with
 * StateChanged raised after changes. The static Instance is shared, so a screen can start an
 * export, cancel it and follow it. A second start while one runs returns at once. A cancel makes
 * the worker delete the created archive instead of uploading it.
 */
using System;
using Android.OS;
using LannoVex.Extensions;
using Brararia.AndroidApp.Helper;
using System.Threading;
using Android.App;
using System.IO;
using EldeNo.Tools;

namespace Brararia.AndroidApp.ViewLayer.Presenter
{
	// Simple wrapper to handle the upload. The Singleton is used
	// to trigger the upload and get the status updates.
	public class UploaderWrapper
	{
		public static UploaderWrapper Instance = new UploaderWrapper();

		AndroidZipper zipper;
		readonly object startLock = new object();

		public bool Running { get; private set; }
		public bool UserCanceledProcess { get; private set; }
		public string LastMessage { get; private set; }

		/// <summary>
		/// Raised on whichever thread changes state, usually the export thread, so UI subscribers
		/// must switch to the UI thread.
		/// </summary>
		public event EventHandler<EventArgs> StateChanged;

		void NotifyStateChanged()
		{
			StateChanged?.Invoke(this, new EventArgs());
		}

		void SetMessageText(string msg)
		{
			LastMessage = msg;
			NotifyStateChanged();
		}

		void ResetButtons()
		{
			NotifyStateChanged();
		}

		// Cancels the upload in progress - just makes the zipping stop.
		public void Cancel()
		{
			// set cancled flags - zipper monitors this internally
			UserCanceledProcess = true;
			zipper.CancelZipProcess();
		}

		void SendEmailToSupport(string s)
		{
		}

		public void StartCompleteExport()
		{
			// The whole export runs on a new thread, so the click that starts it returns at once.
			new Thread(() =>
			{
				// The check and the set of Running happen together under a lock, so only one
				// export runs at a time.
				lock (startLock)
				{
					if (Running)
					{
						return;
					}
					Running = true;
				}

				// The cancel flag is reset for each run, so a cancel from an earlier run does not
				// stop this one.
				UserCanceledProcess = false;
				LastMessage = "";
				try
				{
					Running = true;

					// create file name
					var myDocumentsPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);
					var localAppDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);

					// Both paths end up as the app's data directory, so the archive is written
					// inside the directory being zipped.
					myDocumentsPath = Android.App.Application.Context.ApplicationInfo.DataDir;

					localAppDataPath = Android.App.Application.Context.ApplicationInfo.DataDir;

					// Guid format N gives 32 hex digits without hyphens. The same name is shown to
					// the user after a successful upload.
					var zipFileName = Guid.NewGuid().ToString("N") + ".zip";

					localAppDataPath = Path.Combine(localAppDataPath, zipFileName);

					//pack the local application data
					zipper = new AndroidZipper(SetMessageText);
					// The zipper reports its progress through SetMessageText, so each message
					// reaches subscribers at once.
					var res = zipper.ZipFileAtPath(myDocumentsPath, localAppDataPath);

					// The cancel flag is checked after zipping returns, and a cancelled run
					// deletes the archive instead of uploading it.
					if (!UserCanceledProcess)
					{
						if (res.Success)
						{
							SetMessageText("Upload: " + DateTime.Now.ToLongTimeString() + " ");
							var uploader = new HttpFileToBrarariaNavUploader();
							uploader.UploadFileToBrarariaNav(
								HttpUploadFileSubtype.LocalAppData,
								res.CreatedFileName,
								SetMessageText,
								uploadResult =>
								{
									if (uploadResult.Success)
									{
										SetMessageText("Upload Complete, Filename for the support: " + zipFileName);
										SendEmailToSupport(res.CreatedFileName);
									}
									else
									{
										SetMessageText("Upload failed: " + uploadResult.Message);
									}
								    ResetButtons();
								},
								uploadResultFailed =>
								{
								    SetMessageText(uploadResultFailed.Message);
								    ResetButtons();
								},
							    "uploaded: {0}%",
							    "cancel by User: {0}",
							    true,
							    "empty");
						}
						else
						{
							SetMessageText("Create archive exception: " + res.ExceptionMessage);
						    ResetButtons();
						}
					}
					else
					{
						zipper.DeleteZipFile(res.CreatedFileName);
						SetMessageText("cancel by User: " + DateTime.Now.ToLongTimeString());
						ResetButtons();
					}
				}
				finally
				{
					// Whichever path ran, including an exception, the flags are cleared and
					// subscribers are notified, so the start button becomes enabled again.
					Running = false;
					UserCanceledProcess = false;
					NotifyStateChanged();
				}

			}).Start();
		}
	}
}
