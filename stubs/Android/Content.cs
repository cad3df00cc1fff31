// Stand-in for the Android platform (Android.Content, .PM, .Res), written from the app's calls: contexts, intents
// with extras, shared preferences stored on disk, the clipboard, package and resource information.
using System.Linq;
using System.Reflection;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Util;
using Java.Util.Concurrent;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string ClipboardService = "clipboard";
        public const string ConnectivityService = "connectivity";
        public const string InputMethodService = "input_method";
        public const string LocationService = "location";
        public const string NotificationService = "notification";
        public const string PowerService = "power";
        public const string TelephonyService = "phone";
        public const string WindowService = "window";

        static readonly Dictionary<string, Java.Lang.Object> s_services = new Dictionary<string, Java.Lang.Object>();

        public virtual Context ApplicationContext => Android.App.Application.Context ?? this;
        public PackageManager PackageManager => PackageManager.Instance;
        public string PackageName => AndroidSystem.PackageName;
        public Resources Resources => Resources.System;
        public ContentResolver ContentResolver { get; } = new ContentResolver();
        public AssetManager Assets { get; } = new AssetManager();
        public ApplicationInfo ApplicationInfo => PackageManager.GetApplicationInfo(PackageName, 0);
        public IExecutor MainExecutor => MainThreadExecutor.Instance;
        public Resources.Theme Theme { get; } = new Resources.Theme();
        public Java.IO.File FilesDir => Dir("files");
        public Java.IO.File CacheDir => Dir("cache");

        static Java.IO.File Dir(string name)
        {
            var path = System.IO.Path.Combine(AndroidSystem.DataDir, name);
            System.IO.Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }

        public Java.IO.File GetExternalFilesDir(string type) => Dir(type == null ? "external" : System.IO.Path.Combine("external", type));

        /// <summary>One instance per service name, as the system hands out.</summary>
        public Java.Lang.Object GetSystemService(string name)
        {
            lock (s_services)
            {
                if (!s_services.TryGetValue(name, out var service))
                {
                    service = name switch
                    {
                        ClipboardService => new ClipboardManager(),
                        ConnectivityService => new Android.Net.ConnectivityManager(),
                        InputMethodService => new Android.Views.InputMethods.InputMethodManager(),
                        LocationService => Android.Locations.LocationManager.Instance,
                        NotificationService => new NotificationManager(),
                        PowerService => new PowerManager(),
                        TelephonyService => new Android.Telephony.TelephonyManager(),
                        WindowService => Android.Views.WindowManagerImpl.Instance,
                        _ => null,
                    };
                    s_services[name] = service;
                }
                return service;
            }
        }

        public ISharedPreferences GetSharedPreferences(string name, FileCreationMode mode) => SharedPreferences.Get(name);

        public virtual void StartActivity(Intent intent) => AndroidSystem.StartActivity(this, intent, -1);

        /// <summary>Creates the service once and hands it each start.</summary>
        public ComponentName StartService(Intent intent)
        {
            AndroidSystem.Post(() =>
            {
                var service = Service.Running.FirstOrDefault(s => s.GetType() == intent.ComponentType);
                if (service == null)
                {
                    service = (Service)Activator.CreateInstance(intent.ComponentType);
                    Service.Running.Add(service);
                    service.OnCreate();
                }
                // The start id passed here is the number of running services, not a counter of
                // this service's starts as on Android, so two starts of one service can receive
                // the same id.
                service.OnStartCommand(intent, 0, Service.Running.Count);
            });
            return new ComponentName(PackageName, intent.ComponentType.FullName);
        }

        /// <summary>The stand-in device grants every permission.</summary>
        public Permission CheckCallingOrSelfPermission(string permission) => Permission.Granted;
        public Permission CheckSelfPermission(string permission) => Permission.Granted;

        /// <summary>
        /// The body is empty, so no grant is recorded or checked later; on Android this grants the
        /// named package access to the URI.
        /// </summary>
        public void GrantUriPermission(string toPackage, Android.Net.Uri uri, ActivityFlags modeFlags) { }
    }

    public class ContextWrapper : Context
    {
    }

    sealed class MainThreadExecutor : Java.Lang.Object, IExecutor
    {
        public static readonly MainThreadExecutor Instance = new MainThreadExecutor();
        public void Execute(Java.Lang.IRunnable command) => Looper.MainLooper.Post(command.Run, 0);
    }

    /// <summary>Content URIs of the stand-in name files by their path (FileProvider, the device program's chosen files).</summary>
    public class ContentResolver : Java.Lang.Object
    {
        public System.IO.Stream OpenInputStream(Android.Net.Uri uri) => System.IO.File.OpenRead(uri.Path);
        public System.IO.Stream OpenOutputStream(Android.Net.Uri uri) => System.IO.File.Create(uri.Path);
    }

    public class ComponentName : Java.Lang.Object
    {
        public ComponentName(string package, string className) { PackageName = package; ClassName = className; }
        public string PackageName { get; }
        public string ClassName { get; }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 0x1,
        GrantWriteUriPermission = 0x2,
        ClearTask = 0x8000,
        ReorderToFront = 0x20000,
        ClearTop = 0x4000000,
        NewTask = 0x10000000,
        NoHistory = 0x40000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionSendMultiple = "android.intent.action.SEND_MULTIPLE";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionCreateDocument = "android.intent.action.CREATE_DOCUMENT";
        public const string CategoryOpenable = "android.intent.category.OPENABLE";
        public const string ExtraTitle = "android.intent.extra.TITLE";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryBrowsable = "android.intent.category.BROWSABLE";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraCc = "android.intent.extra.CC";
        public const string ExtraBcc = "android.intent.extra.BCC";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        public const string ExtraStream = "android.intent.extra.STREAM";

        readonly List<string> _categories = new List<string>();

        public Intent() { }
        public Intent(string action) { Action = action; }
        public Intent(Context packageContext, Type type) { ComponentType = type; }

        /// <summary>The activity or service class named by the intent; null for an intent to another app.</summary>
        public Type ComponentType { get; }
        public string Action { get; set; }
        public Android.Net.Uri Data { get; set; }
        public string Type { get; private set; }
        public ActivityFlags Flags { get; private set; }
        public IList<string> Categories => _categories;
        /// <summary>
        /// There is always a Bundle here, and the live one is returned; on Android, Extras is null
        /// until an extra is put and otherwise returns a copy.
        /// </summary>
        public Bundle Extras { get; } = new Bundle();

        Intent Put(string name, object value) { Extras.Put(name, value); return this; }
        public Intent PutExtra(string name, string value) => Put(name, value);
        public Intent PutExtra(string name, string[] value) => Put(name, value);
        public Intent PutExtra(string name, bool value) => Put(name, value);
        public Intent PutExtra(string name, int value) => Put(name, value);
        public Intent PutExtra(string name, long value) => Put(name, value);
        public Intent PutExtra(string name, byte[] value) => Put(name, value);
        public Intent PutExtra(string name, IParcelable value) => Put(name, value);
        public Intent PutExtras(Bundle extras) { Extras.PutAll(extras); return this; }
        public Intent PutParcelableArrayListExtra(string name, IList<IParcelable> value) => Put(name, value);

        public int GetIntExtra(string name, int defaultValue) => Extras.Get(name) is int i ? i : defaultValue;
        public long GetLongExtra(string name, long defaultValue) => Extras.Get(name) is long l ? l : defaultValue;
        public bool GetBooleanExtra(string name, bool defaultValue) => Extras.Get(name) is bool b ? b : defaultValue;
        public string GetStringExtra(string name) => Extras.Get(name) as string;
        public string[] GetStringArrayExtra(string name) => Extras.Get(name) as string[];
        public byte[] GetByteArrayExtra(string name) => Extras.Get(name) as byte[];
        public bool HasExtra(string name) => Extras.ContainsKey(name);

        public Intent SetFlags(ActivityFlags flags) { Flags = flags; return this; }
        public Intent AddFlags(ActivityFlags flags) { Flags |= flags; return this; }
        public Intent SetAction(string action) { Action = action; return this; }
        /// <summary>
        /// On Android, setting the type clears Data and setting the data clears Type; here both
        /// setters leave the other value as it was.
        /// </summary>
        public Intent SetType(string type) { Type = type; return this; }
        public Intent SetData(Android.Net.Uri data) { Data = data; return this; }
        public Intent SetDataAndType(Android.Net.Uri data, string type) { Data = data; Type = type; return this; }
        public Intent AddCategory(string category) { _categories.Add(category); return this; }

        /// <summary>The device stand-in plays every other app, so every intent resolves.</summary>
        public ComponentName ResolveActivity(PackageManager pm) =>
            new ComponentName(ComponentType != null ? AndroidSystem.PackageName : "android", ComponentType?.FullName ?? Action);

        public override string ToString() => "Intent { " + (ComponentType?.Name ?? Action) + (Data != null ? " " + Data : "") + " }";
    }

    public enum FileCreationMode { Private = 0, Append = 0x8000 }

    public interface ISharedPreferences : IDisposable
    {
        ISharedPreferencesEditor Edit();
        IDictionary<string, object> All { get; }
        bool Contains(string key);
        string GetString(string key, string defValue);
        int GetInt(string key, int defValue);
        long GetLong(string key, long defValue);
        float GetFloat(string key, float defValue);
        bool GetBoolean(string key, bool defValue);
    }

    public interface ISharedPreferencesEditor : IDisposable
    {
        ISharedPreferencesEditor PutString(string key, string value);
        ISharedPreferencesEditor PutInt(string key, int value);
        ISharedPreferencesEditor PutLong(string key, long value);
        ISharedPreferencesEditor PutFloat(string key, float value);
        ISharedPreferencesEditor PutBoolean(string key, bool value);
        ISharedPreferencesEditor Remove(string key);
        ISharedPreferencesEditor Clear();
        bool Commit();
        void Apply();
    }

    /// <summary>Preferences of one name, kept as JSON in shared_prefs/NAME.json of the app's data folder.</summary>
    sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        static readonly Dictionary<string, SharedPreferences> s_open = new Dictionary<string, SharedPreferences>();
        readonly string _file;
        readonly Dictionary<string, object> _values = new Dictionary<string, object>();

        SharedPreferences(string file)
        {
            _file = file;
            if (System.IO.File.Exists(file))
                foreach (var p in JObject.Parse(System.IO.File.ReadAllText(file)).Properties())
                    _values[p.Name] = ((JValue)p.Value).Value;
        }

        internal static SharedPreferences Get(string name)
        {
            var file = System.IO.Path.Combine(AndroidSystem.DataDir, "shared_prefs", name + ".json");
            lock (s_open)
            {
                if (!s_open.TryGetValue(file, out var prefs))
                    s_open[file] = prefs = new SharedPreferences(file);
                return prefs;
            }
        }

        object Value(string key) { lock (_values) return _values.TryGetValue(key, out var v) ? v : null; }

        public IDictionary<string, object> All { get { lock (_values) return new Dictionary<string, object>(_values); } }
        public bool Contains(string key) { lock (_values) return _values.ContainsKey(key); }
        public string GetString(string key, string defValue) => Value(key) is string s ? s : defValue;
        /// <summary>
        /// Ints are stored as long, so a value put with PutLong is read here and cast down to int.
        /// On Android a stored value of another type makes the getters throw ClassCastException,
        /// while here they return the default.
        /// </summary>
        public int GetInt(string key, int defValue) => Value(key) is long l ? (int)l : defValue;
        public long GetLong(string key, long defValue) => Value(key) is long l ? l : defValue;
        public float GetFloat(string key, float defValue) => Value(key) is double d ? (float)d : defValue;
        public bool GetBoolean(string key, bool defValue) => Value(key) is bool b ? b : defValue;
        public ISharedPreferencesEditor Edit() => new Editor(this);

        void Write(Dictionary<string, object> changes, bool clear)
        {
            lock (_values)
            {
                if (clear) _values.Clear();
                foreach (var c in changes)
                    if (c.Value == null) _values.Remove(c.Key); else _values[c.Key] = c.Value;
                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(_file));
                System.IO.File.WriteAllText(_file, JsonConvert.SerializeObject(_values, Formatting.Indented));
            }
        }

        sealed class Editor : Java.Lang.Object, ISharedPreferencesEditor
        {
            readonly SharedPreferences _prefs;
            readonly Dictionary<string, object> _changes = new Dictionary<string, object>();
            bool _clear;

            public Editor(SharedPreferences prefs) { _prefs = prefs; }

            ISharedPreferencesEditor Put(string key, object value) { _changes[key] = value; return this; }
            public ISharedPreferencesEditor PutString(string key, string value) => Put(key, value);
            public ISharedPreferencesEditor PutInt(string key, int value) => Put(key, (long)value);
            public ISharedPreferencesEditor PutLong(string key, long value) => Put(key, value);
            public ISharedPreferencesEditor PutFloat(string key, float value) => Put(key, (double)value);
            public ISharedPreferencesEditor PutBoolean(string key, bool value) => Put(key, value);
            public ISharedPreferencesEditor Remove(string key) => Put(key, null);
            public ISharedPreferencesEditor Clear() { _clear = true; return this; }
            public bool Commit() { _prefs.Write(_changes, _clear); _changes.Clear(); _clear = false; return true; }
            /// <summary>
            /// Writes the file synchronously, like Commit; on Android, Apply updates memory at once
            /// and writes to disk in the background.
            /// </summary>
            public void Apply() => Commit();
        }
    }

    public class ClipData : Java.Lang.Object
    {
        ClipData(string label, string text) { Label = label; Text = text; }
        public string Label { get; }
        public string Text { get; }
        public static ClipData NewPlainText(string label, string text) => new ClipData(label, text);
    }

    public class ClipboardManager : Java.Lang.Object
    {
        public ClipData PrimaryClip { get; set; }
        public void SetPrimaryClip(ClipData clip) => PrimaryClip = clip;
    }

    public enum DialogButtonType { Positive = -1, Negative = -2, Neutral = -3 }

    public interface IDialogInterfaceOnClickListener
    {
        void OnClick(IDialogInterface dialog, int which);
    }

    public class DialogClickEventArgs : EventArgs
    {
        public DialogClickEventArgs(int which) { Which = which; }
        public int Which { get; }
    }
}

