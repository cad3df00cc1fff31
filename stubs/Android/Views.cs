// Stand-in for the Android platform (Android.Views, Android.Views.InputMethods), written from the app's calls: a view
// tree of plain objects (ids, visibility, enabled, focus, layout parameters, click/long-click/touch/focus events),
// a simple measure-and-layout pass at the screen size, menus, motion events and gesture detection. No rendering.
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;

namespace Android.Views
{
    public interface IViewParent
    {
        IViewParent Parent { get; }
    }

    public enum ViewStates { Visible = 0, Invisible = 4, Gone = 8 }

    [Flags]
    public enum GravityFlags
    {
        NoGravity = 0, CenterHorizontal = 1, Left = 3, Right = 5, FillHorizontal = 7, CenterVertical = 16, Top = 48,
        Bottom = 80, FillVertical = 112, Center = 17, Fill = 119, Start = 8388611, End = 8388613,
    }

    [Flags]
    public enum StatusBarVisibility { Visible = 0, LightStatusBar = 8192 }

    [Flags]
    public enum SoftInput
    {
        StateUnspecified = 0, StateHidden = 2, StateAlwaysHidden = 3, StateVisible = 4, AdjustResize = 16, AdjustPan = 32,
    }

    public class View : Java.Lang.Object, IViewParent
    {
        public const int NoId = -1;
        static int s_nextId = 1;
        /// <summary>
        /// The focused view is one static for the whole process, across every activity and dialog;
        /// Android keeps focus per window, so here focusing a view in a dialog takes focus from the
        /// activity's view and fires its FocusChange.
        /// </summary>
        static View s_focused;
        static readonly IBinder s_windowToken = new Token();

        ViewStates _visibility;
        bool _enabled = true;
        EventHandler _click;

        public View(Context context) { Context = context; }
        public View(Context context, IAttributeSet attrs) : this(context) { }

        public static int GenerateViewId() => System.Threading.Interlocked.Increment(ref s_nextId);

        public Context Context { get; }
        public int Id { get; set; } = NoId;
        public Java.Lang.Object Tag { get; set; }
        public IViewParent Parent { get; internal set; }
        public ViewGroup.LayoutParams LayoutParameters { get; set; }
        public Drawable Background { get; set; }
        public bool Focusable { get; set; }
        public bool FocusableInTouchMode { get; set; }
        public bool Clickable { get; set; }
        public bool LongClickable { get; set; }
        public StatusBarVisibility SystemUiVisibility { get; set; }
        public int PaddingLeft { get; private set; }
        public int PaddingTop { get; private set; }
        public int PaddingRight { get; private set; }
        public int PaddingBottom { get; private set; }
        public int MinimumWidth { get; private set; }
        public int MinimumHeight { get; private set; }
        public int Left { get; private set; }
        public int Top { get; private set; }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public int MeasuredWidth { get; private set; }
        public int MeasuredHeight { get; private set; }
        public virtual int ScrollX { get; set; }
        public virtual int ScrollY { get; set; }
        /// <summary>What a click does when the app has set no Click handler (dialog buttons).</summary>
        internal Action DefaultClick { get; set; }
        /// <summary>What a long click does when the app has set no LongClick handler (list rows).</summary>
        internal Func<bool> DefaultLongClick { get; set; }

        public virtual ViewStates Visibility { get => _visibility; set => _visibility = value; }
        public virtual bool Enabled { get => _enabled; set => _enabled = value; }
        public bool IsFocused => s_focused == this;
        public bool HasFocus => s_focused != null && (s_focused == this || IsAncestorOf(s_focused));
        /// <summary>The window token of an attached view (a stand-in token for every view).</summary>
        public IBinder WindowToken => s_windowToken;
        /// <summary>Global-layout listeners; they hear every layout of the window the view is shown in.</summary>
        public ViewTreeObserver ViewTreeObserver => _observer ??= new ViewTreeObserver();
        ViewTreeObserver _observer;
        /// <summary>Shown: visible itself and all its parents visible.</summary>
        public bool IsShown => Visibility == ViewStates.Visible && (Parent is not View p || p.IsShown);

        bool IsAncestorOf(View view)
        {
            for (var p = view.Parent as View; p != null; p = p.Parent as View)
                if (p == this) return true;
            return false;
        }

