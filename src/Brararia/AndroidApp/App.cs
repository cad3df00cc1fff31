/*
 * Configures the Android process at startup and gives the rest of the app static helpers for
 * device state. OnCreate calls OnCreateDelegate, which creates notification channels and fills
 * PlatformVariables.Info with device and build details. It can register for push tokens, hooks
 * core logging and crash events, builds AppModel and AppViewModel, and then wires the model's GPS,
 * Bluetooth, network, file-log and biometric delegates to Android implementations. The static
 * fields are shared across the app, and the settings properties read and write EldeNoPrefs.
 * Soft-keyboard height is inferred by comparing each root view height with the largest height seen
 * in the current orientation.
 */
using System;
using System.Globalization;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using AndroidX.Core.Content;
using ZXing.Mobile;
using Android.Util;
using Android.Widget;
using Android.Graphics;
using Android.Runtime;
using System.IO;
using LannoVex.Version_Management;
using Brararia.AndroidApp.ViewModel;
using Brararia.AndroidApp.PlatformRequests;
using EldeNo;
using static EldeNo.ExceptionHandling;
using EldeNo.Model;
using EldeNo.ComplexDataTypes;
using System.Resources;
using AndroidX.AppCompat.App;
using EldeNo.Tools;
using Brararia.AndroidApp.PlatformRequests.Bluetooth;
using System.Threading.Tasks;
using Android.App.Usage;
using Brararia.AndroidApp.Helper;
using Java.IO;
using Plugin.FirebasePushNotification;
using EldeNo.PushwooshNotification;
using Android.Views;
using Brararia.AndroidApp.Extensions;
using EldeNo.CrossPlatformManagers;

namespace Brararia.AndroidApp
{
	/// <summary>
	/// The Application attribute makes Android create this class for the process before any
	/// activity starts, so its static state lasts as long as the process.
	/// </summary>
	[Application(Theme = "@style/AppTheme")]
	public class App : Application
	{
		/// <summary>
		/// Authority passed to FileProvider.GetUriForFile when log files are opened in another app;
		/// it has to match a provider authority declared for the app, or GetUriForFile throws.
		/// </summary>
		public const string FileProviderString = "com.anveonav.provider";
		/// <summary>
		/// Null until OnCreateDelegate assigns the result of AppModel.Init; AppViewModel and all
		/// platform delegates are built from it there.
		/// </summary>
		public static AppModel AppModel;
		public static int BindingActivityId;
		/// <summary>
		/// Stays null until CheckAppSynchronisationViewModel creates it.
		/// </summary>
		public static SyncViewModel SynchronisationViewModel;
		internal static AppViewModel AppViewModel;
		internal static bool WatchAppAliveServiceIsStarted;
		internal static bool IsBrarariaDefaultApp = true;
		/// <summary>
		/// Single Bluetooth module for the process; the core model's Bluetooth requests and logout
		/// disconnects are forwarded to it.
		/// </summary>
		private static readonly BluetoothModule BluetoothMainModule = new BluetoothModule();
		/// <summary>
		/// Largest root view heights seen so far in each orientation; they start at zero and only
		/// grow, and keyboard height is taken as this maximum minus the current height.
		/// </summary>
		private static int _rootViewMaxSizeLandscape;
		private static int _rootViewMaxSizePortrait;
		internal static readonly string CHANNEL_ID = "my_notification_channel";
		internal static readonly int NOTIFICATION_ID = 100;

		/// <summary>
		/// Constructor used when the runtime creates the managed wrapper for the Java object; it
		/// does no work of its own.
		/// </summary>
		public App ( IntPtr handle, JniHandleOwnership ownerShip ) : base(handle, ownerShip)
		{
		}

		// This is the main entry point of the application.
		public override void OnCreate()
		{
			base.OnCreate();

			// Push registration is switched on here, and the same config object is later handed to
			// AppModel.Init.
			OnCreateDelegate(new CustomConfigModel
			{
				RegisterPushwoosh = true
			});
		}		