namespace Android.Content.PM
{
    public enum Permission { Granted = 0, Denied = -1 }

    public enum ScreenOrientation
    {
        Unspecified = -1, Landscape = 0, Portrait = 1, ReverseLandscape = 8, ReversePortrait = 9,
        UserLandscape = 11, UserPortrait = 12, Locked = 14,
    }

    public enum LaunchMode { Multiple = 0, SingleTop = 1, SingleTask = 2, SingleInstance = 3 }

    [Flags]
    public enum PackageInfoFlags { MetaData = 0x80 }

    public class PackageInfo : Java.Lang.Object
    {
        public string PackageName { get; internal set; }
        public string VersionName { get; internal set; }
        public int VersionCode { get; internal set; }
        public long LongVersionCode => VersionCode;
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string DataDir => AndroidSystem.DataDir;
        /// <summary>
        /// A fixed resource id is returned whatever the manifest names as its icon.
        /// </summary>
        public int Icon { get; } = 0x7f020000;
        public Bundle MetaData { get; } = new Bundle();
        public string LoadLabel(PackageManager pm) => AndroidSystem.AppLabel;
    }

    /// <summary>The app's own package: its version comes from the app's assembly.</summary>
    public class PackageManager : Java.Lang.Object
    {
        public const string FeatureFingerprint = "android.hardware.fingerprint";