        public event EventHandler Click
        {
            add { _click += value; Clickable = true; }
            remove { _click -= value; }
        }
        public event EventHandler<LongClickEventArgs> LongClick;
        public event EventHandler<TouchEventArgs> Touch;
        public event EventHandler<FocusChangeEventArgs> FocusChange;

        public void SetPadding(int left, int top, int right, int bottom)
        {
            PaddingLeft = left; PaddingTop = top; PaddingRight = right; PaddingBottom = bottom;
        }

        public void SetBackgroundColor(Color color) => Background = new ColorDrawable(color);
        public void SetBackgroundResource(int resid) => Background = resid == 0 ? null : new ResourceDrawable(resid);
        public void SetMinimumHeight(int minHeight) => MinimumHeight = minHeight;
        public void SetMinimumWidth(int minWidth) => MinimumWidth = minWidth;
        public void SetForegroundGravity(GravityFlags gravity) { }
        /// <summary>
        /// Invalidate and RequestLayout do nothing in this stub, and neither does
        /// SetForegroundGravity. In Android, Invalidate schedules a redraw and RequestLayout
        /// schedules a new measure and layout pass; here sizes change only when LayoutAt runs.
        /// </summary>
        public void Invalidate() { }
        public void RequestLayout() { }

        public virtual T FindViewById<T>(int id) where T : View => Id == id ? this as T : null;

        public bool RequestFocus()
        {
            if (!(Focusable || FocusableInTouchMode) || !Enabled || Visibility != ViewStates.Visible)
                return false;
            if (s_focused != this)
            {
                var old = s_focused;
                s_focused = this;
                old?.FocusChange?.Invoke(old, new FocusChangeEventArgs(false));
                FocusChange?.Invoke(this, new FocusChangeEventArgs(true));
            }
            return true;
        }

        public bool RequestFocusFromTouch() => RequestFocus();

        public void ClearFocus()
        {
            if (s_focused != this) return;
            s_focused = null;
            FocusChange?.Invoke(this, new FocusChangeEventArgs(false));
        }

        /// <summary>Runs the click handlers (or the default click); true when there was one.</summary>
        public virtual bool PerformClick()
        {
            if (_click != null) { _click(this, EventArgs.Empty); return true; }
            if (DefaultClick != null) { DefaultClick(); return true; }
            return false;
        }

        public bool CallOnClick() => PerformClick();

        public bool PerformLongClick()
        {
            var handler = LongClick;
            if (handler == null) return DefaultLongClick?.Invoke() ?? false;
            var args = new LongClickEventArgs(true);
            handler(this, args);
            return args.Handled;
        }

        /// <summary>Touch handlers first (they consume the event unless they clear Handled), then OnTouchEvent.</summary>
        public virtual bool DispatchTouchEvent(MotionEvent e)
        {
            if (!Enabled) return Clickable;
            var handler = Touch;
            if (handler != null)
            {
                var args = new TouchEventArgs(true, e);
                handler(this, args);
                if (args.Handled) return true;
            }
            return OnTouchEvent(e);
        }

        /// <summary>A clickable view clicks when the finger goes up.</summary>
        public virtual bool OnTouchEvent(MotionEvent e)
        {
            if (!Clickable && DefaultClick == null) return false;
            if (e.Action == MotionEventActions.Up)
            {
                if (Focusable && FocusableInTouchMode) RequestFocus();
                PerformClick();
            }
            return true;
        }

        public bool Post(Action action) { Looper.MainLooper.Post(action, 0); return true; }
        public bool PostDelayed(Action action, long delayMillis) { Looper.MainLooper.Post(action, delayMillis); return true; }

        public void GetDrawingRect(Rect outRect)
        {
            outRect.Left = ScrollX; outRect.Top = ScrollY;
            outRect.Right = ScrollX + Width; outRect.Bottom = ScrollY + Height;
        }

        /// <summary>
        /// This stub always gives the whole screen. Android leaves out the status bar and any shown
        /// soft keyboard, so code that finds the keyboard from this frame sees no change here.
        /// </summary>
        public void GetWindowVisibleDisplayFrame(Rect outRect)
        {
            outRect.Left = 0; outRect.Top = 0;
            outRect.Right = AndroidSystem.ScreenWidth; outRect.Bottom = AndroidSystem.ScreenHeight;
        }

        /// <summary>Draws the view and its children onto the canvas (used to take pictures of views).</summary>
        public virtual void Draw(Canvas canvas)
        {
            Background?.Draw(canvas);
            OnDraw(canvas);
        }

