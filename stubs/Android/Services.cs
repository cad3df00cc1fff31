// Stand-in for the Android platform's device services (Android.Webkit, Android.Bluetooth, Android.Locations,
// Android.Net, Android.Provider, Android.Telephony, Android.Media, Android.Preferences, Android.Security.Keystore,
// Android.Hardware.Biometrics), written from the app's calls. What the hardware would deliver (a GPS fix, a Bluetooth
// scanner line, a fingerprint) is fed by the device program through the members marked "device program".
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Views;
using Java.Util.Concurrent;
using ICharSequence = Java.Lang.ICharSequence;

namespace Android.Webkit
{
    /// <summary>MIME types by file extension (the types the system knows).</summary>
    public sealed class MimeTypeMap : Java.Lang.Object
    {
        static readonly Dictionary<string, string> s_types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["log"] = "text/plain", ["json"] = "application/json",
            ["xml"] = "text/xml", ["html"] = "text/html", ["htm"] = "text/html", ["csv"] = "text/csv", ["zip"] = "application/zip",
            ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg", ["png"] = "image/png", ["gif"] = "image/gif", ["bmp"] = "image/bmp",
            ["mp3"] = "audio/mpeg", ["wav"] = "audio/x-wav", ["mp4"] = "video/mp4",
            ["doc"] = "application/msword", ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xls"] = "application/vnd.ms-excel", ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        };

        MimeTypeMap() { }
        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();
        /// <summary>
        /// Only the extensions in the table are known, and any other extension gives null;
        /// Android's own map knows many more types.
        /// </summary>
        public string GetMimeTypeFromExtension(string extension) => extension != null && s_types.TryGetValue(extension, out var t) ? t : null;
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool JavaScriptEnabled { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; } = true;
        public bool AllowContentAccess { get; set; } = true;
        public bool AllowFileAccess { get; set; }
        public bool SupportZoom { get; private set; } = true;
        public void SetSupportZoom(bool support) => SupportZoom = support;
    }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnConsoleMessage(ConsoleMessage consoleMessage) => false;
    }

    public class ConsoleMessage : Java.Lang.Object
    {
        readonly string _message;
        public ConsoleMessage(string message) { _message = message; }
        public string Message() => _message;
    }

    public interface IValueCallback
    {
        void OnReceiveValue(Java.Lang.Object value);
    }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : System.Attribute
    {
    }

    /// <summary>
    /// Holds the page address and the objects exposed to JavaScript; pages are not loaded or run (there is no browser
    /// engine): loading finishes at once, scripts evaluate to null. The device program may call the exposed objects.
    /// </summary>
    public class WebView : ViewGroup
    {
        readonly Dictionary<string, Java.Lang.Object> _interfaces = new Dictionary<string, Java.Lang.Object>();
        WebViewClient _client;
        WebChromeClient _chrome;

        public WebView(Context context) : base(context) { Focusable = true; }

        public WebSettings Settings { get; } = new WebSettings();
        public string Url { get; private set; }
        public int Progress { get; private set; }
        public bool IsDestroyed { get; private set; }
        /// <summary>The objects exposed to JavaScript by name (device program).</summary>
        public IReadOnlyDictionary<string, Java.Lang.Object> JavascriptInterfaces => _interfaces;

        public void SetWebViewClient(WebViewClient client) => _client = client;
        public void SetWebChromeClient(WebChromeClient client) => _chrome = client;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => _interfaces[name] = obj;

        public void LoadUrl(string url)
        {
            Url = url;
            Progress = 100;
            Post(() => { if (!IsDestroyed) _client?.OnPageFinished(this, url); });
        }

        /// <summary>The last script run in the page (device program).</summary>
        public string LastScript { get; private set; }

        public void EvaluateJavascript(string script, IValueCallback resultCallback)
        {
            LastScript = script;
            Post(() => resultCallback?.OnReceiveValue(new Java.Lang.String("null")));
        }

        /// <summary>A console message of the page (device program).</summary>
        public bool Console(string message) => _chrome?.OnConsoleMessage(new ConsoleMessage(message)) ?? false;

        /// <summary>
        /// These four do nothing in this stub; on Android they clear the back/forward list, clear
        /// the resource cache, and pause or resume the page.
        /// </summary>
        public void ClearHistory() { }
        public void ClearCache(bool includeDiskFiles) { }
        public void OnPause() { }
        public void OnResume() { }
        public void DestroyDrawingCache() { }
        public void Destroy() { IsDestroyed = true; _interfaces.Clear(); }
    }
}