		private bool _scannerReady; //when the scanner is not initializied in OnCreate, because Xamarin is calling initilaze twice in a row. 
									//we will instantiate in case of qr-scan or barcode-scan
		public MobileBarcodeScanner GetBarcodeScanner()
		{
			// Initialize runs only on the first call, but every call returns a fresh scanner
			// instance.
			if ( !_scannerReady )
			{
				MobileBarcodeScanner.Initialize(this);
			}
			_scannerReady = true;
			return new MobileBarcodeScanner();
		}

		private void OnCreateDelegate (CustomConfigModel customConfigModel)
		{
			#region notifications

			// Channels are created before anything else so that later notifications have a channel
			// to post to.
			NotificationHelper.CreateChannels();

			#endregion

			// A lambda is stored rather than a value, so the thread check is evaluated at each
			// call.
			PlatformVariables.IsUiThread = () => { return ThreadingUtil.IsUiThread; };
			PlatformVariables.LoadCustomIcons = CustomIconManager.Instance.LoadIcons;

			var appcon = Application.Context;

			PackageInfo pkginfo = appcon.PackageManager.GetPackageInfo(appcon.PackageName, 0);
			var dm = appcon.Resources.DisplayMetrics;
			string screen = "";
			// The longer side is always written first, so the string is the same in either
			// orientation; a 1080 by 2340 display at 440 dpi gives "2340x1080@440".
			if ( dm.WidthPixels > dm.HeightPixels )
			{
				screen = dm.WidthPixels.ToString() + "x" + dm.HeightPixels.ToString() + "@" + dm.DensityDpi;
			}
			else
			{
				screen = dm.HeightPixels.ToString() + "x" + dm.WidthPixels.ToString() + "@" + dm.DensityDpi;
			}
			// From Android P onward the build number comes from LongVersionCode cast to int, and
			// before that from VersionCode. DeviceId is the Android ID prefixed with "p", and the
			// token starts empty until ProcessNotificationToken fills it.
			PlatformVariables.Info = new DeviceVersionInformation
			{
				OSVersion = Build.VERSION.Release,
				OS = "Android",
				Screen = screen,
				BrarariaBuild = ThreadingUtil.SdkInt >= Android.OS.BuildVersionCodes.P ? (int)pkginfo.LongVersionCode : pkginfo.VersionCode,
				BrarariaVersion = pkginfo.VersionName,
				Model = Build.Model,
				DeviceNotificationToken = "",
				DeviceName = Build.Model,
				DeviceManufacturer = Build.Manufacturer,
				DeviceId = "p" + Android.Provider.Settings.Secure.GetString(appcon.ContentResolver, Android.Provider.Settings.Secure.AndroidId)
			};

			if ( customConfigModel.RegisterPushwoosh )
			{
				try
				{
					#region Pushwoosh Android Notification

					// API 26 introduced notification channels, so the default channel id and name
					// are set only from that level upward.
					if ( (int)Build.VERSION.SdkInt >= 26 )
					{
						FirebasePushNotificationManager.DefaultNotificationChannelId = "FirebasePushNotificationChannel";
						FirebasePushNotificationManager.DefaultNotificationChannelName = "General";
					}

					FirebasePushNotificationManager.Initialize(this, false, true, true);

					// The current token is handled at once and each refreshed token later. Empty
					// tokens are ignored in ProcessNotificationToken.
					ProcessNotificationToken(CrossFirebasePushNotification.Current.Token);
					CrossFirebasePushNotification.Current.OnTokenRefresh += (s, e) =>
					{
						ProcessNotificationToken(e.Token);
					};

					#endregion
				}
				catch ( Exception ex )
				{
					// A failure anywhere in push setup is only logged, and startup continues
					// without push.
					DebugUtil.LogError($"App->OnCreateDelegate, RegisterPushwoosh, exception:{ex.Message}, stack:{ex.StackTrace}");
				}
			}

			// Turns on logging in the core library and routes each of its entries to the platform
			// logger.
			LannoVex.Debugger.ActivateGlobalLogging = true;
			LannoVex.Debugger.RegisterNewLoggingEntry += ( sender, e ) =>
			{
				DebugUtil.LogCoreMessages(e.LogType, e.Msg);
			}; //platformspecific method in shared project

			LannoVex.Debugger.DelegateCreateDirectCrashReportForUserManagement = ExceptionHandling.CreateCrashReport;

			// Both unhandled-exception hooks feed CreateCrashReport and share
			// _lastUnhandledExceptionHashCode, so one exception raised through both is reported
			// once.
			AppDomain.CurrentDomain.UnhandledException += CurrentDomainOnUnhandledException;
			Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironmentOnUnhandledExceptionRaiser;

			ExceptionHandling.NewCrashReport += ExceptionHandling_NewCrashReport;
			ExceptionHandling.NewLogReport += ExceptionHandling_NewLogReport;
			// When the core asks to show a local log file, the file is copied to a temp file and
			// opened through the FileProvider URI with a view intent, read permission granted. Any
			// error is shown as a toast.
			ExceptionHandling.NewLocalFileLogReportToOpen += ( object sender, LocalFileLogReportHandlerEventArgs args ) =>
			{
				if ( string.IsNullOrEmpty(args.FilePath) )
				{
					return;
				}

				ThreadingUtil.RunOnUiThread(() =>
				{
					try
					{
						FileHelper.FileInformation fi = FileHelper.GetFileInformation(args.FilePath, "txt");

						Java.IO.File tempFile = FileHelper.CreateTempFile(System.IO.File.ReadAllBytes(args.FilePath),
							new FileInfo(args.FilePath).Name,
							Application.Context);
						tempFile.DeleteOnExit();

						Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Application.Context, FileProviderString, tempFile);
						Intent intent = new Intent(Intent.ActionView);
						intent.SetDataAndType(uri, fi.MimeType);
						// NewTask is needed because the activity is started from the Application
						// context rather than from an activity.
						intent.SetFlags(ActivityFlags.NewTask);
						intent.AddFlags(ActivityFlags.GrantReadUriPermission);
						Application.Context.StartActivity(intent);
					}
					catch ( Exception ex )
					{
						Toast.MakeText(Android.App.Application.Context, ex.Message, ToastLength.Long)?.Show();
					}
				});
			};