        protected virtual void OnDraw(Canvas canvas) { }

        public void Measure(int widthMeasureSpec, int heightMeasureSpec) => OnMeasure(widthMeasureSpec, heightMeasureSpec);

        protected virtual void OnMeasure(int widthMeasureSpec, int heightMeasureSpec) =>
            SetMeasuredDimension(Math.Max(MinimumWidth, MeasureSpec.GetSize(widthMeasureSpec)), Math.Max(MinimumHeight, MeasureSpec.GetSize(heightMeasureSpec)));

        protected void SetMeasuredDimension(int measuredWidth, int measuredHeight)
        {
            MeasuredWidth = measuredWidth;
            MeasuredHeight = measuredHeight;
        }

        public void Layout(int l, int t, int r, int b)
        {
            int oldW = Width, oldH = Height;
            bool changed = l != Left || t != Top || r - l != oldW || b - t != oldH;
            Left = l; Top = t; Width = r - l; Height = b - t;
            if (Width != oldW || Height != oldH)
                OnSizeChanged(Width, Height, oldW, oldH);
            OnLayout(changed, l, t, r, b);
        }

        /// <summary>The wanted size within the spec: at most the spec's size when AtMost, the spec's size when Exactly.</summary>
        public static int ResolveSize(int size, int measureSpec) => MeasureSpec.GetMode(measureSpec) switch
        {
            MeasureSpecMode.Exactly => MeasureSpec.GetSize(measureSpec),
            MeasureSpecMode.AtMost => Math.Min(size, MeasureSpec.GetSize(measureSpec)),
            _ => size,
        };

        protected virtual void OnSizeChanged(int w, int h, int oldw, int oldh) { }
        protected virtual void OnLayout(bool changed, int left, int top, int right, int bottom) { }

        /// <summary>Measures and lays out this view as a window's root of the given size, then tells GlobalLayout listeners.</summary>
        internal void LayoutAt(int width, int height)
        {
            Measure(MeasureSpec.MakeMeasureSpec(width, MeasureSpecMode.Exactly), MeasureSpec.MakeMeasureSpec(height, MeasureSpecMode.Exactly));
            Layout(0, 0, MeasuredWidth, MeasuredHeight);
            DispatchGlobalLayout();
        }

        void DispatchGlobalLayout()
        {
            _observer?.DispatchGlobalLayout();
            if (this is ViewGroup group)
                foreach (var child in group.Children.ToList())
                    child.DispatchGlobalLayout();
        }

        /// <summary>
        /// Gives null and is never called by this stub. Android's View returns an empty saved state
        /// here and calls these methods when it saves and restores a window.
        /// </summary>
        protected virtual IParcelable OnSaveInstanceState() => null;
        protected virtual void OnRestoreInstanceState(IParcelable state) { }

        public enum MeasureSpecMode { Unspecified = 0, Exactly = 1 << 30, AtMost = 2 << 30 }

        public static class MeasureSpec
        {
            const int ModeMask = 3 << 30;
            public static int MakeMeasureSpec(int size, MeasureSpecMode mode) => (size & ~ModeMask) | ((int)mode & ModeMask);
            public static int GetSize(int measureSpec) => measureSpec & ~ModeMask;
            public static MeasureSpecMode GetMode(int measureSpec) => (MeasureSpecMode)(measureSpec & ModeMask);
        }

        public class TouchEventArgs : EventArgs
        {
            public TouchEventArgs(bool handled, MotionEvent e) { Handled = handled; Event = e; }
            public bool Handled { get; set; }
            public MotionEvent Event { get; }
        }

        public class LongClickEventArgs : EventArgs
        {
            public LongClickEventArgs(bool handled) { Handled = handled; }
            public bool Handled { get; set; }
        }

        public class FocusChangeEventArgs : EventArgs
        {
            public FocusChangeEventArgs(bool hasFocus) { HasFocus = hasFocus; }
            public bool HasFocus { get; }
        }

        sealed class Token : Java.Lang.Object, IBinder { }
    }

    public abstract class ViewGroup : View
    {
        readonly List<View> _children = new List<View>();