        internal static readonly PackageManager Instance = new PackageManager();

        /// <summary>System features the device has (none by default; the device program may add some).</summary>
        public static readonly HashSet<string> SystemFeatures = new HashSet<string>();

        public PackageInfo GetPackageInfo(string packageName, int flags) => GetPackageInfo(packageName, (PackageInfoFlags)flags);

        /// <summary>
        /// Any package name is answered with the app's own version, where Android throws
        /// NameNotFoundException for a package that is not installed. For example, assembly version
        /// 2.3.4 gives VersionName "2.3.4" and VersionCode 2*10000 + 3*100 + 4 = 20304.
        /// </summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            var version = (AndroidSystem.Application?.GetType() ?? typeof(PackageManager)).Assembly.GetName().Version ?? new Version(1, 0);
            return new PackageInfo { PackageName = packageName, VersionName = version.ToString(3), VersionCode = Math.Max(1, version.Major * 10000 + version.Minor * 100 + version.Build) };
        }

        /// <summary>With MetaData: the application's meta-data of the app's manifest (AndroidManifest.xml, embedded in the app's assembly).</summary>
        public ApplicationInfo GetApplicationInfo(string packageName, PackageInfoFlags flags)
        {
            var info = new ApplicationInfo();
            if (flags.HasFlag(PackageInfoFlags.MetaData))
            {
                using var manifest = (AndroidSystem.Application?.GetType() ?? typeof(PackageManager)).Assembly.GetManifestResourceStream("AndroidManifest.xml");
                foreach (var data in System.Xml.Linq.XElement.Load(manifest).Element("application").Elements("meta-data"))
                    info.MetaData.PutString((string)data.Attribute(s_android + "name"), (string)data.Attribute(s_android + "value"));
            }
            return info;
        }