			DebugUtil.NewLogEntryQueued += ( sender, e ) => FileDebugLogger.WriteLogFile(e);

			// Init receives SetPrimaryAppLanguage as its language callback together with the
			// device's current UI culture.
			AppModel = AppModel.Init(SetPrimaryAppLanguage, CultureInfo.CurrentUICulture, customConfigModel);

			AppViewModel = new AppViewModel(AppModel);

			// The UI queue starts paused; SetApplicationInTheForeground clears this once the
			// process is found not to be in the foreground.
			AppModel.Queue.PauseQueueUi = true;

			// Opaque mid grey, with alpha 255 and each colour channel at 97.
			PlatformVariables.ForegroundColor = BrarariaColor.FromARGB(255, 97, 97, 97);

			// The core passes (energy mode, seconds, metres, action code); the location handler takes them as
			// (action code, metres, minutes, energy mode).
			AppModel.GpsManager.On = ( energyConsumption, minimumTime, minimumDistance, actionCode ) =>
										AndroidLocation.Instance.HandleGpsOn(actionCode, minimumDistance, minimumTime / 60, energyConsumption);
			// Stopping GPS goes straight to the location handler with no parameter mapping.
			AppModel.GpsManager.Off = AndroidLocation.Instance.HandleGpsOff;

			AppModel.BluetoothManager.Request = ( protocol, command, parameter, sendTimeout, readTimeout ) =>
														BluetoothMainModule.Request(protocol, command, parameter, sendTimeout, readTimeout);
			AppModel.BluetoothManager.DisconnectAllDevicesOnLogout = BluetoothMainModule.DisconnectAllDevicesOnLogout;

			AppModel.NetworkManager.IsMinimumNetwork = AndroidNetwork.IsMinimum;
			AppModel.NetworkManager.GetNetwork = AndroidNetwork.GetStatus;
			AppModel.NetworkManager.GetCurrentNetworkForAsyncDownload = AndroidNetwork.GetCurrentNetworkForAsyncDownload;
			AppModel.NetworkManager.GetIMEIFromId = AndroidNetwork.GetIMEIFromId;

			// Copies the stored preference once at startup; changing ActivatePermanentFileLog
			// afterwards does not update FileDebugLogger through this line.
			FileDebugLogger.ActivateFileLogging = ActivatePermanentFileLog;