namespace Android.Bluetooth
{
    /// <summary>The device's Bluetooth: paired devices are added by the device program.</summary>
    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        readonly List<BluetoothDevice> _bonded = new List<BluetoothDevice>();

        BluetoothAdapter() { }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public bool IsEnabled { get; set; } = true;
        public bool IsDiscovering { get; private set; }
        public ICollection<BluetoothDevice> BondedDevices { get { lock (_bonded) return _bonded.ToList(); } }

        /// <summary>
        /// Discovery only sets the flag and never finds a device; Android reports the devices it
        /// finds while discovering.
        /// </summary>
        public bool StartDiscovery() { IsDiscovering = true; return true; }
        public bool CancelDiscovery() { IsDiscovering = false; return true; }

        /// <summary>Pairs a device with the given name (device program).</summary>
        public BluetoothDevice AddBondedDevice(string name)
        {
            var device = new BluetoothDevice(name);
            lock (_bonded) _bonded.Add(device);
            return device;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string name) { Name = name; }

        public string Name { get; }
        /// <summary>The socket last opened to this device (device program writes the device's lines into it).</summary>
        public BluetoothSocket Socket { get; private set; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => Socket = new BluetoothSocket();
        /// <summary>
        /// Both return fixed values without any pairing; Android's CreateBond starts bonding and
        /// returns true if it could start.
        /// </summary>
        public bool SetPairingConfirmation(bool confirm) => true;
        public bool CreateBond() => false;
    }

    /// <summary>A serial link: what the app writes is kept in Sent; what the device sends (Receive) the app reads.</summary>
    public sealed class BluetoothSocket : Java.Lang.Object, IDisposable
    {
        readonly IncomingStream _in = new IncomingStream();
        readonly MemoryStream _out = new MemoryStream();

        internal BluetoothSocket() { }

        public bool IsConnected { get; private set; }
        public Stream InputStream => _in;
        public Stream OutputStream => _out;
        public string Sent => System.Text.Encoding.ASCII.GetString(_out.ToArray());

        /// <summary>
        /// Connect always succeeds at once; on Android it blocks and throws an IOException when the
        /// link fails.
        /// </summary>
        public void Connect() => IsConnected = true;

        public void Close()
        {
            IsConnected = false;
            _in.Complete();
        }

        protected override void Dispose(bool disposing) => Close();

        /// <summary>A line from the device, e.g. a scanned code (device program).</summary>
        public void Receive(string line) => _in.Add(System.Text.Encoding.ASCII.GetBytes(line + "\n"));

        sealed class IncomingStream : Stream
        {
            readonly BlockingCollection<byte[]> _chunks = new BlockingCollection<byte[]>();
            byte[] _current = Array.Empty<byte>();
            int _pos;

            public void Add(byte[] data) => _chunks.Add(data);
            public void Complete() => _chunks.CompleteAdding();

            public override int Read(byte[] buffer, int offset, int count)
            {
                if (_pos == _current.Length)
                {
                    // After Close, the lines already received can still be read, then Read returns
                    // 0 (end of stream); a closed Android Bluetooth socket throws an IOException
                    // instead.
                    if (!_chunks.TryTake(out _current, Timeout.Infinite)) return 0;
                    _pos = 0;
                }
                int n = Math.Min(count, _current.Length - _pos);
                Array.Copy(_current, _pos, buffer, offset, n);
                _pos += n;
                return n;
            }

            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken token) =>
                Task.Run(() => Read(buffer, offset, count), token);

            public override ValueTask<int> ReadAsync(Memory<byte> buffer, CancellationToken token = default) =>
                new ValueTask<int>(Task.Run(() => { var a = new byte[buffer.Length]; int n = Read(a, 0, a.Length); a.AsSpan(0, n).CopyTo(buffer.Span); return n; }, token));

            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => false;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
            public override void Write(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        }
    }
}