        protected ViewGroup(Context context) : base(context) { }
        protected ViewGroup(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public int ChildCount => _children.Count;
        /// <summary>The children in order (for the device program).</summary>
        public IReadOnlyList<View> Children => _children;

        public View GetChildAt(int index) => index >= 0 && index < _children.Count ? _children[index] : null;

        public void AddView(View child) => AddView(child, -1, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public void AddView(View child, int index) => AddView(child, index, child.LayoutParameters ?? GenerateDefaultLayoutParams());
        public void AddView(View child, LayoutParams @params) => AddView(child, -1, @params);
        public void AddView(View child, int width, int height) => AddView(child, -1, new LayoutParams(width, height));

        public virtual void AddView(View child, int index, LayoutParams @params)
        {
            if (child.Parent != null)
                throw new Java.Lang.IllegalStateException("The specified child already has a parent. You must call removeView() on the child's parent first.");
            child.LayoutParameters = @params;
            child.Parent = this;
            if (index < 0 || index > _children.Count) _children.Add(child); else _children.Insert(index, child);
        }

        protected virtual LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);

        public void RemoveView(View child)
        {
            if (_children.Remove(child)) child.Parent = null;
        }

        public virtual void RemoveAllViews()
        {
            foreach (var c in _children) c.Parent = null;
            _children.Clear();
        }

        public override T FindViewById<T>(int id)
        {
            if (Id == id && this is T self) return self;
            foreach (var c in _children)
                if (c.FindViewById<T>(id) is T found) return found;
            return null;
        }

        public void OffsetDescendantRectToMyCoords(View descendant, Rect rect)
        {
            for (var v = descendant; v != null && v != this; v = v.Parent as View)
            {
                rect.Left += v.Left - v.ScrollX; rect.Right += v.Left - v.ScrollX;
                rect.Top += v.Top - v.ScrollY; rect.Bottom += v.Top - v.ScrollY;
            }
        }

        /// <summary>
        /// Does nothing in this stub. In Android, this passes the request up the parent chain so
        /// ancestors stop intercepting the rest of the gesture.
        /// </summary>
        public void RequestDisallowInterceptTouchEvent(bool disallowIntercept) { }

        public override void Draw(Canvas canvas)
        {
            base.Draw(canvas);
            foreach (var c in _children.Where(c => c.Visibility == ViewStates.Visible).ToList())
            {
                canvas.Save();
                canvas.Translate(c.Left, c.Top);
                c.Draw(canvas);
                canvas.Restore();
            }
        }

        /// <summary>Every child is offered the whole size: a set size is kept, match-parent fills, wrap-content (and a weighted size 0, which takes the space left) may fill.</summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int w = MeasureSpec.GetSize(widthMeasureSpec), h = MeasureSpec.GetSize(heightMeasureSpec);
            foreach (var c in _children.Where(c => c.Visibility != ViewStates.Gone))
            {
                var lp = c.LayoutParameters;
                bool weighted = lp is Android.Widget.LinearLayout.LayoutParams { Weight: > 0 };
                c.Measure(ChildSpec(lp?.Width ?? LayoutParams.MatchParent, w, weighted), ChildSpec(lp?.Height ?? LayoutParams.WrapContent, h, weighted));
            }
            base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
        }

        protected void MeasureChild(View child, int parentWidthMeasureSpec, int parentHeightMeasureSpec)
        {
            var lp = child.LayoutParameters;
            child.Measure(ChildSpec(lp?.Width ?? LayoutParams.WrapContent, MeasureSpec.GetSize(parentWidthMeasureSpec)),
                ChildSpec(lp?.Height ?? LayoutParams.WrapContent, MeasureSpec.GetSize(parentHeightMeasureSpec)));
        }

        static int ChildSpec(int size, int parentSize, bool weighted = false) =>
            size > 0 || size == 0 && !weighted ? MeasureSpec.MakeMeasureSpec(size, MeasureSpecMode.Exactly)
            : MeasureSpec.MakeMeasureSpec(parentSize, size == LayoutParams.MatchParent ? MeasureSpecMode.Exactly : MeasureSpecMode.AtMost);