			// Turning biometric login on or off stores or removes a value in SecureStorage.
			AppModel.AuthenticationWithBiometrics.ActivateBiometricLogin = SecureStorage.SetValueForKey;
			AppModel.AuthenticationWithBiometrics.DeactivateBiometricLogin = SecureStorage.RemoveValueForKey;

			BiometricHelper biometricHelper = new BiometricHelper();

			// DeviceDetectedBiometric is set to Any only on supported devices; otherwise it keeps
			// whatever value the model already had.
			if ( biometricHelper.IsSupported )
			{
				AppModel.Singleton.AuthenticationWithBiometrics.DeviceDetectedBiometric = AuthenticationWithBiometrics.DetectedBiometric.Any;
			}
		}

		/// <summary>
		/// Ignores empty tokens and reads the push app id from the manifest meta-data key
		/// "com.pw.appid". It registers the device with the version name, that id, the token and
		/// the raw Android ID, which unlike DeviceId has no "p" prefix, then stores the token in
		/// PlatformVariables.Info.
		/// </summary>
		private void ProcessNotificationToken (string deviceNotificationToken)
		{
			if ( string.IsNullOrEmpty(deviceNotificationToken) )
			{
				return;
			}

			//Pushwoosh push notification
			PackageInfo pkginfo = Application.Context.PackageManager.GetPackageInfo(Application.Context.PackageName, 0);
			string pushwooshAppId = Application.Context.PackageManager.GetApplicationInfo(Application.Context.PackageName, PackageInfoFlags.MetaData).MetaData.GetString("com.pw.appid");

			EldeNo.PushwooshNotification.PushwooshRegisterDevice.RegisterDevice(pkginfo.VersionName, pushwooshAppId, deviceNotificationToken, Android.Provider.Settings.Secure.GetString(Application.Context.ContentResolver, Android.Provider.Settings.Secure.AndroidId));

			PlatformVariables.Info.DeviceNotificationToken = deviceNotificationToken;
		}

		/// <summary>
		/// Reads this process's importance through GetMyMemoryState and records whether it is in
		/// the foreground. The UI queue pause is cleared when the process is not foreground, and
		/// nothing here sets the pause back on.
		/// </summary>
		internal static void SetApplicationInTheForeground()
		{
			ActivityManager.RunningAppProcessInfo runningAppProcessInfo = new ActivityManager.RunningAppProcessInfo();
			ActivityManager.GetMyMemoryState(runningAppProcessInfo);
			AppModel.Singleton.AppIsInForeground = (runningAppProcessInfo.Importance == Importance.Foreground);
			if ( runningAppProcessInfo.Importance != Importance.Foreground && AppModel.Singleton.Queue.PauseQueueUi )
			{
				AppModel.Singleton.Queue.PauseQueueUi = false;
			}
		}

		/// <summary>
		/// Creates and subscribes the sync view model only on the first call; later calls do
		/// nothing.
		/// </summary>
		internal static void CheckAppSynchronisationViewModel()
		{
			if ( SynchronisationViewModel == null )
			{
				SynchronisationViewModel = new SyncViewModel(AppModel.Singleton.SyncModel);
				SynchronisationViewModel.Subscriptions.SetSubscription(true);
			}
		}