        static readonly System.Xml.Linq.XNamespace s_android = "http://schemas.android.com/apk/res/android";

        /// <summary>Also the features listed (one a line) in "features.txt" of the device folder, e.g. a fingerprint sensor.</summary>
        public bool HasSystemFeature(string name) => SystemFeatures.Contains(name)
            || System.IO.File.Exists(FeaturesFile) && System.IO.File.ReadAllLines(FeaturesFile).Contains(name);

        static string FeaturesFile => System.IO.Path.Combine(AndroidSystem.DataDir, "features.txt");
    }
}

namespace Android.Content.Res
{
    public enum Orientation { Undefined = 0, Portrait = 1, Landscape = 2 }

    public class Configuration : Java.Lang.Object
    {
        public int ScreenWidthDp => (int)(AndroidSystem.ScreenWidth / Resources.System.DisplayMetrics.Density);
        public int ScreenHeightDp => (int)(AndroidSystem.ScreenHeight / Resources.System.DisplayMetrics.Density);
        public Orientation Orientation => AndroidSystem.ScreenWidth > AndroidSystem.ScreenHeight ? Orientation.Landscape : Orientation.Portrait;
    }

    public class Resources : Java.Lang.Object
    {
        public static Resources System { get; } = new Resources();

        /// <summary>
        /// Density is fixed at 2 (xhigh) rather than taken from the device, so ScreenWidthDp and
        /// ScreenHeightDp are always half the pixel sizes.
        /// </summary>
        public DisplayMetrics DisplayMetrics => new DisplayMetrics
        {
            Density = 2f, DensityDpi = DisplayMetricsDensity.Xhigh, WidthPixels = AndroidSystem.ScreenWidth, HeightPixels = AndroidSystem.ScreenHeight,
        };