namespace Android.Locations
{
    public enum Accuracy { NoRequirement = 0, Fine = 1, Coarse = 2 }
    public enum Power { NoRequirement = 0, Low = 1, Medium = 2, High = 3 }
    public enum Availability { OutOfService = 0, TemporarilyUnavailable = 1, Available = 2 }

    public class Criteria : Java.Lang.Object
    {
        public Accuracy Accuracy { get; set; }
        public Power PowerRequirement { get; set; }
    }

    public class Location : Java.Lang.Object
    {
        public Location(string provider) { Provider = provider; }
        public string Provider { get; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Altitude { get; set; }
        public float Accuracy { get; set; }
        public float Bearing { get; set; }
        public float Speed { get; set; }
        public long Time { get; set; } = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        public bool HasAltitude { get; set; }
        public bool HasBearing { get; set; }
        public bool HasSpeed { get; set; }
    }

    public interface ILocationListener
    {
        void OnLocationChanged(Location location);
        void OnProviderDisabled(string provider);
        void OnProviderEnabled(string provider);
        void OnStatusChanged(string provider, Availability status, Bundle extras);
    }

    /// <summary>Hands each fix the device program feeds (SetLocation) to the registered listeners on the UI thread.</summary>
    public class LocationManager : Java.Lang.Object
    {
        public const string GpsProvider = "gps";
        readonly List<(ILocationListener listener, bool once)> _listeners = new List<(ILocationListener, bool)>();

        internal static readonly LocationManager Instance = new LocationManager();

        LocationManager() { }

        /// <summary>Whether the GPS provider is switched on (device program).</summary>
        public bool GpsEnabled { get; set; } = true;

        /// <summary>
        /// Only the GPS provider exists here, whatever the criteria; Android can also list network
        /// and passive providers.
        /// </summary>
        public IList<string> GetProviders(Criteria criteria, bool enabledOnly) =>
            GpsEnabled || !enabledOnly ? new List<string> { GpsProvider } : new List<string>();

        /// <summary>
        /// The minimum time, the minimum distance and the looper are ignored: every fix from
        /// SetLocation reaches each listener on the main looper. Android throttles updates by time
        /// and distance and delivers them on the given looper.
        /// </summary>
        public void RequestLocationUpdates(long minTimeMs, float minDistanceM, Criteria criteria, ILocationListener listener, Looper looper) => Add(listener, false);
        public void RequestSingleUpdate(Criteria criteria, ILocationListener listener, Looper looper) => Add(listener, true);

        void Add(ILocationListener listener, bool once)
        {
            lock (_listeners) { _listeners.RemoveAll(l => l.listener == listener); _listeners.Add((listener, once)); }
        }

        public void RemoveUpdates(ILocationListener listener)
        {
            lock (_listeners) _listeners.RemoveAll(l => l.listener == listener);
        }

        /// <summary>A GPS fix (device program): every listener gets it; single-update listeners are then removed.</summary>
        public static void SetLocation(Location location)
        {
            List<ILocationListener> targets;
            lock (Instance._listeners)
            {
                targets = Instance._listeners.Select(l => l.listener).ToList();
                Instance._listeners.RemoveAll(l => l.once);
            }
            Looper.MainLooper.Post(() => { foreach (var l in targets) l.OnLocationChanged(location); }, 0);
        }
    }
}

namespace Android.Net
{
    /// <summary>A URI (file, content or web address).</summary>
    public abstract class Uri : Java.Lang.Object, IParcelable
    {
        public static Uri Parse(string uriString) => new StringUri(uriString);
        public static Uri FromFile(Java.IO.File file) => new StringUri("file://" + file.AbsolutePath);

        public abstract string Scheme { get; }
        public abstract string Path { get; }

        sealed class StringUri : Uri
        {
            readonly string _value;
            public StringUri(string value) { _value = value; }
            public override string Scheme { get { int i = _value.IndexOf(':'); return i > 0 ? _value.Substring(0, i) : null; } }
            public override string Path => System.Uri.TryCreate(_value, UriKind.Absolute, out var u) ? System.Uri.UnescapeDataString(u.AbsolutePath) : _value;
            public override string ToString() => _value;
            public override bool Equals(object obj) => obj is StringUri s && s._value == _value;
            public override int GetHashCode() => _value.GetHashCode();
        }
    }

