// Stand-in for the Android platform (Android.OS, Android.Runtime, Android.Util), written from the app's calls:
// bundles, the UI thread's message queue (Looper), build and process information.
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Android.App;

namespace Android.OS
{
    public interface IParcelable
    {
    }

    public interface IBinder
    {
    }

    /// <summary>Typed values by key.</summary>
    public class Bundle : Java.Lang.Object, IParcelable
    {
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        public Bundle() { }

        internal void Put(string key, object value) => _values[key] = value;
        internal object Get(string key) => key != null && _values.TryGetValue(key, out var v) ? v : null;
        internal void PutAll(Bundle other) { foreach (var kv in other._values) _values[kv.Key] = kv.Value; }

        public ICollection<string> KeySet() => _values.Keys.ToList();
        public bool ContainsKey(string key) => _values.ContainsKey(key);
        public void Remove(string key) => _values.Remove(key);

        public void PutInt(string key, int value) => Put(key, value);
        public int GetInt(string key) => GetInt(key, 0);
        public int GetInt(string key, int defaultValue) => Get(key) is int i ? i : defaultValue;
        public void PutLong(string key, long value) => Put(key, value);
        public long GetLong(string key) => Get(key) is long l ? l : 0;
        public void PutBoolean(string key, bool value) => Put(key, value);
        public bool GetBoolean(string key) => Get(key) is bool b && b;
        public void PutString(string key, string value) => Put(key, value);
        public string GetString(string key) => Get(key) as string;
        public string GetString(string key, string defaultValue) => Get(key) as string ?? defaultValue;
        public void PutFloat(string key, float value) => Put(key, value);
        public float GetFloat(string key) => Get(key) is float f ? f : 0f;
        public void PutIntArray(string key, int[] value) => Put(key, value);
        public int[] GetIntArray(string key) => Get(key) as int[];
        public void PutParcelable(string key, IParcelable value) => Put(key, value);
        public Java.Lang.Object GetParcelable(string key) => Get(key) as Java.Lang.Object;
        public void PutParcelableArray(string key, IParcelable[] value) => Put(key, value);
        public IParcelable[] GetParcelableArray(string key) => Get(key) as IParcelable[];
    }

    /// <summary>
    /// The UI thread's message queue. The device program pumps it (AndroidSystem.Pump); posts from any thread land
    /// here, in order of their due time.
    /// </summary>
    public sealed class Looper : Java.Lang.Object
    {
        readonly List<(long due, long seq, Action action)> _queue = new List<(long, long, Action)>();
        long _seq;

        Looper() { }

        public static Looper MainLooper { get; } = new Looper();

        public static Looper MyLooper() => Thread.CurrentThread == AndroidSystem.UiThread ? MainLooper : null;

        public Thread Thread => AndroidSystem.UiThread;
        public bool IsCurrentThread => Thread.CurrentThread == AndroidSystem.UiThread;

        internal void Post(Action action, long delayMillis)
        {
            lock (_queue)
            {
                _queue.Add((SystemClock.UptimeMillis() + Math.Max(0, delayMillis), _seq++, action));
                Monitor.PulseAll(_queue);
            }
        }

        internal void Remove(Action action)
        {
            lock (_queue) _queue.RemoveAll(m => m.action == action);
        }

        /// <summary>Messages not yet run (due or later).</summary>
        public int PendingCount { get { lock (_queue) return _queue.Count; } }

        /// <summary>Runs every message that is due, waiting up to timeoutMs for one to become due; returns how many ran.</summary>
        internal int RunPending(int timeoutMs)
        {
            var until = SystemClock.UptimeMillis() + timeoutMs;
            int ran = 0;
            while (true)
            {
                Action next = null;
                lock (_queue)
                {
                    var now = SystemClock.UptimeMillis();
                    if (_queue.Count > 0)
                    {
                        var first = _queue.OrderBy(m => m.due).ThenBy(m => m.seq).First();
                        if (first.due <= now)
                        {
                            _queue.Remove(first);
                            next = first.action;
                        }
                        else if (ran == 0 && now < until)
                            Monitor.Wait(_queue, (int)Math.Min(first.due, until) - (int)now);
                        else
                            return ran;
                    }
                    else if (ran == 0 && now < until)
                        Monitor.Wait(_queue, (int)(until - now));
                    else
                        return ran;
                }
                if (next != null)
                {
                    // An exception that escapes a message goes to the app's handler first, as on Android.
                    try { next(); }
                    catch (System.Exception ex) when (Android.Runtime.AndroidEnvironment.Raise(ex)) { }
                    ran++;
                }
            }
        }
    }

