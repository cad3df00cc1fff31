// Stand-in for the Android platform (Android, Android.App), written from the app's calls: activities with their
// lifecycle, intents and results on a back stack, dialogs and options menus. No rendering. The device program
// (stubs/Device) plays the system through AndroidSystem.
using System.Linq;
using System.Reflection;
using System.Threading;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android
{
    public static class Manifest
    {
        public static class Permission
        {
            public const string AccessCoarseLocation = "android.permission.ACCESS_COARSE_LOCATION";
            public const string AccessFineLocation = "android.permission.ACCESS_FINE_LOCATION";
            public const string AccessNetworkState = "android.permission.ACCESS_NETWORK_STATE";
            public const string Bluetooth = "android.permission.BLUETOOTH";
            public const string BluetoothAdmin = "android.permission.BLUETOOTH_ADMIN";
            public const string BluetoothConnect = "android.permission.BLUETOOTH_CONNECT";
            public const string BluetoothPrivileged = "android.permission.BLUETOOTH_PRIVILEGED";
            public const string BluetoothScan = "android.permission.BLUETOOTH_SCAN";
            public const string CallPhone = "android.permission.CALL_PHONE";
            public const string Camera = "android.permission.CAMERA";
            public const string GetAccounts = "android.permission.GET_ACCOUNTS";
            public const string Internet = "android.permission.INTERNET";
            public const string PostNotifications = "android.permission.POST_NOTIFICATIONS";
            public const string ReadPhoneState = "android.permission.READ_PHONE_STATE";
            public const string UseBiometric = "android.permission.USE_BIOMETRIC";
            public const string UseFingerprint = "android.permission.USE_FINGERPRINT";
            public const string Vibrate = "android.permission.VIBRATE";
            public const string WakeLock = "android.permission.WAKE_LOCK";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }

    /// <summary>Resource ids of the platform (values as Android numbers them).</summary>
    public static class Resource
    {
        public static class Attribute
        {
            public const int SelectableItemBackground = 16843534;
            public const int StateChecked = 16842912;
            public const int StateFocused = 16842908;
            public const int StatePressed = 16842919;
            public const int StateSelected = 16842913;
        }

        public static class Id
        {
            public const int Home = 16908332;
        }

        public static class Layout
        {
            public const int SimpleListItem1 = 17367043;
            public const int SimpleSpinnerDropDownItem = 17367049;
            public const int SimpleSpinnerItem = 17367048;
        }

        public static class Style
        {
            public const int TextAppearanceLarge = 16973890;
            public const int TextAppearanceMedium = 16973892;
            public const int TextAppearanceSmall = 16973894;
        }
    }
}

namespace Android.App
{
    /// <summary>
    /// The host surface for the device program: it starts the app, pumps the UI queue, and reaches the activity
    /// stack, the open dialog and the options menu of the foreground activity.
    /// </summary>
    public static class AndroidSystem
    {
        static readonly List<Activity> s_stack = new List<Activity>();
        static readonly List<Dialog> s_dialogs = new List<Dialog>();

        /// <summary>The app's data folder (files, shared preferences, key store).</summary>
        public static string DataDir { get; set; } = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "android-data");
        /// <summary>The app's assets folder (AssetManager.Open reads from it).</summary>
        public static string AssetsDir { get; set; } = System.IO.Path.Combine(AppContext.BaseDirectory, "Assets");
        public static string PackageName { get; set; } = "com.anveonav.anveomobile";
        public static string AppLabel { get; set; } = "Brararia";
        public static int ScreenWidth { get; set; } = 1080;
        public static int ScreenHeight { get; set; } = 1920;

        public static Application Application { get; private set; }
        public static Thread UiThread { get; private set; }
        public static IReadOnlyList<Activity> Activities { get { lock (s_stack) return s_stack.ToList(); } }
        public static Activity Foreground { get { lock (s_stack) return s_stack.LastOrDefault(a => !a.IsFinishing); } }
        /// <summary>The shown dialogs, the topmost last.</summary>
        public static IReadOnlyList<Dialog> Dialogs { get { lock (s_dialogs) return s_dialogs.ToList(); } }
        /// <summary>The topmost shown dialog of the foreground activity (or of no activity), or null.</summary>
        public static Dialog Dialog
        {
            get
            {
                var top = Foreground;
                lock (s_dialogs) return s_dialogs.LastOrDefault(d => Owner(d.Context) is not Activity a || a == top);
            }
        }

        static Context Owner(Context context) => context is ContextThemeWrapper w && w is not Activity && w.BaseContextOf != null ? Owner(w.BaseContextOf) : context;
        public static Menu Menu => Foreground?.OptionsMenu;
        /// <summary>The view a touch from the device program is meant for, while it passes through the activity.</summary>
        internal static View TouchTarget { get; private set; }
        /// <summary>Toast texts as they are shown.</summary>
        public static event Action<string> ToastShown;
        /// <summary>Another app was started (browser, mail, camera...): the device program ends it by ExternalResult (or Back).</summary>
        public static event Action<Intent> ExternalActivityStarted;

        internal static void RaiseToast(string text) => ToastShown?.Invoke(text);

        /// <summary>Creates the [Application] class of the assembly and starts its MainLauncher activity; the calling thread becomes the UI thread.</summary>
        public static void Start(Assembly app)
        {
            UiThread = Thread.CurrentThread;
            SynchronizationContext.SetSynchronizationContext(new LooperSynchronizationContext());
            var appType = app.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ApplicationAttribute>() != null) ?? typeof(Application);
            Application = (Application)Activator.CreateInstance(appType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                appType == typeof(Application) ? null : new object[] { IntPtr.Zero, JniHandleOwnership.DoNotTransfer }, null);
            Application.OnCreate();
            var main = app.GetTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
            Application.StartActivity(new Intent(Application, main).AddFlags(ActivityFlags.NewTask));
        }

        /// <summary>Runs the due UI messages, waiting up to timeoutMs for the first; lays out the screen after. Returns how many ran.</summary>
        public static int Pump(int timeoutMs)
        {
            int n = Looper.MainLooper.RunPending(timeoutMs);
            if (n > 0)
                LayoutScreen();
            return n;
        }

        /// <summary>Measures and lays out the foreground content and the open dialog at the screen size.</summary>
        public static void LayoutScreen()
        {
            Foreground?.ContentView?.LayoutAt(ScreenWidth, ScreenHeight);
            Dialog?.ContentView?.LayoutAt(ScreenWidth, ScreenHeight);
        }

        /// <summary>The back key: leaves the other app in front (its result: canceled), cancels the open dialog, else goes to the foreground activity.</summary>
        public static void Back()
        {
            var dialog = Dialog;
            if (ExternalIntent != null)
                ExternalResult(Result.Canceled, null);
            else if (dialog != null)
            {
                if (dialog.Cancelable)
                    dialog.Cancel();
            }
            else
                Foreground?.OnBackPressed();
        }

        /// <summary>Chooses an options menu item (or the action bar's home button when item is null).</summary>
        public static bool ChooseMenuItem(IMenuItem item) =>
            Foreground?.OnOptionsItemSelected(item ?? new MenuItem(Android.Resource.Id.Home, "Home")) ?? false;

        /// <summary>The user's finger on a view: the event passes the activity's DispatchTouchEvent (not for dialogs) to the view.</summary>
        public static bool Touch(View view, MotionEvent e)
        {
            var root = view;
            while (root.Parent is View p) root = p;
            var activity = Foreground;
            if (activity == null || root != activity.ContentView)
                return view.DispatchTouchEvent(e);
            TouchTarget = view;
            try { return activity.DispatchTouchEvent(e); }
            finally { TouchTarget = null; }
        }

        /// <summary>A tap (finger down and up) on a shown, enabled view.</summary>
        public static bool Tap(View view)
        {
            if (!view.IsShown || !view.Enabled) return false;
            long t = SystemClock.UptimeMillis();
            Touch(view, MotionEvent.Obtain(t, t, MotionEventActions.Down, view.Width / 2f, view.Height / 2f, 0));
            return Touch(view, MotionEvent.Obtain(t, t + 50, MotionEventActions.Up, view.Width / 2f, view.Height / 2f, 0));
        }

        /// <summary>A long press on a shown, enabled view, the finger held holdMs (the UI queue runs meanwhile); a press that no
        /// long-click handler takes ends as a tap.</summary>
        public static bool LongPress(View view, int holdMs = 0)
        {
            if (!view.IsShown || !view.Enabled) return false;
            long t = SystemClock.UptimeMillis();
            Touch(view, MotionEvent.Obtain(t, t, MotionEventActions.Down, view.Width / 2f, view.Height / 2f, 0));
            bool handled = view.PerformLongClick();
            while (SystemClock.UptimeMillis() < t + holdMs)
                Pump(50);
            Touch(view, MotionEvent.Obtain(t, t + Math.Max(holdMs, 600), handled ? MotionEventActions.Cancel : MotionEventActions.Up, view.Width / 2f, view.Height / 2f, 0));
            return handled;
        }

        /// <summary>A stroke of the finger through the points (view coordinates): down, moves, up.</summary>
        public static void Stroke(View view, IReadOnlyList<(float x, float y)> points)
        {
            long t = SystemClock.UptimeMillis();
            for (int i = 0; i < points.Count; i++)
            {
                var action = i == 0 ? MotionEventActions.Down : i == points.Count - 1 ? MotionEventActions.Up : MotionEventActions.Move;
                Touch(view, MotionEvent.Obtain(t, t + i * 16, action, points[i].x, points[i].y, 0));
            }
        }

        /// <summary>The app's task comes back to the front after MoveTaskToBack.</summary>
        public static void BringToFront() => Foreground?.Restart();

        /// <summary>Answers the last request that the app sent to another app with StartActivityForResult.</summary>
        public static void ExternalResult(Result result, Intent data) => Post(() =>
        {
            if (ExternalIntent == null) return;
            var (caller, requestCode) = s_external;
            ExternalIntent = null;
            if (caller != null && requestCode >= 0)
                caller.QueueResult(requestCode, result, data);
            Foreground?.Restart();
            LayoutScreen();
        });

        /// <summary>The intent of the other app that is in front of this app (browser, mail, camera...), else null.</summary>
        public static Intent ExternalIntent { get; private set; }
        static (Activity caller, int requestCode) s_external;

        internal static void Post(Action action) => Looper.MainLooper.Post(action, 0);

        internal static void StartActivity(Context from, Intent intent, int requestCode)
        {
            var caller = from as Activity;
            // An intent without a component class always goes to another app here, and its action
            // is never matched against this app's IntentFilter attributes; Android also considers
            // the app's own filters when it resolves an implicit intent.
            if (intent.ComponentType != null)
                Post(() => Launch(caller, intent, requestCode));
            else
                Post(() =>
                {
                    // Another app comes to the front: this app's activity is paused and stopped until it comes back.
                    var top = Foreground;
                    top?.Pause();
                    top?.Stop();
                    ExternalIntent = intent;
                    s_external = (caller, requestCode);
                    ExternalActivityStarted?.Invoke(intent);
                });
        }

        static void Launch(Activity caller, Intent intent, int requestCode)
        {
            var previous = Foreground;
            Activity existing;
            lock (s_stack) existing = s_stack.LastOrDefault(a => !a.IsFinishing && a.GetType() == intent.ComponentType);
            if (existing != null && intent.Flags.HasFlag(ActivityFlags.ReorderToFront))
            {
                if (existing == previous) return;
                previous?.Pause();
                lock (s_stack) { s_stack.Remove(existing); s_stack.Add(existing); }
                // The existing activity is only resumed here; Android also hands it the new intent
                // through OnNewIntent when the reorder-to-front flag brings it forward.
                existing.Restart();
                previous?.Stop();
                LayoutScreen();
                return;
            }
            previous?.Pause();
            // an activity that finishes but is still in front (one that starts its own successor) pauses before the new one resumes, as on Android
            Activity finishing;
            lock (s_stack) finishing = s_stack.LastOrDefault();
            finishing?.Pause();
            var activity = (Activity)Activator.CreateInstance(intent.ComponentType);
            activity.Attach(intent, requestCode >= 0 ? caller : null, requestCode);
            lock (s_stack) s_stack.Add(activity);
            activity.Create();
            activity.Resume();
            if (previous != null)
            {
                previous.Stop();
                if (previous.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
                    previous.Finish();
            }
            LayoutScreen();
        }

        internal static void Finished(Activity activity)
        {
            bool wasTop = !activity.IsStopped;
            activity.Pause();
            lock (s_stack) s_stack.Remove(activity);
            activity.ResultTo?.QueueResult(activity.RequestCode, activity.ResultCode, activity.ResultData);
            if (wasTop && ExternalIntent == null)
                Foreground?.Restart();
            activity.Stop();
            activity.Destroy();
            lock (s_dialogs) s_dialogs.RemoveAll(d => Owner(d.Context) == activity);
            LayoutScreen();
        }

        internal static void Shown(Dialog dialog) { lock (s_dialogs) { s_dialogs.Remove(dialog); s_dialogs.Add(dialog); } }
        internal static bool Closed(Dialog dialog) { lock (s_dialogs) return s_dialogs.Remove(dialog); }
    }

    /// <summary>Continuations of awaits on the UI thread go back to the UI queue.</summary>
    internal sealed class LooperSynchronizationContext : SynchronizationContext
    {
        public override void Post(SendOrPostCallback d, object state) => Looper.MainLooper.Post(() => d(state), 0);
        public override void Send(SendOrPostCallback d, object state)
        {
            if (Thread.CurrentThread == AndroidSystem.UiThread) d(state);
            else { using var done = new ManualResetEventSlim(); Post(_ => { try { d(state); } finally { done.Set(); } }, null); done.Wait(); }
        }
        public override SynchronizationContext CreateCopy() => this;
    }

    public enum Result { Canceled = 0, Ok = -1, FirstUser = 1 }

    public enum NotificationImportance { None = 0, Min = 1, Low = 2, Default = 3, High = 4 }

    public class NotificationChannel : Java.Lang.Object
    {
        public NotificationChannel(string id, string name, NotificationImportance importance) { Id = id; Name = name; Importance = importance; }
        public string Id { get; }
        public string Name { get; }
        public NotificationImportance Importance { get; }
    }

    /// <summary>A notification as posted; the device program may tap it (ContentIntent.Send).</summary>
    public class Notification : Java.Lang.Object
    {
        public string ChannelId { get; private set; }
        public int SmallIcon { get; private set; }
        public string ContentTitle { get; private set; }
        public string ContentText { get; private set; }
        public PendingIntent ContentIntent { get; private set; }
        public bool Ongoing { get; private set; }

        public class Builder : Java.Lang.Object
        {
            readonly Notification _n = new Notification();
            public Builder(Context context, string channelId) { _n.ChannelId = channelId; }
            public Builder SetSmallIcon(int icon) { _n.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _n.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _n.ContentText = text; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _n.ContentIntent = intent; return this; }
            public Builder SetOngoing(bool ongoing) { _n.Ongoing = ongoing; return this; }
            public Notification Build() => _n;
        }
    }

    /// <summary>The status bar: channels and the notifications shown, by id.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        static readonly Dictionary<int, Notification> s_shown = new Dictionary<int, Notification>();
        static readonly Dictionary<string, NotificationChannel> s_channels = new Dictionary<string, NotificationChannel>();

        public static IReadOnlyDictionary<int, Notification> Shown { get { lock (s_shown) return new Dictionary<int, Notification>(s_shown); } }

        public void CreateNotificationChannel(NotificationChannel channel) { lock (s_channels) s_channels[channel.Id] = channel; }
        public void Notify(int id, Notification notification) { lock (s_shown) s_shown[id] = notification; }
        public void Cancel(int id) { lock (s_shown) s_shown.Remove(id); }
    }

    [Flags]
    public enum PendingIntentFlags { OneShot = 0x40000000, NoCreate = 0x20000000, CancelCurrent = 0x10000000, UpdateCurrent = 0x8000000, Immutable = 0x4000000 }

    /// <summary>An intent to start an activity later (when the notification is tapped).</summary>
    public sealed class PendingIntent : Java.Lang.Object
    {
        readonly Context _context;
        PendingIntent(Context context, Intent intent) { _context = context; Intent = intent; }
        public Intent Intent { get; }
        /// <summary>
        /// requestCode and flags are ignored, and each call gives a new PendingIntent; on Android
        /// an equal intent with the same request code maps to one PendingIntent, and flags such as
        /// NoCreate or UpdateCurrent decide whether null comes back or the extras are replaced.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) => new PendingIntent(context, intent);
        public void Send() => (_context.ApplicationContext ?? _context).StartActivity(Intent);
    }

    public enum Importance { Foreground = 100, Visible = 200, Service = 300, Cached = 400, Gone = 1000 }

    public class ActivityManager : Java.Lang.Object
    {
        public class RunningAppProcessInfo : Java.Lang.Object
        {
            public Importance Importance { get; set; }
        }

        /// <summary>Foreground while an activity of the app is shown.</summary>
        public static void GetMyMemoryState(RunningAppProcessInfo outState) =>
            outState.Importance = AndroidSystem.Foreground != null ? Importance.Foreground : Importance.Cached;
    }

    public class Application : ContextWrapper
    {
        static Application s_current;

        public Application() { s_current = this; }
        protected Application(IntPtr javaReference, JniHandleOwnership transfer) : this() { }

        /// <summary>The application context of the process.</summary>
        public static Context Context => s_current;

        public virtual void OnCreate() { }
    }

    public abstract class Service : ContextWrapper
    {
        internal static readonly List<Service> Running = new List<Service>();
        public virtual void OnCreate() { }
        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId) => StartCommandResult.Sticky;
        public abstract IBinder OnBind(Intent intent);
        public virtual void OnDestroy() { }
        public void StopSelf() { if (Running.Remove(this)) OnDestroy(); }
    }

    public enum StartCommandResult { NotSticky = 2, Sticky = 1, RedeliverIntent = 3 }

    [Flags]
    public enum StartCommandFlags { Redelivery = 1, Retry = 2 }

    public class Activity : ContextThemeWrapper
    {
        enum State { New, Created, Resumed, Paused, Stopped, Destroyed }

        State _state;
        View _contentView;
        Window _window;
        internal Menu OptionsMenu;
        internal Activity ResultTo;
        internal int RequestCode = -1;
        internal Result ResultCode = Result.Canceled;
        internal Intent ResultData;

        public Activity() { }

        internal void Attach(Intent intent, Activity resultTo, int requestCode)
        {
            Intent = intent;
            ResultTo = resultTo;
            RequestCode = requestCode;
        }

        public Intent Intent { get; set; }
        public virtual Window Window => _window ??= new Window(this);
        public IWindowManager WindowManager => WindowManagerImpl.Instance;
        public View CurrentFocus => FindFocus(_contentView);
        public string Title { get; set; }
        public ScreenOrientation RequestedOrientation { get; set; } = ScreenOrientation.Unspecified;
        public Application Application => AndroidSystem.Application ?? (Application)Application.Context;
        /// <summary>
        /// Gives the application context in this stub; on Android an activity's base context is its
        /// own context object, not the application.
        /// </summary>
        public Context BaseContext => Application.Context;
        public bool IsFinishing { get; private set; }
        public bool IsDestroyed => _state == State.Destroyed;
        internal bool IsStopped => _state == State.Stopped || _state == State.Destroyed;
        /// <summary>Whether a touch outside the (dialog-themed) activity finishes it.</summary>
        public bool FinishOnTouchOutside { get; private set; }
        /// <summary>The root of the view tree (null before SetContentView).</summary>
        public View ContentView => _contentView;

        static View FindFocus(View view)
        {
            if (view == null || view.IsFocused) return view;
            if (view is ViewGroup group)
                for (int i = 0; i < group.ChildCount; i++)
                    if (FindFocus(group.GetChildAt(i)) is View f) return f;
            return null;
        }

        public void SetContentView(View view) => _contentView = view;

        public void SetContentView(int layoutResId) => SetContentView(LayoutInflater.From(this).Inflate(layoutResId, null, false));

        public T FindViewById<T>(int id) where T : View => _contentView?.FindViewById<T>(id);

        public virtual void Finish()
        {
            if (IsFinishing) return;
            IsFinishing = true;
            AndroidSystem.Post(() => AndroidSystem.Finished(this));
        }

        public void RunOnUiThread(Action action)
        {
            if (Thread.CurrentThread == AndroidSystem.UiThread) action();
            else Looper.MainLooper.Post(action, 0);
        }

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidSystem.StartActivity(this, intent, requestCode);

        public void SetResult(Result resultCode) => SetResult(resultCode, null);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        /// <summary>
        /// The theme is ignored in this stub; on Android it applies to the views inflated
        /// afterwards.
        /// </summary>
        public void SetTheme(int resId) { }
        public void OverridePendingTransition(int enterAnim, int exitAnim) { }
        public void SetFinishOnTouchOutside(bool finish) => FinishOnTouchOutside = finish;

        /// <summary>The task goes to the background: the foreground activity is paused and stopped.</summary>
        public bool MoveTaskToBack(bool nonRoot)
        {
            // nonRoot is ignored and true comes back every time; on Android, with nonRoot false,
            // the task moves only when this activity is the task's root, and false is returned
            // otherwise.
            Pause();
            Stop();
            return true;
        }

        public void InvalidateOptionsMenu() => AndroidSystem.Post(() => { if (_state == State.Resumed) CreateMenu(); });

        void CreateMenu()
        {
            var menu = new Menu();
            OptionsMenu = OnCreateOptionsMenu(menu) ? menu : null;
        }

        internal void Create()
        {
            _state = State.Created;
            OnCreate(null);
        }

        internal void Resume()
        {
            if (_state == State.Resumed || IsFinishing) return;
            // No OnRestart comes before OnStart when a stopped activity returns, and the stub
            // Activity has no OnRestart to override; Android calls it at this step.
            if (_state == State.Created || _state == State.Stopped) OnStart();
            foreach (var r in _results.ToList())
            {
                _results.Remove(r);
                OnActivityResult(r.requestCode, r.resultCode, r.data);
            }
            _state = State.Resumed;
            OnResume();
            OnPostResume();
            if (OptionsMenu == null) CreateMenu();
        }

        readonly List<(int requestCode, Result resultCode, Intent data)> _results = new List<(int, Result, Intent)>();

        /// <summary>A result for OnActivityResult, delivered when this activity comes back to the front.</summary>
        internal void QueueResult(int requestCode, Result resultCode, Intent data) => _results.Add((requestCode, resultCode, data));

        internal void Restart() => Resume();

        internal void Pause()
        {
            if (_state != State.Resumed) return;
            _state = State.Paused;
            OnPause();
        }

        internal void Stop()
        {
            if (_state != State.Paused && _state != State.Created) return;
            _state = State.Stopped;
            // The Bundle filled here is dropped and never passed back, since Create always gives
            // OnCreate null; Android hands the saved state to OnCreate and OnRestoreInstanceState
            // when it re-creates the activity.
            OnSaveInstanceState(new Bundle());
            OnStop();
        }

        internal void Destroy()
        {
            if (_state == State.Destroyed) return;
            _state = State.Destroyed;
            OnDestroy();
        }

        protected virtual void OnCreate(Bundle savedInstanceState) { }
        protected virtual void OnStart() { }
        protected virtual void OnResume() { }
        protected virtual void OnPostResume() { }
        protected virtual void OnPause() { }
        protected virtual void OnStop() { }
        protected virtual void OnDestroy() { }
        protected virtual void OnSaveInstanceState(Bundle outState) { }
        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data) { }
        public virtual bool OnCreateOptionsMenu(IMenu menu) => true;
        public virtual bool OnOptionsItemSelected(IMenuItem item) => false;
        /// <summary>Touches go to the view the device program touches (see AndroidSystem.Touch).</summary>
        public virtual bool DispatchTouchEvent(MotionEvent ev) => (AndroidSystem.TouchTarget ?? _contentView)?.DispatchTouchEvent(ev) ?? false;
        public virtual void OnBackPressed() => Finish();
    }

    public interface IDialogInterface
    {
        void Dismiss();
        void Cancel();
    }

    /// <summary>A dialog: title, message, a content view and up to three buttons; the device program reads them.</summary>
    public class Dialog : Java.Lang.Object, IDialogInterface
    {
        Window _window;
        readonly SortedDictionary<int, (string text, EventHandler<DialogClickEventArgs> handler)> _buttonSpecs = new();
        readonly Dictionary<int, Button> _buttons = new();

        public Dialog(Context context) { Context = context; }

        public Context Context { get; }
        public Window Window => _window ??= new Window(this);
        public string Title { get; private set; }
        public string Message { get; private set; }
        public View ContentView { get; private set; }
        public bool Cancelable { get; private set; } = true;
        public bool IsShowing { get; private set; }
        /// <summary>The buttons once shown (DialogButtonType value → button), positive first.</summary>
        public IReadOnlyDictionary<int, Button> Buttons => _buttons;

        public event EventHandler DismissEvent;
        public event EventHandler CancelEvent;
        public event EventHandler ShowEvent;

        public virtual void SetTitle(string title) => Title = title;
        public void SetMessage(string message) => Message = message;
        public void SetContentView(View view) => ContentView = view;
        public void SetView(View view) => ContentView = view;
        public void SetCancelable(bool flag) => Cancelable = flag;

        /// <summary>A button that calls its handler and then dismisses the dialog (unless the app sets its own Click).</summary>
        public void SetButton(int whichButton, string text, EventHandler<DialogClickEventArgs> handler) => _buttonSpecs[whichButton] = (text, handler);

        public Button GetButton(int whichButton) => _buttons.TryGetValue(whichButton, out var b) ? b : null;

        public T FindViewById<T>(int id) where T : View => ContentView?.FindViewById<T>(id);

        public virtual void Show()
        {
            if (_buttons.Count == 0)
                foreach (var spec in _buttonSpecs.Reverse())
                {
                    int which = spec.Key;
                    var handler = spec.Value.handler;
                    var button = new Button(Context) { Text = spec.Value.text };
                    button.DefaultClick = () => { handler?.Invoke(this, new DialogClickEventArgs(which)); Dismiss(); };
                    _buttons[which] = button;
                }
            AndroidSystem.Shown(this);
            if (!IsShowing)
            {
                IsShowing = true;
                AndroidSystem.Post(() => ShowEvent?.Invoke(this, EventArgs.Empty));
            }
            AndroidSystem.LayoutScreen();
        }

        public void Hide()
        {
            IsShowing = false;
            AndroidSystem.Closed(this);
        }

        public void Dismiss()
        {
            if (AndroidSystem.Closed(this) || IsShowing)
            {
                IsShowing = false;
                AndroidSystem.Post(() => DismissEvent?.Invoke(this, EventArgs.Empty));
            }
        }

        public void Cancel()
        {
            // CancelEvent runs inside Cancel in this stub; Android sends the cancel message
            // through the dialog's handler, so cancel listeners run later on the UI queue.
            CancelEvent?.Invoke(this, EventArgs.Empty);
            Dismiss();
        }
    }

    public class AlertDialog : Dialog
    {
        protected internal AlertDialog(Context context) : base(context) { }

        public class Builder : Java.Lang.Object
        {
            readonly AlertDialog _dialog;

            public Builder(Context context) { _dialog = new AlertDialog(context); }

            public Builder SetView(View view) { _dialog.SetView(view); return this; }
            public Builder SetMessage(string message) { _dialog.SetMessage(message); return this; }
            public Builder SetTitle(string title) { _dialog.SetTitle(title); return this; }
            public Builder SetCancelable(bool cancelable) { _dialog.SetCancelable(cancelable); return this; }
            public Builder SetPositiveButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Positive, text, handler); return this; }
            public Builder SetNegativeButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Negative, text, handler); return this; }
            public Builder SetNeutralButton(string text, EventHandler<DialogClickEventArgs> handler) { _dialog.SetButton((int)DialogButtonType.Neutral, text, handler); return this; }
            public AlertDialog Create() => _dialog;
            public AlertDialog Show() { _dialog.Show(); return _dialog; }
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : System.Attribute
    {
        public bool MainLauncher { get; set; }
        /// <summary>
        /// Launch only acts on MainLauncher and NoHistory. LaunchMode is not applied, so a
        /// singleTop or singleTask activity still gets a new instance on each start, where Android
        /// would reuse the existing one.
        /// </summary>
        public LaunchMode LaunchMode { get; set; }
        public bool NoHistory { get; set; }
        public string Theme { get; set; }
        public string Label { get; set; }
        public string Icon { get; set; }
        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : System.Attribute
    {
        public string Theme { get; set; }
        public string Label { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : System.Attribute
    {
        public IntentFilterAttribute(string[] actions) { Actions = actions; }
        public string[] Actions { get; }
        public string DataScheme { get; set; }
        public string[] Categories { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : System.Attribute
    {
        public bool Exported { get; set; }
        public string Name { get; set; }
    }
}

namespace Android.App.Usage
{
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}

namespace Android.Annotation
{
    /// <summary>The app imports this namespace; nothing in it is called.</summary>
    internal static class NamespaceMarker { }
}