        public Configuration Configuration { get; } = new Configuration();

        public class Theme : Java.Lang.Object
        {
            /// <summary>Every attribute resolves to itself as resource id.</summary>
            public bool ResolveAttribute(int resid, TypedValue outValue, bool resolveRefs)
            {
                outValue.ResourceId = resid;
                return true;
            }
        }
    }

    /// <summary>The app's assets: files under AndroidSystem.AssetsDir.</summary>
    public class AssetManager : Java.Lang.Object
    {
        public System.IO.Stream Open(string fileName)
        {
            var path = System.IO.Path.Combine(AndroidSystem.AssetsDir, fileName);
            if (!System.IO.File.Exists(path))
                throw new Java.IO.FileNotFoundException(fileName);
            return System.IO.File.OpenRead(path);
        }
    }

    public class ColorStateList : Java.Lang.Object
    {
        public ColorStateList(int[][] states, int[] colors) { States = states; Colors = colors; }
        public int[][] States { get; }
        public int[] Colors { get; }
        /// <summary>
        /// Returns the last color. Android instead uses the color of the first entry with an empty
        /// state set, or the first color if there is none, so the two differ unless the wildcard
        /// entry comes last.
        /// </summary>
        public int DefaultColor => Colors.Length > 0 ? Colors[^1] : 0;
    }
}