    /// <summary>Posts work to a looper's queue (the main looper by default).</summary>
    public class Handler : Java.Lang.Object
    {
        readonly Looper _looper;
        public Handler() : this(Looper.MainLooper) { }
        public Handler(Looper looper) { _looper = looper ?? Looper.MainLooper; }
        /// <summary>
        /// Always true; Android returns false when the looper is quitting.
        /// </summary>
        public bool Post(Action action) { _looper.Post(action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { _looper.Post(action, delayMillis); return true; }
        public void RemoveCallbacks(Action action) => _looper.Remove(action);
    }

    public class CancellationSignal : Java.Lang.Object
    {
        public bool IsCanceled { get; private set; }
        public event EventHandler CancelEvent;
        public void Cancel()
        {
            if (IsCanceled) return;
            IsCanceled = true;
            CancelEvent?.Invoke(this, EventArgs.Empty);
        }
    }

    public enum BuildVersionCodes
    {
        L = 21, M = 23, N = 24, O = 26, P = 28, Q = 29, R = 30, S = 31, Tiramisu = 33, UpsideDownCake = 34,
    }

    public static class Build
    {
        public static string Model { get; } = "Device stand-in";
        public static string Manufacturer { get; } = "Brararia";

        public static class VERSION
        {
            /// <summary>
            /// Fixed at Android 14, API 34, whatever machine runs the stub.
            /// </summary>
            public static string Release { get; } = "14";
            public static BuildVersionCodes SdkInt { get; } = BuildVersionCodes.UpsideDownCake;
        }
    }

    public static class SystemClock
    {
        static readonly Stopwatch s_boot = Stopwatch.StartNew();
        public static long ElapsedRealtime() => s_boot.ElapsedMilliseconds;
        /// <summary>
        /// Both clocks read one stopwatch started on first use, so they are equal and start near
        /// zero; on Android both count from boot and uptimeMillis stops during deep sleep.
        /// </summary>
        public static long UptimeMillis() => s_boot.ElapsedMilliseconds;
    }

    public static class Process
    {
        public static int MyPid() => Environment.ProcessId;

        /// <summary>Ending the own process ends the program.</summary>
        public static void KillProcess(int pid)
        {
            // Other process ids are ignored, and Environment.Exit runs ProcessExit handlers,
            // unlike Android's kill signal.
            if (pid == Environment.ProcessId)
                Environment.Exit(0);
        }
    }

    [Flags]
    public enum WakeLockFlags { Partial = 1, Full = 26 }

    public class PowerManager : Java.Lang.Object
    {
        /// <summary>
        /// Flags and tag are ignored; the lock only counts and keeps no device awake.
        /// </summary>
        public WakeLock NewWakeLock(WakeLockFlags levelAndFlags, string tag) => new WakeLock();

        public class WakeLock : Java.Lang.Object
        {
            int _count;
            bool _counted = true;
            public bool IsHeld => _count > 0;
            public void Acquire() => _count = _counted ? _count + 1 : 1;
            /// <summary>
            /// Extra releases stop at zero, while Android's reference-counted WakeLock throws
            /// RuntimeException when under-locked.
            /// </summary>
            public void Release() => _count = _counted ? Math.Max(0, _count - 1) : 0;
            public void SetReferenceCounted(bool value) => _counted = value;
        }
    }
}

namespace Android.Runtime
{
    public enum JniHandleOwnership { DoNotTransfer = 0, TransferLocalRef = 1, TransferGlobalRef = 2 }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : System.Attribute
    {
    }

    public static class ResourceIdManager
    {
        /// <summary>Resource ids are compile-time constants here: nothing to update.</summary>
        public static void UpdateIdValues() { }
    }

    public class RaiseThrowableEventArgs : EventArgs
    {
        public RaiseThrowableEventArgs(System.Exception exception) { Exception = exception; }
        public System.Exception Exception { get; }
        public bool Handled { get; set; }
    }

    /// <summary>Exceptions that escape a UI message: the device program reports them through Raise.</summary>
    public static class AndroidEnvironment
    {
        public static event EventHandler<RaiseThrowableEventArgs> UnhandledExceptionRaiser;

        /// <summary>Offers the exception to the app's handler; true when it handled it.</summary>
        public static bool Raise(System.Exception exception)
        {
            var args = new RaiseThrowableEventArgs(exception);
            UnhandledExceptionRaiser?.Invoke(null, args);
            return args.Handled;
        }
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}

namespace Android.Util
{
    public enum DisplayMetricsDensity { Low = 120, Medium = 160, High = 240, Xhigh = 320, Xxhigh = 480, Xxxhigh = 640 }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }
        public DisplayMetricsDensity DensityDpi { get; set; }
        /// <summary>
        /// The font scale is ignored, though Android multiplies it in.
        /// </summary>
        public float ScaledDensity => Density;
        public int WidthPixels { get; set; }
        public int HeightPixels { get; set; }
    }

    public class TypedValue : Java.Lang.Object
    {
        public int ResourceId { get; set; }
        public int Data { get; set; }

        /// <summary>
        /// Pt, In and Mm come back unchanged, while Android converts them with the metrics' xdpi.
        /// </summary>
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics) =>
            unit == ComplexUnitType.Dip || unit == ComplexUnitType.Sp ? value * metrics.Density : value;
    }

    public enum ComplexUnitType { Px = 0, Dip = 1, Sp = 2, Pt = 3, In = 4, Mm = 5 }

    public interface IAttributeSet
    {
    }

    [Flags]
    public enum Base64Flags { Default = 0, NoPadding = 1, NoWrap = 2 }

    public static class Base64
    {
        /// <summary>
        /// Flags are ignored; unpadded input throws FormatException here, while Android's decoder
        /// accepts it and throws IllegalArgumentException for bad input.
        /// </summary>
        public static byte[] Decode(string str, Base64Flags flags) => Convert.FromBase64String(str.Trim());
    }
}
