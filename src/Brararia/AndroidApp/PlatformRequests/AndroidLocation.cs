/*
 * Connects page script GPS commands to Android location services, and also answers network, sound
 * and e-mail requests for the app's platform layer. GPS_ON, GPS_OFF and GPS_GET go through
 * HandleGps, which stores distance, time, action code and power settings on the shared GpsManager.
 * It then starts a distance subscription on LocationManager, a repeating timer that asks for
 * single locations, or both. Each location returns through a typed LocationListener to
 * OnLocationChanged, which records it, pauses the other trigger, passes the location to GpsManager
 * on a background task and re-arms both triggers. The network helpers read ConnectivityManager and
 * rank the mobile subtype on a 0 to 4 scale that the status, minimum and download checks share.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Locations;
using Android.OS;
using AndroidX.Core.App;
using LannoVex.TL;
using EldeNo;
using static EldeNo.CrossPlatformManagers.Gps;
using EldeNo.Model;
using Brararia.AndroidApp.Helper;
using Location = Android.Locations.Location;

namespace Brararia.AndroidApp.PlatformRequests
{
    /// <summary>
    /// Single shared instance with a private constructor; its tracking settings are not held in
    /// fields but read from and written to AppModel.Singleton.GpsManager each time.
    /// </summary>
    public class AndroidLocation
    {
        public static readonly AndroidLocation Instance = new AndroidLocation();

        #region Tracking using timer

        /// <summary>
        /// Drives the time trigger: each Elapsed asks for one location through the time listener,
        /// with an interval of LocationIntervalMinutes converted to milliseconds.
        /// </summary>
        private readonly System.Timers.Timer _timer;
        private readonly LocationManager _locationManager;
        /// <summary>
        /// Partial wake lock that keeps the CPU running while a time interval is configured; it is
        /// not reference counted, so one Release undoes any number of Acquire calls.
        /// </summary>
        private readonly PowerManager.WakeLock _wakeLock;
        
        /// <summary>
        /// Most recent location from any listener; it stays null until the first one arrives, which
        /// GPS_GET reports as -1 for location fields, and it is not cleared when tracking stops.
        /// </summary>
        private Location _lastKnownLocation;

        /// <summary>
        /// _distanceListener receives continuous updates, while _initListener only gets the single
        /// location requested right after GPS_ON; the time listener is a constructor local captured
        /// by the timer handler.
        /// </summary>
        private readonly LocationListener _distanceListener;
        private readonly LocationListener _initListener;

        /// <summary>
        /// Record whether the distance subscription and the timer are running, so the two setters
        /// only call LocationManager or the timer when the state actually changes.
        /// </summary>
        private bool _distanceIntervalActive;
        private bool _timeIntervalActive;

        /// <summary>
        /// Java-bridged listener that tags each callback with the trigger it belongs to and
        /// forwards locations and provider loss to AndroidLocation.
        /// </summary>
        public class LocationListener : Java.Lang.Object, ILocationListener
        {
            public enum LocationListenerType
            {
                Time,
                Distance,
                Init
            }

            /// <summary>
            /// Set before a registration so the first location after it is dropped; that event
            /// clears the flag, so only one event is skipped per set.
            /// </summary>
            public bool IgnoreOneEvent;

            private readonly LocationListenerType _type;
            private readonly AndroidLocation _callback;

            public LocationListener(LocationListenerType type, AndroidLocation callback)
            {
                _type = type;
                _callback = callback;
            }

            public void OnLocationChanged(Location location)
            {
                if (IgnoreOneEvent)
                {
                    IgnoreOneEvent = false;
                    return;
                }

                _callback?.OnLocationChanged(location, _type);
            }

            /// <summary>
            /// Forwarded for every listener type; AndroidLocation decides whether a matching
            /// provider is still left.
            /// </summary>
            public void OnProviderDisabled(string provider)
            {
                _callback?.OnProviderDisabled();
            }

            public void OnProviderEnabled(string provider)
            { }

            public void OnStatusChanged(string provider, Availability status, Bundle extras)
            {}
        }

        const int MILLISECONDS_IN_A_MINUTE = 60000;

        /// <summary>
        /// Tracking counts as on when either threshold is positive; action code and power setting
        /// do not affect it, and SetDefaults zeroes both to switch it off.
        /// </summary>
        private bool TrackingActive => LocationIntervalMeters > 0 || LocationIntervalMinutes > 0;

        private string LocationIntervalActionCode
        {
            set => AppModel.Singleton.GpsManager.ActionCode = value;
            get => AppModel.Singleton.GpsManager.ActionCode;
        }

        private double LocationIntervalMinutes
        {
            set => AppModel.Singleton.GpsManager.MinimumTimeForScriptCallMinutes = value;
            get => AppModel.Singleton.GpsManager.MinimumTimeForScriptCallMinutes;
        }

        /// <summary>
        /// Stored as a double on GpsManager and narrowed to float here for LocationManager's
        /// distance argument.
        /// </summary>
        private float LocationIntervalMeters
        {
            set => AppModel.Singleton.GpsManager.MinimumDistanceForScriptCall = value;
            get => (float)AppModel.Singleton.GpsManager.MinimumDistanceForScriptCall;
        }

        /// <summary>
        /// Upper-cased power preference from GPS_ON; only LOW_POWER changes _criteria, any other
        /// value keeps fine accuracy.
        /// </summary>
        private string LocationCriteria
        {
            set => AppModel.Singleton.GpsManager.EnergyConsumption = value;
            get => AppModel.Singleton.GpsManager.EnergyConsumption;
        }

        /// <summary>
        /// Used both to pick the provider for updates and by CheckGpsEnabled, so switching to
        /// LOW_POWER also changes which providers count as enabled.
        /// </summary>
        private Criteria _criteria = new Criteria { Accuracy = Accuracy.Fine };

        /// <summary>
        /// Builds the three listeners and the timer before looking up the system services; the
        /// timer is created stopped and only SetTimeInterval starts it.
        /// </summary>
        private AndroidLocation()
        {
            _distanceListener = new LocationListener(LocationListener.LocationListenerType.Distance, this);
            var timeListener = new LocationListener(LocationListener.LocationListenerType.Time, this);
            _initListener = new LocationListener(LocationListener.LocationListenerType.Init, this);

            _timer = new System.Timers.Timer
            {
                AutoReset = true
            };
            _timer.Stop();
            // Elapsed runs on a thread-pool thread, and RequestSingleLocationUpdate posts the
            // request to the UI thread; when no provider matches _criteria any more, the tick
            // shuts tracking down, which also stops this timer.
            _timer.Elapsed += (sender, args) =>
            {
                if (CheckGpsEnabled())
                {
                    RequestSingleLocationUpdate(timeListener);
                }
                else
                    DisableLocationTracking();
            };

            _locationManager = (LocationManager)Application.Context.GetSystemService(Context.LocationService);
            var pm = (PowerManager)Application.Context.GetSystemService(Context.PowerService);
            _wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, "LocationPageCallHelper");
            _wakeLock.SetReferenceCounted(false);
        }

        /// <summary>
        /// The command is upper-cased and must name a PageScriptCallParameter, e.g. "gps_get"
        /// becomes GPS_GET. Any exception, including an unknown name, switches tracking off and
        /// answers null. Enum names not listed in the switch are ignored and get no result.
        /// </summary>
        private void HandleGps(PageEventArgs eventArgs)
        {
            var command = eventArgs.Command.ToUpper();
            try
            {
                if (!Enum.IsDefined(typeof(PageScriptCallParameter), command))
                    throw new Exception("Unknown Command: " + command);

                switch ((PageScriptCallParameter)Enum.Parse(typeof(PageScriptCallParameter), command))
                {
                    case PageScriptCallParameter.GPS_ON:
                        HandleGpsOn(eventArgs);
                        break;
                    case PageScriptCallParameter.GPS_OFF:
                        HandleGpsOff(eventArgs);
                        break;
                    case PageScriptCallParameter.GPS_GET:
                        HandleGpsGet(eventArgs);
                        break;
                }
            }
            catch (Exception ex)
            {
                DisableLocationTracking();
                eventArgs.Result?.SetResultValue(null);
            }
        }

        private void SetDefaults()
        {
            LocationCriteria = "";
            LocationIntervalActionCode = "";
            LocationIntervalMeters = 0;
            LocationIntervalMinutes = 0;
        }

        /// <summary>
        /// Returns early when tracking is already off, so repeated GPS_OFF or provider-loss events
        /// change nothing.
        /// </summary>
        private void DisableLocationTracking()
        {
            if (!TrackingActive)
                return;

            DebugUtil.Log("Location tracking disabled");
            // Defaults are cleared before the two setters run because their UI-thread code reads
            // the zeroed thresholds, forces activate to false, removes the distance subscription,
            // stops the timer and releases the wake lock.
            SetDefaults();
            SetTimeInterval(false);
            SetDistanceInterval(false);
            AppModel.Singleton.GpsManager.IsActive = false;
        }

        /// <summary>
        /// Entry points for native callers: they build the same PageEventArgs a page would send,
        /// with the settings in Parm0 to Parm3, and route them through HandleGps.
        /// </summary>
        public void HandleGpsOn(string actionCode, double minimumDistanceForScriptCall, double minimumTimeForScriptCallMinutes, string energyConsumption = "")
        {
            var eventArgs = new PageEventArgs(null, PageScriptCallParameter.GPS_ON.ToString(), actionCode, minimumDistanceForScriptCall, minimumTimeForScriptCallMinutes,
                energyConsumption, null, null, null, null, null);
            HandleGps(eventArgs);
        }
        
        public void HandleGpsOff()
        {
            var eventArgs = new PageEventArgs(null, PageScriptCallParameter.GPS_OFF.ToString(), null, null, null,
                null, null, null, null, null, null);
            HandleGps(eventArgs);
        }

        /// <summary>
        /// The provider check uses the criteria from the previous call, because the new power
        /// setting is only applied further down; if no provider is enabled, tracking is turned off
        /// instead.
        /// </summary>
        private void HandleGpsOn(PageEventArgs eventArgs)
        {
            try
            {
                if (CheckGpsEnabled())
                {
                    DebugUtil.Log("Location tracking activated");
                    var actionCode = eventArgs.Parm0 == null ? "" : eventArgs.Parm0.ToString();
                    // Parm1 must parse as an integer, so "12.5" or "abc" become 0; Parm2 accepts
                    // fractions, e.g. "0.5" gives a 30000 ms timer, parsed with the current
                    // culture.
                    int intervalMeter = eventArgs.Parm1 == null ? 0 : GetIntParam(eventArgs.Parm1);
                    double intervalMinutes = eventArgs.Parm2 == null ? 0 : GetDoubleParam(eventArgs.Parm2);
                    var energyConsumption = eventArgs.Parm3 == null ? "" : eventArgs.Parm3.ToString().ToUpper();

                    // With neither threshold given, tracking falls back to a 10 meter distance
                    // trigger, so a bare GPS_ON still starts tracking.
                    if (intervalMeter == 0 && intervalMinutes == 0)
                    {
                        intervalMeter = 10;
                    }

                    // Settings are applied only when one of them differs from GpsManager;
                    // repeating GPS_ON with identical values leaves running subscriptions alone
                    // and requests no new initial location.
                    if (actionCode != LocationIntervalActionCode || intervalMeter != LocationIntervalMeters || intervalMinutes != LocationIntervalMinutes || energyConsumption != LocationCriteria)
                    {
                        LocationIntervalActionCode = actionCode;
                        LocationIntervalMeters = intervalMeter;
                        LocationIntervalMinutes = intervalMinutes;
                        LocationCriteria = energyConsumption;
                        // LOW_POWER builds criteria with only a medium power requirement and no
                        // accuracy; everything else, including an empty value, asks for fine
                        // accuracy.
                        if (LocationCriteria == "LOW_POWER")
                            _criteria = new Criteria
                            {
                                PowerRequirement = Power.Medium
                            };
                        else
                            _criteria = new Criteria
                            {
                                Accuracy = Accuracy.Fine
                            };

                        // Runs on the UI thread so the setters and the initial request share the
                        // main looper; the initial location arrives on _initListener, whose type
                        // is neither Distance nor Time, so OnLocationChanged pauses both triggers
                        // before re-arming them.
                        ThreadingUtil.RunOnUiThread(() =>
                        {
                            SetDistanceInterval(true);
                            SetTimeInterval(true);

                            if (TrackingActive)
                            {
                                AppModel.Singleton.GpsManager.IsActive = true;
                                RequestSingleLocationUpdate(_initListener);
                            }
                        });
                    }
                }
                else
                {
                    DisableLocationTracking();
                }
            }
            catch (Exception ex)
            { }
            finally
            {
                // GPS_ON always answers null, whether the settings changed, providers were off or
                // an exception was swallowed.
                eventArgs.Result?.SetResultValue(null);
            }
        }

        private void HandleGpsOff(PageEventArgs eventArgs)
        {
            DisableLocationTracking();
            eventArgs.Result.SetResultValue(null);
        }

        private void HandleGpsGet(PageEventArgs eventArgs)
        {
            // Parm0 names the value to read and is lower-cased, so keys are case-insensitive.
            var type = eventArgs.Parm0.ToString().ToLower();
            var result = GetGpsGetResult(type);
            DebugUtil.Log("GPS_GET: " + type + " returned: " + result);
            eventArgs.Result.SetResultValue(result);
        }

        /// <summary>
        /// Setting keys are answered even before any location exists, and isactive reflects the
        /// thresholds, not GpsManager.IsActive. Location keys return -1 until a location arrives,
        /// as do missing altitude, bearing or speed; unknown keys return null. After a bare GPS_ON,
        /// minimumdistance gives 10.
        /// </summary>
        private object GetGpsGetResult(string type)
        {
            switch (type)
            {
                case "actioncode": return LocationIntervalActionCode;
                case "isactive": return TrackingActive;
                case "minimumtime": return LocationIntervalMinutes;
                case "minimumdistance": return LocationIntervalMeters;
            }
            if (_lastKnownLocation == null)
                return -1;

            switch (type)
            {
                case "accuracy": return (int)_lastKnownLocation.Accuracy;
                case "longitude": return _lastKnownLocation.Longitude;
                case "latitude": return _lastKnownLocation.Latitude;
                case "altitude": return _lastKnownLocation.HasAltitude ? (int)_lastKnownLocation.Altitude : -1;
                case "course": return _lastKnownLocation.HasBearing ? _lastKnownLocation.Bearing : -1;
                case "speed": return _lastKnownLocation.HasSpeed ? _lastKnownLocation.Speed : -1;
            }
            return null;
        }

        /// <summary>
        /// A zero distance or no matching provider overrides the argument to false, and nothing is
        /// called when the result equals the current state, so re-arming an active subscription
        /// does nothing.
        /// </summary>
        private void SetDistanceInterval(bool activate)
        {
            ThreadingUtil.RunOnUiThread(() =>
            {
                if (LocationIntervalMeters <= 0 || !CheckGpsEnabled())
                    activate = false;

                if (activate == _distanceIntervalActive)
                    return;

                try
                {
                    if (activate)
                    {
                        _distanceListener.IgnoreOneEvent = true;
                        // Updates come at most once per minute and only after a move of
                        // LocationIntervalMeters, delivered on the main looper.
                        _locationManager.RequestLocationUpdates(
                            MILLISECONDS_IN_A_MINUTE, 
                            LocationIntervalMeters,
                            _criteria,
                            _distanceListener,
                            Android.OS.Looper.MainLooper);
                    }
                    else
                    {
                        _locationManager.RemoveUpdates(_distanceListener);
                    }
                    _distanceIntervalActive = activate;
                }
                catch (Exception ex)
                {
                    // A failed registration or removal shuts tracking down entirely.
                    DebugUtil.LogError("Requesting Location updates failed:  " + ex.Message);
                    DisableLocationTracking();
                }
            });
        }

        /// <summary>
        /// The wake lock follows the configured minutes and provider state, not the argument: with
        /// minutes above zero and a provider present it is acquired even while the timer is being
        /// stopped, so it stays held between a location and re-arming.
        /// </summary>
        private void SetTimeInterval(bool activate)
        {
            ThreadingUtil.RunOnUiThread(() =>
            {
                if (LocationIntervalMinutes <= 0 || !CheckGpsEnabled())
                {
                    activate = false;
                    if (_wakeLock.IsHeld)
                        _wakeLock.Release();
                }
                else
                {
                    if (!_wakeLock.IsHeld)
                        _wakeLock.Acquire();
                }

                // A running timer whose interval no longer matches is stopped first so the next
                // block restarts it; moving from 5 to 2 minutes replaces 300000 ms with 120000 ms.
                if (activate && _timeIntervalActive && _timer.Interval != LocationIntervalMinutes * MILLISECONDS_IN_A_MINUTE)
                {
                    _timeIntervalActive = false;
                    _timer.Stop();
                }

                if (activate != _timeIntervalActive)
                {
                    if (activate)
                    {
                        _timer.Interval = LocationIntervalMinutes * MILLISECONDS_IN_A_MINUTE;
                        _timer.Start();
                        _timeIntervalActive = true;
                    }
                    else
                    {
                        _timer.Stop();
                        _timeIntervalActive = false;
                    }
                }
            });
        }

        private void RequestSingleLocationUpdate(LocationListener listener)
        {
            ThreadingUtil.RunOnUiThread(() =>
            {
                // Asks for one location with the current criteria; the answer arrives on the main
                // looper through the given listener.
                _locationManager.RequestSingleUpdate(_criteria, listener, Android.OS.Looper.MainLooper);
            });
        }

        #endregion

        /// <summary>
        /// Null or text that int.TryParse rejects yields 0, so bad input reads as no threshold
        /// instead of throwing.
        /// </summary>
        private int GetIntParam(object value)
        {
            if (value == null)
                return 0;
            if (!int.TryParse(value.ToString(), out int result))
                return 0;
            return result;
        }

        private double GetDoubleParam(object value)
        {
            if (value == null)
                return 0;
            if (!double.TryParse(value.ToString(), out double result))
                return 0;
            return result;
        }

        /// <summary>
        /// True when at least one enabled provider satisfies _criteria, so the answer depends on
        /// the current power setting.
        /// </summary>
        private bool CheckGpsEnabled()
        {
            var providers = _locationManager.GetProviders(_criteria, true);
            return providers.Count > 0;
        }

        /// <summary>
        /// Each location pauses the triggers other than its own: a time location removes the
        /// distance subscription, a distance location stops the timer, an init location does both.
        /// The background task then re-arms both, so with 5 minutes set, a distance location at
        /// minute 3 moves the next timed request to minute 8.
        /// </summary>
        private void OnLocationChanged(Location location, LocationListener.LocationListenerType type)
        {
            DebugUtil.Log("Location was updated");
            _lastKnownLocation = location;
            if (type != LocationListener.LocationListenerType.Distance)
                SetDistanceInterval(false);
            if (type != LocationListener.LocationListenerType.Time)
                SetTimeInterval(false);

            System.Threading.Tasks.Task.Factory.StartNew(() =>
            {
                // Runs off the UI thread; missing altitude, speed or bearing are sent as -1 and
                // altitude is truncated to whole meters.
                AppModel.Singleton.GpsManager.ProcessLocation(new EldeNo.CrossPlatformManagers.Gps.Location
                {
                    Longitude = location.Longitude,
                    Latitude = location.Latitude,
                    Altitude = (int)(location.HasAltitude ? location.Altitude : -1),
                    Accuracy = location.Accuracy,
                    Speed = location.HasSpeed ? location.Speed : -1,
                    Course = location.HasBearing ? location.Bearing : -1
                });
                // Re-arming happens only after ProcessLocation returns.
                SetDistanceInterval(true);
                SetTimeInterval(true);
            });
        }

        private void OnProviderDisabled()
        {
            // Provider loss is ignored when tracking is off or when another provider still matches
            // _criteria.
            if (TrackingActive && !CheckGpsEnabled())
                DisableLocationTracking();
        }
    }

    /// <summary>
    /// Wi-Fi takes precedence in every check; otherwise a connected active network is ranked by its
    /// subtype name.
    /// </summary>
    public static class AndroidNetwork
    {
        #region Contants

        private const string NETWORK_RESULT_NO_NETWORK = "NO_NETWORK";
        private const string NETWORK_RESULT_2G = "2G";
        private const string NETWORK_RESULT_3G = "3G";
        private const string NETWORK_RESULT_4G = "4G";
        private const string NETWORK_RESULT_WIFI = "WIFI";
        private const string NETWORK_RESULT_NR = "5G";

        private const string NETWORK_SUBTYPE_Evdo0 = "EVDO0";
        private const string NETWORK_SUBTYPE_EvdoA = "EVDOA";
        private const string NETWORK_SUBTYPE_Hspa = "HSPA";
        private const string NETWORK_SUBTYPE_Hsdpa = "HSDPA";
        private const string NETWORK_SUBTYPE_Hsupa = "HSUPA";
        private const string NETWORK_SUBTYPE_Umts = "UMTS";
        private const string NETWORK_SUBTYPE_Ehrpd = "EHRPD";
        private const string NETWORK_SUBTYPE_EvdoB = "EVDOB";
        private const string NETWORK_SUBTYPE_Hspap = "HSPAP";
        private const string NETWORK_SUBTYPE_Lte = "LTE";
        private const string NETWORK_SUBTYPE_4G = "4G";
        private const string NETWORK_SUBTYPE_NR = "NR";

        #endregion

        public static bool IsMinimum(string min) => HandleGetIsMinNetwork(min);
        /// <summary>
        /// From BuildVersionCodes.O on, id is passed to GetImei; earlier versions ignore id and
        /// return DeviceId. Any failure, including a missing service, is logged and yields an empty
        /// string.
        /// </summary>
        public static string GetIMEIFromId(int id)
        {
            try
            {
                var service = (Android.Telephony.TelephonyManager)Android.App.Application.Context.GetSystemService(
                    Android.Content.Context.TelephonyService);
                if (service == null)
                    throw new Exception("Could not load TelephonyService");

                if (Android.OS.Build.VERSION.SdkInt >= Android.OS.BuildVersionCodes.O)
                    return service.GetImei(id);

                return service.DeviceId;
            }
            catch (Exception ex)
            {
                DebugUtil.LogError($"AndroidNetwork->GetIMEINumber, exception:{ex.Message}, stack:{ex.StackTrace}");
            }

            return "";
        }
        public static string GetStatus() => HandleGetNetwork();
        #region private methods

        /// <summary>
        /// Looked up once when the class is first used and shared by every method here.
        /// </summary>
        private static readonly Android.Net.ConnectivityManager _connMgr = (Android.Net.ConnectivityManager)
            Android.App.Application.Context.GetSystemService(Android.Content.Context.ConnectivityService);
        /// <summary>
        /// Returns 1 for Wi-Fi, 0 when offline, and maps tiers 1 to 4 onto 33 down to 30, e.g. LTE
        /// (tier 3) gives 31; a missing subtype name (tier 0) gives 0.
        /// </summary>
        public static int GetCurrentNetworkForAsyncDownload()
        {
            var wifiInfo = _connMgr.GetNetworkInfo(Android.Net.ConnectivityType.Wifi);
            if (wifiInfo != null && wifiInfo.IsConnected)
                return 1;
            if (_connMgr.ActiveNetworkInfo == null || !_connMgr.ActiveNetworkInfo.IsConnected)
                return 0;
            switch (GetCurrentNetworkSpeedFromTelephony())
            {
                case 1: return 33;
                case 2: return 32;
                case 3: return 31;
                case 4: return 30;
            }

            return 0;
        }


        /// <summary>
        /// Null yields false and Wi-Fi always passes. For mobile, 2G requires tier 1, 3G tier 2, 4G
        /// tier 3 and 5G tier 4; any other name leaves 0, which every connection meets. Example:
        /// "3g" requires 2, so HSPA (2) passes and EDGE (1) fails.
        /// </summary>
        private static bool HandleGetIsMinNetwork(object param)
        {
            if (param == null)
                return false;

            var wifiInfo = _connMgr.GetNetworkInfo(Android.Net.ConnectivityType.Wifi);
            if (wifiInfo != null && wifiInfo.IsConnected)
                return true;

            if (_connMgr.ActiveNetworkInfo == null || !_connMgr.ActiveNetworkInfo.IsConnected)
                return false;

            string parameter = param.ToString().ToUpper();
            int requiredConnectivity = 0;
            switch (parameter)
            {
                case NETWORK_RESULT_2G:
                    requiredConnectivity = 1;
                    break;
                case NETWORK_RESULT_3G:
                    requiredConnectivity = 2;
                    break;
                case NETWORK_RESULT_4G:
                    requiredConnectivity = 3;
                    break;
                case NETWORK_RESULT_NR:
                    requiredConnectivity = 4;
                    break;
            }

            return GetCurrentNetworkSpeedFromTelephony() >= requiredConnectivity;
        }

        /// <summary>
        /// Returns WIFI, a generation label, or NO_NETWORK when disconnected or when the subtype
        /// name is missing (tier 0).
        /// </summary>
        private static string HandleGetNetwork()
        {
            var wifiInfo = _connMgr.GetNetworkInfo(Android.Net.ConnectivityType.Wifi);
            if (wifiInfo != null && wifiInfo.IsConnected)
                return NETWORK_RESULT_WIFI;

            if (_connMgr.ActiveNetworkInfo == null || !_connMgr.ActiveNetworkInfo.IsConnected)
                return NETWORK_RESULT_NO_NETWORK;

            switch (GetCurrentNetworkSpeedFromTelephony())
            {
                case 1:
                    return NETWORK_RESULT_2G;
                case 2:
                    return NETWORK_RESULT_3G;
                case 3:
                    return NETWORK_RESULT_4G;
                case 4:
                    return NETWORK_RESULT_NR;
            }

            return NETWORK_RESULT_NO_NETWORK;
        }

        /// <summary>
        /// Compares the subtype name case-insensitively: the listed EVDO, HSPA, UMTS and EHRPD
        /// names give 2, LTE or 4G gives 3, NR gives 4, no name gives 0, and any other name gives
        /// 1, so unlisted technologies count as 2G.
        /// </summary>
        private static int GetCurrentNetworkSpeedFromTelephony()
        {
            if (_connMgr?.ActiveNetworkInfo?.SubtypeName == null)
                return 0;
            switch (_connMgr.ActiveNetworkInfo.SubtypeName.ToUpper())
            {
                case NETWORK_SUBTYPE_Evdo0:
                case NETWORK_SUBTYPE_EvdoA:
                case NETWORK_SUBTYPE_Hspa:
                case NETWORK_SUBTYPE_Hsdpa:
                case NETWORK_SUBTYPE_Hsupa:
                case NETWORK_SUBTYPE_Umts:
                case NETWORK_SUBTYPE_Ehrpd:
                case NETWORK_SUBTYPE_EvdoB:
                case NETWORK_SUBTYPE_Hspap:
                    return 2;
                case NETWORK_SUBTYPE_4G:
                case NETWORK_SUBTYPE_Lte:
                    return 3; //4G
                case NETWORK_SUBTYPE_NR:
                    return 4;
                default:
                    return 1; // 2G
            }
        }

        #endregion
    }

    public class SoundHandling
    {
        /// <summary>
        /// Copies the stream to a uniquely named temporary file and plays it, starting from the
        /// Prepared event. The file is deleted and finished is called after playback completes or
        /// after a failure, including a null stream. The returned Task ends once preparation is
        /// requested, not when playback ends.
        /// </summary>
        public static async System.Threading.Tasks.Task Play(Stream stream, Action finished)
        {
            var tempPath = Path.GetTempPath();
            var fileName = Path.Combine(tempPath, $"{Guid.NewGuid():n}.pm3");
            Android.Media.MediaPlayer mediaPlayer = null;
            try
            {
                if (stream == null) throw new Exception("Stream connot be null");
                await using (var fs = File.OpenWrite(fileName))
                {
                    await stream.CopyToAsync(fs);
                    mediaPlayer = new Android.Media.MediaPlayer();
                    mediaPlayer.Prepared += (s, e) => { mediaPlayer.Start(); };
                    // The player is released before the temporary file is deleted.
                    mediaPlayer.Completion += (sender, args) => { mediaPlayer.Release(); DeleteTempSoundFile(fileName, finished); };

                    await mediaPlayer.SetDataSourceAsync(fileName);
                    mediaPlayer.PrepareAsync();
                }

            }
            catch (Exception ex)
            {
                DebugUtil.LogError($"SoundHandling->Play, exception:{ex.Message}, stack:{ex.StackTrace}");
                mediaPlayer?.Release();
                DeleteTempSoundFile(fileName, finished);
            }
        }

        /// <summary>
        /// Deletes the file only if it exists, then calls finished when one was given.
        /// </summary>
        private static readonly Action<string, Action> DeleteTempSoundFile = (f, finished) =>
        {
            if (File.Exists(f))
                File.Delete(f);
            finished?.Invoke();
        };
    }

    public class EmailHandling
    {
        public static void SendEmail(string recipient, string cc, string bcc, string subject, string body, string attachmentPath, Action<object> setResultDelegate = null, string[] attachmentsPath = null)
        {
            // Sends through the last recorded activity; with none recorded the call does nothing
            // and setResultDelegate is not invoked here.
            if (NotificationHelper.LastActivity != null)
                AndroidHelper.SendMail(NotificationHelper.LastActivity, recipient, cc, bcc, subject, body, attachmentPath, setResultDelegate, attachmentsPath);
        }
    }
}
