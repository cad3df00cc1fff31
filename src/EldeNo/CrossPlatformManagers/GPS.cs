/*
 * Decides for each location fix whether to just store it or to run the configured action code,
 * based on how far the device moved and how long since the last script call. ProcessLocation and
 * Get take the same lock, and RunScript runs inside it. RunScript queues the code on the active
 * online page, or keeps it in RunActionCodeAfterSync while a sync is active, and calls Off after
 * repeated failures.
 */
using System;
using EldeNo.Model;

namespace EldeNo.CrossPlatformManagers
{
    /// <summary>
    /// can only execute 1 script!!
    /// always only retrieve data of 1 attribute per OnGpsExecuteScriptThreshold with given ActionCode, e.g. 
    ///       OnGpsExecuteScriptThreshold(1, 500, 'TestCode') -> will call 'TestCode' on every update -> will overwrite Latitude, Longitude,... attributes every time
    ///       OnGpsExecuteScriptThreshold(1, 500, '') -> will only update the local gps-values (Latitude,Longitude...) but won't call any 'TestCode'
    /// </summary>
    public class Gps
    {
        public Action<String, double, double, String> On;
        public Action Off;

        public double MinimumDistanceForScriptCall { get; set; }
        public double MinimumTimeForScriptCallMinutes { get; set; }
        public string ActionCode { get; set; }
        public string EnergyConsumption { get; set; }
        public bool IsActive { get; set; }
        private DateTime LastDtScriptCall { get; set; }
        public Location LastLocationForScriptCall { get; set; }
        public string RunActionCodeAfterSync { get; set; }
        private int _errorCount;
        private readonly object locker = new object();

        /// <summary>
        /// Zeroes both thresholds and clears the action code, so the next ProcessLocation only
        /// stores fixes; it also clears the stored fix and the failure count.
        /// </summary>
        public void ResetVars()
        {
            MinimumTimeForScriptCallMinutes = MinimumDistanceForScriptCall = 0;
            EnergyConsumption = null;
            ActionCode = null;
            IsActive = false;
            LastDtScriptCall = DateTime.MinValue;
            LastLocationForScriptCall = null;
            _errorCount = 0;
            RunActionCodeAfterSync = "";
        }

        private bool OnlyUpdateLocationData => MinimumDistanceForScriptCall == 0 &&
                                               MinimumTimeForScriptCallMinutes == 0 &&
                                               string.IsNullOrEmpty(ActionCode);

        /// <summary>
        /// Checks in order: update-only mode, first fix, distance, then time; the first check that
        /// passes runs the script. With an action code but both thresholds at 0, only the first fix
        /// after a reset runs it.
        /// </summary>
        public void ProcessLocation(Location loc)
        {
            lock (locker)
            {
                if (OnlyUpdateLocationData) // no script-call -> simply update location data
                {
                    LastLocationForScriptCall = loc;
                    return;
                }

                if (LastLocationForScriptCall == null)
                {
                    RunScript(loc);
                    return;
                }

                if (MinimumDistanceForScriptCall > 0)
                {
                    // Scales the degree differences by fixed factors and takes the straight-line
                    // length; e.g. a change of 0.001 in both longitude and latitude gives 71.5 and
                    // 111.3, so about 132.3, compared with MinimumDistanceForScriptCall.
                    var gLong = 71500 * (loc.Longitude - LastLocationForScriptCall.Longitude);
                    var gLat = 111300 * (loc.Latitude - LastLocationForScriptCall.Latitude);
                    var gDist = Math.Sqrt(gLong * gLong + gLat * gLat);
                    if (gDist >= MinimumDistanceForScriptCall)
                    {
                        RunScript(loc);
                        return;
                    }
                }

                // Reached when distance did not trigger; a time threshold of 0 turns the time
                // check off.
                if (MinimumTimeForScriptCallMinutes == 0) return;
                if (LastDtScriptCall.AddMinutes(MinimumTimeForScriptCallMinutes) <= DateTime.Now)
                    RunScript(loc);
            }
        }
        public class Location
        {
            public double Longitude;
            public double Latitude;
            public double Altitude;
            public double Accuracy;
            public double? Speed;
            public double Course;
        }

        /// <summary>
        /// Returns a setting or a field of the stored fix by case-insensitive key. With no stored
        /// fix, any other key yields 0; with one stored, an unknown key reaches the exception, and
        /// speed may be null.
        /// </summary>
        public object Get(string what)
        {
            lock (locker)
            {
                switch (what.ToLower())
                {
                    case "actioncode":
                        return ActionCode;
                    case "isactive":
                        return IsActive;
                    case "minimumtime":
                        return MinimumTimeForScriptCallMinutes;
                    case "minimumdistance":
                        return MinimumDistanceForScriptCall;
                }
                if (LastLocationForScriptCall == null) return 0;
                switch (what.ToLower())
                {
                    case "accuracy":
                        return LastLocationForScriptCall.Accuracy;
                    case "altitude":
                        return LastLocationForScriptCall.Altitude;
                    case "longitude":
                        return LastLocationForScriptCall.Longitude;
                    case "latitude":
                        return LastLocationForScriptCall.Latitude;
                    case "course":
                        return LastLocationForScriptCall.Course;
                    case "speed":
                        return LastLocationForScriptCall.Speed;
                }
            }
            throw new Exception("no parameter found for :" + what);
        }

        /// <summary>
        /// Stores the fix as the reference point before dispatching, so later distance checks
        /// measure from it; this happens even when the dispatch then fails.
        /// </summary>
        private void RunScript(Location currentLocation)
        {
            try
            {
                // More than 20 consecutive failures switch GPS off, and this return also skips the
                // time stamp.
                if (_errorCount > 20)
                {
                    Off();
                    return;
                }
                LastLocationForScriptCall = currentLocation;
                if (AppModel.Singleton.SyncModel.SyncProcessIsActive)
                {
                    RunActionCodeAfterSync = ActionCode;
                }
                else
                {
                    var olpm = AppModel.Singleton.PageModels.GetActivePageModel() as OnlinePageModel;
                    olpm?.EnqueueScriptOnPage(ActionCode, null);
                }
                // Any run without an exception resets the failure count, including one where no
                // page was found to queue on.
                _errorCount = 0;
            }
            catch (Exception ex)
            {
                DebugUtil.LogError("CrossPlatformManagers.Gps->RunScript, exception:" + ex.Message+", stack:"+ex.StackTrace);
                _errorCount++;
            }
            LastDtScriptCall = DateTime.Now;
        }
    }
}