		/// <summary>
		/// Names the report with a 14-digit local timestamp followed directly by a random number
		/// from 0 to 99998, then writes it into the temp directory; AppendAllText creates the file
		/// or appends if the name already exists.
		/// </summary>
		private static void ExceptionHandling_NewCrashReport (object sender, ExceptionHandlerEventArgs args)
		{
			string date = DateTime.Now.ToString("yyyyMMddHHmmss");
			string vals = date + new Random().Next(0, 99999);
			string crashFilePath = $"brararia_crashreport_{vals}.json";

			//local directory path
			string folderPath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), crashFilePath);
			System.IO.File.AppendAllText(folderPath, args.FileContent);
		}

		/// <summary>
		/// Deletes earlier log report files in the temp directory on a background task, then queues
		/// a UI-thread step that writes the content to a temp file and opens it. Wait blocks the
		/// raising thread until the background task returns.
		/// </summary>
		private static void ExceptionHandling_NewLogReport (object sender, ExceptionHandlerEventArgs e)
		{
			Task.Run(() =>
			{
				try
				{
					string timestr = DateTime.Now.ToString("yyyyMMddHHmmss") + new Random().Next(0, 99999).ToString();
					string filename = $"brararia_logreport_{timestr}.txt";

					//delete old files
					string[] oldLogs = Directory.GetFiles(System.IO.Path.GetTempPath(), string.Format("*{0}*{1}", "brararia_logreport_", ".txt"));
					foreach ( string old in oldLogs )
					{
						System.IO.File.Delete(old);
					}

					ThreadingUtil.RunOnUiThread(() =>
					{
						try
						{
							Intent intent = new Intent(Intent.ActionView);
							// The generated filename only feeds GetFileInformation; the temp file
							// itself takes fi.TempFileName.
							FileHelper.FileInformation fi = FileHelper.GetFileInformation(filename, "txt");

							Java.IO.File tempFile = FileHelper.CreateTempFile(System.Text.Encoding.UTF8.GetBytes(e.FileContent),
								fi.TempFileName,
								Application.Context);
							tempFile.DeleteOnExit();

							Android.Net.Uri uri = AndroidX.Core.Content.FileProvider.GetUriForFile(Application.Context, FileProviderString, tempFile);
							intent.SetDataAndType(uri, fi.MimeType);
							intent.SetFlags(ActivityFlags.NewTask);
							intent.AddFlags(ActivityFlags.GrantReadUriPermission);
							Application.Context.StartActivity(intent);
						}
						catch ( Exception ex )
						{
							Toast.MakeText(Android.App.Application.Context, ex.Message, ToastLength.Long)?.Show();
						}
					});
				}
				catch ( Exception ex )
				{
					EldeNo.DebugUtil.LogError($"NewLogReport, exception:{ex.Message}");
				}
			}).Wait();
		}

		/// <summary>
		/// Hash code of the last exception reported; zero until the first report.
		/// </summary>
		private static int _lastUnhandledExceptionHashCode = 0;

		private static void AndroidEnvironmentOnUnhandledExceptionRaiser ( object sender, RaiseThrowableEventArgs raiseThrowableEventArgs )
		{
			if ( _lastUnhandledExceptionHashCode != raiseThrowableEventArgs.Exception.GetHashCode() )
			{
				_lastUnhandledExceptionHashCode = raiseThrowableEventArgs.Exception.GetHashCode();
				ExceptionHandling.CreateCrashReport(raiseThrowableEventArgs.Exception, "AndroidEnvironmentOnUnhandledExceptionRaiser");
				// Handled is set only for a first sighting; a repeat of the same exception is left
				// unhandled.
				raiseThrowableEventArgs.Handled = true;
			}
		}

		private static void CurrentDomainOnUnhandledException ( object sender, UnhandledExceptionEventArgs unhandledExceptionEventArgs )
		{
			if ( _lastUnhandledExceptionHashCode != unhandledExceptionEventArgs.ExceptionObject.GetHashCode() )
			{
				_lastUnhandledExceptionHashCode = unhandledExceptionEventArgs.ExceptionObject.GetHashCode();
				ExceptionHandling.CreateCrashReport(unhandledExceptionEventArgs.ExceptionObject as Exception, "CurrentDomainOnUnhandledException");
			}
		}

		/// <summary>
		/// Sets the default culture and UI culture for threads created afterwards. An invalid code
		/// throws, and the method then retries with "en-US".
		/// </summary>
		private static void SetPrimaryAppLanguage (string languageCode = "en-US")
		{
			try
			{
				CultureInfo cser = new CultureInfo(languageCode);
				CultureInfo.DefaultThreadCurrentCulture = cser;
				CultureInfo.DefaultThreadCurrentUICulture = cser;
			}
			catch ( Exception ex )
			{
				DebugUtil.LogError("AppDelegate -> SetPrimaryAppLanguage, exception " + ex.Message);
				SetPrimaryAppLanguage("en-US");
			}
		}

		/// <summary>
		/// Zoomfactor (int) 50% - 150%, but stored without % (e.g. 100 for 100% zoom)
		/// </summary>
		public static int GlobalZoomFactor
		{
			get { return EldeNoPrefs.GetInstance(Application.Context).AppZoomFactor; }
			set { EldeNoPrefs.GetInstance(Application.Context).AppZoomFactor = value; }
		}

		public static bool ActivatePermanentFileLog
		{
			get { return EldeNoPrefs.GetInstance(Application.Context).ActivatePermanentFileLog; }
			set { EldeNoPrefs.GetInstance(Application.Context).ActivatePermanentFileLog = value; }
		}

		public static int VirtualKeyboardHeight
		{
			get
			{
				// GetOrientation returns only Portrait or Landscape, so this branch serves
				// Landscape.
				if ( GetOrientation() != VirtualKeyboardChange.DeviceOrientation.Portrait )
				{
					return EldeNoPrefs.GetInstance(Application.Context).VirtualKeyboardLandscape;
				}
				else
				{
					return EldeNoPrefs.GetInstance(Application.Context).VirtualKeyboardPortrait;
				}
			}
		}

		public static VirtualKeyboardChange.DeviceOrientation GetOrientation ()
		{
			IWindowManager windowManager = Application.Context.GetSystemService("window").JavaCast<IWindowManager>();
			SurfaceOrientation rotation = windowManager.DefaultDisplay.Rotation;
			// Rotations of 90 or 270 degrees count as landscape; 0 and 180 count as portrait.
			if ( rotation == SurfaceOrientation.Rotation90 || rotation == SurfaceOrientation.Rotation270 )
			{
				return VirtualKeyboardChange.DeviceOrientation.Landscape;
			}
			else
			{
				return VirtualKeyboardChange.DeviceOrientation.Portrait;
			}
		}

		public static VirtualKeyboardChange HandleUiKeyboardMeasurementsChanges ( Rect rect )
		{
			// A rect whose Top is zero is treated as having no keyboard information, and no stored
			// maximum is changed.
			if ( rect.Top == 0 )
			{
				return new VirtualKeyboardChange
				{
					Orientation = VirtualKeyboardChange.DeviceOrientation.Unknown,
					KeyboardIsShown = false
				};
			}

			int rectHeight = rect.Height();
			VirtualKeyboardChange.DeviceOrientation orientation = GetOrientation();

			if ( orientation == VirtualKeyboardChange.DeviceOrientation.Landscape )
			{
				if ( rectHeight > _rootViewMaxSizeLandscape )
				{
					_rootViewMaxSizeLandscape = rectHeight;
				}

				int heightDifference = _rootViewMaxSizeLandscape - rectHeight;

				// For example, a largest landscape height of 1000 and a current height of 600 give
				// 400, so the keyboard counts as shown and 400 is stored; a difference of 100 or
				// less counts as hidden.
				if ( heightDifference > 100 ) // especially the software keyboard's height
				{
					if ( EldeNoPrefs.GetInstance(Application.Context).VirtualKeyboardLandscape != heightDifference )
					{
						EldeNoPrefs.GetInstance(Application.Context).VirtualKeyboardLandscape = heightDifference;
					}

					return new VirtualKeyboardChange
					{
						Orientation = orientation,
						KeyboardIsShown = true
					};
				}
			}
			else
			{
				if ( rectHeight > _rootViewMaxSizePortrait )
				{
					_rootViewMaxSizePortrait = rectHeight;
				}

				int heightDifference = _rootViewMaxSizePortrait - rectHeight;

				if ( heightDifference > 100 ) // especially the software keyboard's height
				{
					// For example, a largest portrait height of 2200 and a current height of 1300
					// store 900 as the portrait keyboard height.
					EldeNoPrefs.GetInstance(Application.Context).VirtualKeyboardPortrait = heightDifference;
					if ( EldeNoPrefs.GetInstance(Application.Context).VirtualKeyboardPortrait != heightDifference )
					{
						EldeNoPrefs.GetInstance(Application.Context).VirtualKeyboardPortrait = heightDifference;
					}

					return new VirtualKeyboardChange
					{
						Orientation = orientation,
						KeyboardIsShown = true
					};
				}
			}

			// Reached when the difference is 100 pixels or less; orientation is reported as
			// Unknown even though it was measured.
			return new VirtualKeyboardChange
			{
				Orientation = VirtualKeyboardChange.DeviceOrientation.Unknown,
				KeyboardIsShown = false
			};
		}

	}
}