        /// <summary>
        /// Android's ViewGroup leaves OnLayout abstract. This stub puts each child that is not Gone
        /// at the top-left corner with its measured size, ignoring padding, margins and gravity.
        /// </summary>
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            foreach (var c in _children.Where(c => c.Visibility != ViewStates.Gone))
                c.Layout(0, 0, c.MeasuredWidth, c.MeasuredHeight);
        }

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int FillParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height) { Width = width; Height = height; }

            public int Width { get; set; }
            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height) { }

            public int LeftMargin { get; set; }
            public int TopMargin { get; set; }
            public int RightMargin { get; set; }
            public int BottomMargin { get; set; }
            public int MarginStart { get => LeftMargin; set => LeftMargin = value; }
            public int MarginEnd { get => RightMargin; set => RightMargin = value; }

            public void SetMargins(int left, int top, int right, int bottom)
            {
                LeftMargin = left; TopMargin = top; RightMargin = right; BottomMargin = bottom;
            }
        }
    }

    public class ViewTreeObserver : Java.Lang.Object
    {
        /// <summary>
        /// Always true in this stub. In Android an observer can stop being alive, and calling it
        /// after that throws.
        /// </summary>
        public bool IsAlive => true;
        public event EventHandler GlobalLayout;
        internal void DispatchGlobalLayout() => GlobalLayout?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Builds the view tree of a layout resource from the app's layout XML: the id is a constant of
    /// {PackageName}.Resource.Layout, whose file "layout/{Name}.xml" is embedded in the app's assembly. Read are the
    /// elements (LinearLayout, TextView, Button, EditText, SeekBar, View...), android:id ("@+id/X" is Resource.Id.X),
    /// layout_width/height (match_parent, wrap_content, Ndp), layout_weight, orientation, text and max.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        static readonly XNamespace s_android = "http://schemas.android.com/apk/res/android";

        LayoutInflater(Context context) { Context = context; }
        public Context Context { get; }
        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var app = (AndroidSystem.Application ?? (object)Context).GetType().Assembly;
            var name = Constants(app, "Layout").FirstOrDefault(f => (int)f.GetValue(null) == resource)?.Name
                ?? throw new Java.Lang.RuntimeException("Resource ID #0x" + resource.ToString("x") + " is no layout");
            View view;
            using (var xml = app.GetManifestResourceStream("layout/" + name + ".xml"))
                view = Build(XElement.Load(xml), app, null);
            if (root != null && attachToRoot)
            {
                root.AddView(view);
                return root;
            }
            return view;
        }

        static IEnumerable<FieldInfo> Constants(Assembly app, string kind) =>
            app.GetType(AndroidSystem.PackageName + ".Resource+" + kind)?.GetFields() ?? Enumerable.Empty<FieldInfo>();

        View Build(XElement e, Assembly app, ViewGroup parent)
        {
            string A(string name) => (string)e.Attribute(s_android + name);
            var type = typeof(View).Assembly.GetType("Android.Widget." + e.Name.LocalName) ?? typeof(View).Assembly.GetType("Android.Views." + e.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, Context);
            if (A("id") is string id)
                view.Id = (int)Constants(app, "Id").First(f => f.Name == id.Substring(id.IndexOf('/') + 1)).GetValue(null);
            if (view is Android.Widget.TextView text && A("text") != null) text.Text = A("text");
            if (view is Android.Widget.ProgressBar bar && A("max") != null) bar.Max = int.Parse(A("max"));
            if (view is Android.Widget.LinearLayout linear)
                linear.Orientation = A("orientation") == "vertical" ? Android.Widget.Orientation.Vertical : Android.Widget.Orientation.Horizontal;
            int width = Size(A("layout_width")), height = Size(A("layout_height"));
            view.LayoutParameters = parent is Android.Widget.LinearLayout
                ? new Android.Widget.LinearLayout.LayoutParams(width, height, float.Parse(A("layout_weight") ?? "0", CultureInfo.InvariantCulture))
                : new ViewGroup.LayoutParams(width, height);
            parent?.AddView(view);
            foreach (var child in e.Elements())
                Build(child, app, (ViewGroup)view);
            return view;
        }

        int Size(string value) => value switch
        {
            "match_parent" or "fill_parent" => ViewGroup.LayoutParams.MatchParent,
            null or "wrap_content" => ViewGroup.LayoutParams.WrapContent,
            _ => (int)TypedValue.ApplyDimension(ComplexUnitType.Dip, float.Parse(value.Replace("dp", ""), CultureInfo.InvariantCulture), Context.Resources.DisplayMetrics),
        };
    }

    public class ContextThemeWrapper : ContextWrapper
    {
        public ContextThemeWrapper() { }
        /// <summary>
        /// The theme id is only stored; no theme is ever applied to views made with this context,
        /// unlike Android.
        /// </summary>
        public ContextThemeWrapper(Context context, int themeResId) { BaseContextOf = context; ThemeResId = themeResId; }
        internal Context BaseContextOf { get; }
        internal int ThemeResId { get; }
        public override Context ApplicationContext => BaseContextOf?.ApplicationContext ?? base.ApplicationContext;
        public override void StartActivity(Intent intent)
        {
            if (BaseContextOf != null) BaseContextOf.StartActivity(intent); else base.StartActivity(intent);
        }
    }

    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

    public interface IMenuItem
    {
        int ItemId { get; }
        string Title { get; }
        Drawable Icon { get; }
        bool IsEnabled { get; }
        bool IsVisible { get; }
        View ActionView { get; }
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetIcon(int iconRes);
        void SetShowAsAction(ShowAsAction actionEnum);
        IMenuItem SetEnabled(bool enabled);
        IMenuItem SetVisible(bool visible);
        IMenuItem SetTitle(string title);
        IMenuItem SetActionView(View view);
    }

    public interface IMenu
    {
        IMenuItem Add(string title);
        int Size();
        IMenuItem GetItem(int index);
    }

    /// <summary>An options menu: its items in order (the device program lists and chooses them).</summary>
    public class Menu : Java.Lang.Object, IMenu
    {
        readonly List<IMenuItem> _items = new List<IMenuItem>();
        public IReadOnlyList<IMenuItem> Items => _items;
        public IMenuItem Add(string title) { var item = new MenuItem(0, title); _items.Add(item); return item; }
        public int Size() => _items.Count;
        public IMenuItem GetItem(int index) => _items[index];
    }

    public class MenuItem : Java.Lang.Object, IMenuItem
    {
        public MenuItem(int itemId, string title) { ItemId = itemId; Title = title; }
        public int ItemId { get; }
        public string Title { get; private set; }
        public Drawable Icon { get; private set; }
        public bool IsEnabled { get; private set; } = true;
        public bool IsVisible { get; private set; } = true;
        public View ActionView { get; private set; }
        public ShowAsAction ShowAsAction { get; private set; }
        public IMenuItem SetIcon(Drawable icon) { Icon = icon; return this; }
        public IMenuItem SetIcon(int iconRes) { Icon = new ResourceDrawable(iconRes); return this; }
        public void SetShowAsAction(ShowAsAction actionEnum) => ShowAsAction = actionEnum;
        public IMenuItem SetEnabled(bool enabled) { IsEnabled = enabled; return this; }
        public IMenuItem SetVisible(bool visible) { IsVisible = visible; return this; }
        public IMenuItem SetTitle(string title) { Title = title; return this; }
        public IMenuItem SetActionView(View view) { ActionView = view; return this; }
        public override string ToString() => Title;
    }

    public enum MotionEventActions { Down = 0, Up = 1, Move = 2, Cancel = 3, Outside = 4, PointerDown = 5, PointerUp = 6 }

    public sealed class MotionEvent : Java.Lang.Object
    {
        float _x, _y;

        MotionEvent() { }

        public MotionEventActions Action { get; private set; }
        public long DownTime { get; private set; }
        public long EventTime { get; private set; }
        /// <summary>
        /// This stub has only one pointer, and RawX and RawY equal GetX and GetY. Android gives
        /// screen coordinates for the raw values and view-relative ones for GetX and GetY.
        /// </summary>
        public int PointerCount => 1;
        public float RawX => _x;
        public float RawY => _y;
        public float GetX() => _x;
        public float GetY() => _y;

        /// <summary>
        /// The meta state is ignored and not stored in this stub.
        /// </summary>
        public static MotionEvent Obtain(long downTime, long eventTime, MotionEventActions action, float x, float y, int metaState) =>
            new MotionEvent { DownTime = downTime, EventTime = eventTime, Action = action, _x = x, _y = y };

        public void SetLocation(float x, float y) { _x = x; _y = y; }
        /// <summary>
        /// Does nothing in this stub. In Android the event goes back to a pool and must not be used
        /// afterward.
        /// </summary>
        public void Recycle() { }
    }

    public enum Keycode { Back = 4, Enter = 66 }

    public enum KeyEventActions { Down = 0, Up = 1 }

    public class KeyEvent : Java.Lang.Object
    {
        public KeyEvent(KeyEventActions action, Keycode code) { Action = action; KeyCode = code; }
        public KeyEventActions Action { get; }
        public Keycode KeyCode { get; }
        public char DisplayLabel => KeyCode == Keycode.Enter ? '\n' : '\0';
    }

    /// <summary>Detects taps (single, confirmed single, double) and long presses from one finger.</summary>
    public class GestureDetector : Java.Lang.Object
    {
        /// <summary>
        /// These are fixed pixel and millisecond values. Android's detector reads its timeouts and
        /// slop from ViewConfiguration, where the slop is scaled by screen density.
        /// </summary>
        const int TapTimeout = 100, LongPressTimeout = 500, DoubleTapTimeout = 300, TouchSlop = 24;
        readonly IOnGestureListener _listener;
        MotionEvent _down;
        bool _moved, _awaitingConfirm, _secondTap;
        long _lastUpTime;

        public GestureDetector(Context context, IOnGestureListener listener) { _listener = listener; }
        public GestureDetector(IOnGestureListener listener) { _listener = listener; }

        public bool OnTouchEvent(MotionEvent e)
        {
            var doubleTap = _listener as IOnDoubleTapListener;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    _secondTap = _awaitingConfirm && e.EventTime - _lastUpTime <= DoubleTapTimeout;
                    _awaitingConfirm = false;
                    _down = e;
                    _moved = false;
                    if (_secondTap && doubleTap != null) doubleTap.OnDoubleTap(e);
                    return _listener.OnDown(e);
                case MotionEventActions.Move:
                    if (_down == null) return false;
                    if (!_moved && (Math.Abs(e.GetX() - _down.GetX()) > TouchSlop || Math.Abs(e.GetY() - _down.GetY()) > TouchSlop)) _moved = true;
                    return _moved && _listener.OnScroll(_down, e, _down.GetX() - e.GetX(), _down.GetY() - e.GetY());
                case MotionEventActions.Up:
                    if (_down == null || _moved) return false;
                    // A long press is only seen when the finger lifts after the timeout. Android
                    // calls OnLongPress while the finger is still down. OnShowPress and OnFling
                    // are never called in this stub.
                    if (e.EventTime - _down.EventTime >= LongPressTimeout) { _listener.OnLongPress(_down); return true; }
                    if (_secondTap) return true;
                    bool handled = _listener.OnSingleTapUp(e);
                    if (doubleTap != null)
                    {
                        _awaitingConfirm = true;
                        _lastUpTime = e.EventTime;
                        Looper.MainLooper.Post(() => { if (_awaitingConfirm && _lastUpTime == e.EventTime) { _awaitingConfirm = false; doubleTap.OnSingleTapConfirmed(e); } }, DoubleTapTimeout);
                    }
                    return handled;
                default:
                    _down = null;
                    return false;
            }
        }

        public interface IOnGestureListener
        {
            bool OnDown(MotionEvent e);
            bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY);
            void OnLongPress(MotionEvent e);
            bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY);
            void OnShowPress(MotionEvent e);
            bool OnSingleTapUp(MotionEvent e);
        }

        public interface IOnDoubleTapListener
        {
            bool OnDoubleTap(MotionEvent e);
            bool OnSingleTapConfirmed(MotionEvent e);
        }

        public class SimpleOnGestureListener : Java.Lang.Object, IOnGestureListener, IOnDoubleTapListener
        {
            public virtual bool OnDown(MotionEvent e) => false;
            public virtual bool OnFling(MotionEvent e1, MotionEvent e2, float velocityX, float velocityY) => false;
            public virtual void OnLongPress(MotionEvent e) { }
            public virtual bool OnScroll(MotionEvent e1, MotionEvent e2, float distanceX, float distanceY) => false;
            public virtual void OnShowPress(MotionEvent e) { }
            public virtual bool OnSingleTapUp(MotionEvent e) => false;
            public virtual bool OnDoubleTap(MotionEvent e) => false;
            public virtual bool OnSingleTapConfirmed(MotionEvent e) => false;
        }
    }

    /// <summary>Pinch gestures need two fingers, which the device stand-in does not have: no scale is ever detected.</summary>
    public class ScaleGestureDetector : Java.Lang.Object
    {
        readonly IOnScaleGestureListener _listener;

        public ScaleGestureDetector(Context context, IOnScaleGestureListener listener) { _listener = listener; }

        public float ScaleFactor => 1f;
        public float FocusX { get; private set; }
        public float FocusY { get; private set; }
        public bool IsInProgress => false;

        public bool OnTouchEvent(MotionEvent e)
        {
            FocusX = e.GetX();
            FocusY = e.GetY();
            return true;
        }

        public interface IOnScaleGestureListener
        {
            bool OnScale(ScaleGestureDetector detector);
            bool OnScaleBegin(ScaleGestureDetector detector);
            void OnScaleEnd(ScaleGestureDetector detector);
        }

        public class SimpleOnScaleGestureListener : Java.Lang.Object, IOnScaleGestureListener
        {
            public virtual bool OnScale(ScaleGestureDetector detector) => false;
            public virtual bool OnScaleBegin(ScaleGestureDetector detector) => true;
            public virtual void OnScaleEnd(ScaleGestureDetector detector) { }
        }
    }

    public enum SurfaceOrientation { Rotation0 = 0, Rotation90 = 1, Rotation180 = 2, Rotation270 = 3 }

    public class Display : Java.Lang.Object
    {
        /// <summary>
        /// In this stub, rotation comes only from whether the screen is wider than tall, so only 0
        /// or 90 is ever given. Android reports the rotation relative to the device's natural
        /// orientation.
        /// </summary>
        public SurfaceOrientation Rotation => AndroidSystem.ScreenWidth > AndroidSystem.ScreenHeight ? SurfaceOrientation.Rotation90 : SurfaceOrientation.Rotation0;
        public int Width => AndroidSystem.ScreenWidth;
        public int Height => AndroidSystem.ScreenHeight;
        public void GetSize(Point outSize) { outSize.X = Width; outSize.Y = Height; }
        public void GetMetrics(DisplayMetrics outMetrics)
        {
            var m = Android.Content.Res.Resources.System.DisplayMetrics;
            outMetrics.Density = m.Density; outMetrics.DensityDpi = m.DensityDpi;
            outMetrics.WidthPixels = m.WidthPixels; outMetrics.HeightPixels = m.HeightPixels;
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    sealed class WindowManagerImpl : Java.Lang.Object, IWindowManager
    {
        internal static readonly WindowManagerImpl Instance = new WindowManagerImpl();
        public Display DefaultDisplay { get; } = new Display();
    }

    /// <summary>The window of an activity or dialog: its decor view holds the content; flags are kept, not acted on.</summary>
    public class Window : Java.Lang.Object
    {
        readonly object _owner;
        View _decor;

        internal Window(object owner) { _owner = owner; }

        /// <summary>
        /// The decor view here is a plain View with no children. In Android it is a FrameLayout
        /// that holds the content view.
        /// </summary>
        public View DecorView => _decor ??= new View((_owner as Context) ?? (_owner as Dialog)?.Context);
        public Color StatusBarColor { get; private set; }
        public SoftInput SoftInputMode { get; private set; }
        public int LayoutWidth { get; private set; } = ViewGroup.LayoutParams.MatchParent;
        public int LayoutHeight { get; private set; } = ViewGroup.LayoutParams.MatchParent;

        public void SetStatusBarColor(Color color) => StatusBarColor = color;
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
        public void SetLayout(int width, int height) { LayoutWidth = width; LayoutHeight = height; }
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0, ImplicitOnly = 1, NotAlways = 2 }

    [Flags]
    public enum ShowFlags { Implicit = 1, Forced = 2 }

    [Flags]
    public enum ImeAction { Unspecified = 0, None = 1, Go = 2, Search = 3, Send = 4, Next = 5, Done = 6, Previous = 7 }

    [Flags]
    public enum ImeFlags { NoFullscreen = 0x2000000, NoExtractUi = 0x10000000 }

    /// <summary>The soft keyboard: shown for a view or hidden; the device program may read IsShown.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public static bool IsShown { get; private set; }

        /// <summary>
        /// The view and flags are ignored in this stub. Android shows the keyboard only for the
        /// view the input method is serving.
        /// </summary>
        public bool ShowSoftInput(View view, ShowFlags flags)
        {
            IsShown = true;
            return true;
        }

        /// <summary>
        /// The token and flags are ignored, so any call hides the keyboard. Android hides it only
        /// when the token belongs to the window that has the input method.
        /// </summary>
        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags)
        {
            bool was = IsShown;
            IsShown = false;
            return was;
        }
    }
}