    public enum ConnectivityType { Mobile = 0, Wifi = 1 }

    public class NetworkInfo : Java.Lang.Object
    {
        internal NetworkInfo(ConnectivityType type) { Type = type; }
        public ConnectivityType Type { get; }
        public bool IsConnected => ConnectivityManager.Connected;
        public bool IsAvailable => ConnectivityManager.Connected;
        public string SubtypeName => "";
    }

    /// <summary>The device is on Wi-Fi while Connected (device program).</summary>
    public class ConnectivityManager : Java.Lang.Object
    {
        public static bool Connected { get; set; } = true;
        public NetworkInfo ActiveNetworkInfo => Connected ? new NetworkInfo(ConnectivityType.Wifi) : null;
        public NetworkInfo GetNetworkInfo(ConnectivityType networkType) => new NetworkInfo(networkType);
    }
}

namespace Android.Provider
{
    public static class Settings
    {
        public static class Secure
        {
            public const string AndroidId = "android_id";

            /// <summary>The android id is a random 64-bit hex number made once and kept in the app's data folder.</summary>
            public static string GetString(ContentResolver resolver, string name)
            {
                // Only the android id is kept, and any other setting name gives null; Android's
                // secure settings hold many more values.
                if (name != AndroidId) return null;
                var file = System.IO.Path.Combine(AndroidSystem.DataDir, "android_id");
                if (!File.Exists(file))
                {
                    Directory.CreateDirectory(AndroidSystem.DataDir);
                    File.WriteAllText(file, Convert.ToHexString(System.Security.Cryptography.RandomNumberGenerator.GetBytes(8)).ToLowerInvariant());
                }
                return File.ReadAllText(file).Trim();
            }
        }
    }

    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";
    }
}

namespace Android.Telephony
{
    public class TelephonyManager : Java.Lang.Object
    {
        /// <summary>The device stand-in has no phone: it has no IMEI or device id.</summary>
        public string GetImei(int slotIndex) => null;
        public string DeviceId => null;
    }
}

namespace Android.Media
{
    /// <summary>Plays nothing: preparing and playing complete at once.</summary>
    public class MediaPlayer : Java.Lang.Object
    {
        public string DataSource { get; private set; }
        public bool IsPlaying { get; private set; }

        public event EventHandler Prepared;
        public event EventHandler Completion;

        public Task SetDataSourceAsync(string path)
        {
            if (!File.Exists(path)) throw new Java.IO.IOException("setDataSource failed: " + path);
            DataSource = path;
            return Task.CompletedTask;
        }

        public void PrepareAsync() => Looper.MainLooper.Post(() => Prepared?.Invoke(this, EventArgs.Empty), 0);

        public void Start()
        {
            IsPlaying = true;
            Looper.MainLooper.Post(() => { IsPlaying = false; Completion?.Invoke(this, EventArgs.Empty); }, 0);
        }

        public void Stop() => IsPlaying = false;
        public void Release() => IsPlaying = false;
    }
}

namespace Android.Preferences
{
    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) =>
            context.GetSharedPreferences(context.PackageName + "_preferences", FileCreationMode.Private);
    }
}

namespace Android.Security.Keystore
{
    [Flags]
    public enum KeyStorePurpose { Encrypt = 1, Decrypt = 2, Sign = 4, Verify = 8 }

    public static class KeyProperties
    {
        public const string KeyAlgorithmAes = "AES";
        public const string BlockModeGcm = "GCM";
        public const string EncryptionPaddingNone = "NoPadding";
    }

    public sealed class KeyGenParameterSpec : Java.Lang.Object
    {
        KeyGenParameterSpec() { }

        public string KeystoreAlias { get; private set; }
        public KeyStorePurpose Purposes { get; private set; }
        public int KeySize { get; private set; } = 256;
        public string[] BlockModes { get; private set; } = Array.Empty<string>();
        public string[] EncryptionPaddings { get; private set; } = Array.Empty<string>();
        public bool IsRandomizedEncryptionRequired { get; private set; } = true;

        public sealed class Builder : Java.Lang.Object
        {
            readonly KeyGenParameterSpec _spec = new KeyGenParameterSpec();

            public Builder(string keystoreAlias, KeyStorePurpose purposes) { _spec.KeystoreAlias = keystoreAlias; _spec.Purposes = purposes; }

            public Builder SetBlockModes(params string[] blockModes) { _spec.BlockModes = blockModes; return this; }
            public Builder SetEncryptionPaddings(params string[] paddings) { _spec.EncryptionPaddings = paddings; return this; }
            public Builder SetRandomizedEncryptionRequired(bool required) { _spec.IsRandomizedEncryptionRequired = required; return this; }
            public Builder SetKeySize(int keySize) { _spec.KeySize = keySize; return this; }
            /// <summary>
            /// Build hands out the builder's own spec, so a setter called after Build still changes
            /// it; Android builds a separate spec.
            /// </summary>
            public KeyGenParameterSpec Build() => _spec;
        }
    }
}

namespace Android.Hardware.Biometrics
{
    public enum BiometricAcquiredStatus { Good = 0, Partial = 1, Insufficient = 2, ImagerDirty = 3, TooSlow = 4, TooFast = 5 }

    public enum BiometricErrorCode { Canceled = 5, UserCanceled = 10 }

    /// <summary>
    /// Shows a dialog with the title, a "Fingerprint" button (the device program's finger: authentication succeeds)
    /// and the negative button, whose listener gets the click.
    /// </summary>
    public class BiometricPrompt : Java.Lang.Object
    {
        readonly Context _context;
        string _title, _negativeText;
        IExecutor _negativeExecutor;
        IDialogInterfaceOnClickListener _negativeListener;

        BiometricPrompt(Context context) { _context = context; }

        public void Authenticate(CryptoObject crypto, CancellationSignal cancel, IExecutor executor, AuthenticationCallback callback)
        {
            var dialog = new Dialog(_context);
            dialog.SetTitle(_title);
            dialog.SetCancelable(true);
            dialog.SetButton((int)DialogButtonType.Positive, "Fingerprint",
                (s, e) => executor.Execute(new Java.Lang.Runnable(() => callback.OnAuthenticationSucceeded(new AuthenticationResult(crypto)))));
            dialog.SetButton((int)DialogButtonType.Negative, _negativeText,
                (s, e) => _negativeExecutor.Execute(new Java.Lang.Runnable(() => _negativeListener?.OnClick(dialog, e.Which))));
            dialog.CancelEvent += (s, e) => executor.Execute(new Java.Lang.Runnable(() =>
                callback.OnAuthenticationError(BiometricErrorCode.UserCanceled, new Java.Lang.String("Authentication canceled"))));
            if (cancel != null)
                cancel.CancelEvent += (s, e) => dialog.Dismiss();
            dialog.Show();
        }

        public sealed class Builder : Java.Lang.Object
        {
            readonly BiometricPrompt _prompt;
            public Builder(Context context) { _prompt = new BiometricPrompt(context); }
            public Builder SetTitle(string title) { _prompt._title = title; return this; }
            public Builder SetNegativeButton(string text, IExecutor executor, IDialogInterfaceOnClickListener listener)
            {
                _prompt._negativeText = text; _prompt._negativeExecutor = executor; _prompt._negativeListener = listener;
                return this;
            }
            public BiometricPrompt Build() => _prompt;
        }

        public sealed class CryptoObject : Java.Lang.Object
        {
            public CryptoObject(Javax.Crypto.Cipher cipher) { Cipher = cipher; }
            public Javax.Crypto.Cipher Cipher { get; }
        }

        public class AuthenticationResult : Java.Lang.Object
        {
            internal AuthenticationResult(CryptoObject crypto) { CryptoObject = crypto; }
            public CryptoObject CryptoObject { get; }
        }

        public abstract class AuthenticationCallback : Java.Lang.Object
        {
            public virtual void OnAuthenticationSucceeded(AuthenticationResult result) { }
            public virtual void OnAuthenticationFailed() { }
            public virtual void OnAuthenticationHelp([Android.Runtime.GeneratedEnum] BiometricAcquiredStatus helpCode, ICharSequence helpString) { }
            public virtual void OnAuthenticationError([Android.Runtime.GeneratedEnum] BiometricErrorCode errorCode, ICharSequence errString) { }
        }
    }
}

namespace Android.Media.Metrics
{
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}
