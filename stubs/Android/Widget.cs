// Stand-in for the Android platform (Android.Widget, Android.Text, Android.Text.Method), written from the app's calls:
// text views and fields (text, hint, filters, editor actions), buttons and check boxes, images, layouts, lists and
// spinners over adapters, pickers, toasts. Plain objects in the view tree; no rendering.
using System.Collections;
using System.Linq;
using System.Text.RegularExpressions;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Text;
using Android.Text.Method;
using Android.Util;
using Android.Views;
using Android.Views.InputMethods;
using ICharSequence = Java.Lang.ICharSequence;
using Integer = Java.Lang.Integer;

namespace Android.Text
{
    public interface ISpanned : ICharSequence
    {
    }

    public class SpannedString : Java.Lang.String, ISpanned
    {
        public SpannedString(string text) : base(text) { }
    }

    public interface IInputFilter
    {
        ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend);
    }

    /// <summary>Keeps the text at most Max characters long.</summary>
    public class InputFilterLengthFilter : Java.Lang.Object, IInputFilter
    {
        public InputFilterLengthFilter(int max) { Max = max; }
        public int Max { get; }

        /// <summary>
        /// Same arithmetic as Android's length filter, which keeps room for Max minus the untouched
        /// rest of dest. For example, Max 5, dest "abcd", replacing one character, typing "xyz"
        /// gives keep 2 and "xy". Android also steps back one character so it never splits a
        /// surrogate pair; this stub cuts at exactly start + keep.
        /// </summary>
        public ICharSequence FilterFormatted(ICharSequence source, int start, int end, ISpanned dest, int dstart, int dend)
        {
            int keep = Max - (dest.Length() - (dend - dstart));
            if (keep <= 0) return new Java.Lang.String("");
            if (keep >= end - start) return null;
            return source.SubSequenceFormatted(start, start + keep);
        }
    }

    [Flags]
    public enum InputTypes
    {
        Null = 0, ClassText = 1, ClassNumber = 2, ClassPhone = 3, ClassDatetime = 4,
        TextFlagCapSentences = 0x4000, TextFlagMultiLine = 0x20000, TextFlagNoSuggestions = 0x80000,
        TextVariationPassword = 0x80, NumberFlagSigned = 0x1000, NumberFlagDecimal = 0x2000,
    }

    public static class TextUtils
    {
        public sealed class TruncateAt : Java.Lang.Object
        {
            TruncateAt(string name) { Name = name; }
            public string Name { get; }
            public static TruncateAt Start { get; } = new TruncateAt("START");
            public static TruncateAt Middle { get; } = new TruncateAt("MIDDLE");
            public static TruncateAt End { get; } = new TruncateAt("END");
            public static TruncateAt Marquee { get; } = new TruncateAt("MARQUEE");
        }

        public static bool IsEmpty(string text) => string.IsNullOrEmpty(text);
    }

    /// <summary>HTML to plain text: tags dropped (line breaks and paragraphs kept as new lines), entities decoded.</summary>
    public static class Html
    {
        /// <summary>
        /// Unlike Android, which keeps bold, italics, links and other markup as spans, this gives
        /// plain text with no spans, collapses all whitespace and trims the ends.
        /// </summary>
        public static ISpanned FromHtml(string source)
        {
            var text = Regex.Replace(source ?? "", @"\s+", " ");
            text = Regex.Replace(text, @"<\s*br\s*/?\s*>|</\s*(p|div|li|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, "<[^>]*>", "");
            return new SpannedString(System.Net.WebUtility.HtmlDecode(text).Trim());
        }
    }

    public class TextChangedEventArgs : EventArgs
    {
        public TextChangedEventArgs(IEnumerable<char> text, int start, int before, int after) { Text = text; Start = start; BeforeCount = before; AfterCount = after; }
        public IEnumerable<char> Text { get; }
        public int Start { get; }
        public int BeforeCount { get; }
        public int AfterCount { get; }
    }

    public class AfterTextChangedEventArgs : EventArgs
    {
        public AfterTextChangedEventArgs(ICharSequence editable) { Editable = editable; }
        public ICharSequence Editable { get; }
    }
}

namespace Android.Text.Method
{
    public interface IKeyListener
    {
    }

    public interface ITransformationMethod
    {
        string Transform(string text);
    }

    public interface IMovementMethod
    {
    }

    /// <summary>Shows each character as a dot.</summary>
    public class PasswordTransformationMethod : Java.Lang.Object, ITransformationMethod
    {
        public static PasswordTransformationMethod Instance { get; } = new PasswordTransformationMethod();
        public string Transform(string text) => new string('•', text?.Length ?? 0);
    }

    /// <summary>Typed characters outside Accepted are dropped.</summary>
    public class DigitsKeyListener : Java.Lang.Object, IKeyListener
    {
        DigitsKeyListener(string accepted) { Accepted = accepted; }
        public string Accepted { get; }
        public static DigitsKeyListener GetInstance(string accepted) => new DigitsKeyListener(accepted);
    }

    public class LinkMovementMethod : Java.Lang.Object, IMovementMethod
    {
        public static LinkMovementMethod Instance { get; } = new LinkMovementMethod();
    }
}

namespace Android.Widget
{
    public enum Orientation { Horizontal = 0, Vertical = 1 }

    public class TextView : View
    {
        string _text = "";
        IInputFilter[] _filters = Array.Empty<IInputFilter>();

        public TextView(Context context) : base(context) { }
        public TextView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        /// <summary>Setting the text runs the input filters, then raises TextChanged and AfterTextChanged.</summary>
        public string Text
        {
            get => _text;
            set => Replace(0, _text.Length, value ?? "", false);
        }

        public ICharSequence TextFormatted { get => new Java.Lang.String(_text); set => Text = value?.ToString(); }
        public string Hint { get; set; }
        public float TextSize { get; set; } = 14f * 2;
        public int CurrentTextColor { get; private set; } = Color.Black.ToArgb();
        public GravityFlags Gravity { get; set; }
        public TextUtils.TruncateAt Ellipsize { get; set; }
        public int CompoundDrawablePadding { get; set; }
        public IMovementMethod MovementMethod { get; set; }
        public Typeface Typeface { get; set; } = Typeface.Default;
        public InputTypes InputType { get; set; } = InputTypes.ClassText;
        public IKeyListener KeyListener { get; set; }
        public ITransformationMethod TransformationMethod { get; set; }
        public ImeAction ImeOptions { get; set; }
        public int MaxLines { get; private set; } = int.MaxValue;
        public bool AllCaps { get; private set; }
        public Drawable[] CompoundDrawables { get; private set; } = new Drawable[4];
        public IInputFilter[] GetFilters() => _filters;
        /// <summary>The text as the screen shows it (transformed, e.g. dots for a password).</summary>
        public string DisplayText =>
            (TransformationMethod ?? (InputType.HasFlag(InputTypes.ClassText | InputTypes.TextVariationPassword) ? PasswordTransformationMethod.Instance : null))?.Transform(_text)
            ?? (AllCaps ? _text.ToUpperInvariant() : _text);

        public event EventHandler<TextChangedEventArgs> TextChanged;
        public event EventHandler<AfterTextChangedEventArgs> AfterTextChanged;
        public event EventHandler<EditorActionEventArgs> EditorAction;

        /// <summary>Replaces text[start..end) with the new text, after the input filters (and key listener when typed).</summary>
        internal void Replace(int start, int end, string insert, bool typed)
        {
            if (typed && KeyListener is DigitsKeyListener digits)
                insert = new string(insert.Where(c => digits.Accepted.IndexOf(c) >= 0).ToArray());
            ICharSequence source = new Java.Lang.String(insert);
            var dest = new SpannedString(_text);
            foreach (var filter in _filters)
                source = filter.FilterFormatted(source, 0, source.Length(), dest, start, end) ?? source;
            var result = source.ToString();
            _text = _text.Substring(0, start) + result + _text.Substring(end);
            OnTextReplaced(start + result.Length);
            TextChanged?.Invoke(this, new TextChangedEventArgs(_text, start, end - start, result.Length));
            AfterTextChanged?.Invoke(this, new AfterTextChangedEventArgs(new Java.Lang.String(_text)));
        }

        internal virtual void OnTextReplaced(int cursor) { }

        public void SetText(string text, BufferType type) => Text = text;
        public void SetTextColor(Color color) => CurrentTextColor = color.ToArgb();
        public void SetTextSize(ComplexUnitType unit, float size) => TextSize = TypedValue.ApplyDimension(unit, size, Resources.System.DisplayMetrics);
        /// <summary>
        /// Both overloads are empty in this stub, while Android applies the style's text colour,
        /// size and typeface.
        /// </summary>
        public void SetTextAppearance(int resId) { }
        public void SetTextAppearance(Context context, int resId) { }
        public void SetTypeface(Typeface tf, TypefaceStyle style) => Typeface = Typeface.Create(tf, style);
        /// <summary>
        /// Only MaxLines changes here, whereas Android's setSingleLine also clears the multi-line
        /// input flag. So Type still treats a new line per InputType.
        /// </summary>
        public void SetSingleLine() => SetSingleLine(true);
        public void SetSingleLine(bool singleLine) => MaxLines = singleLine ? 1 : int.MaxValue;
        public void SetLines(int lines) => MaxLines = lines;
        public void SetMaxLines(int maxLines) => MaxLines = maxLines;
        /// <summary>
        /// Empty in this stub; Android limits the view's width to that many ems.
        /// </summary>
        public void SetMaxEms(int maxEms) { }
        /// <summary>
        /// Android's setWidth fixes the width exactly, setting both the minimum and the maximum;
        /// this stub only sets the minimum.
        /// </summary>
        public void SetWidth(int pixels) => SetMinimumWidth(pixels);
        public void SetAllCaps(bool allCaps) => AllCaps = allCaps;
        public void SetFilters(IInputFilter[] filters) => _filters = filters ?? Array.Empty<IInputFilter>();
        public void SetCompoundDrawablesWithIntrinsicBounds(Drawable left, Drawable top, Drawable right, Drawable bottom) => CompoundDrawables = new[] { left, top, right, bottom };
        public void SetCompoundDrawablesRelativeWithIntrinsicBounds(Drawable start, Drawable top, Drawable end, Drawable bottom) => CompoundDrawables = new[] { start, top, end, bottom };

        /// <summary>The editor action key (Done, Go, Next...) was pressed.</summary>
        public void OnEditorAction(ImeAction actionCode)
        {
            // The stub only raises EditorAction. When no handler takes the action, Android also
            // acts on its own: Next moves focus and Done closes the keyboard.
            var args = new EditorActionEventArgs(false, actionCode, null);
            EditorAction?.Invoke(this, args);
        }

        public enum BufferType { Normal = 0, Spannable = 1, Editable = 2 }

        public class EditorActionEventArgs : EventArgs
        {
            public EditorActionEventArgs(bool handled, ImeAction actionId, KeyEvent e) { Handled = handled; ActionId = actionId; Event = e; }
            public bool Handled { get; set; }
            public ImeAction ActionId { get; }
            public KeyEvent Event { get; }
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context) { Focusable = FocusableInTouchMode = Clickable = true; }
        public EditText(Context context, IAttributeSet attrs) : this(context) { }

        public int SelectionStart { get; private set; }
        public int SelectionEnd { get; private set; }

        public void SetSelection(int index) => SetSelection(index, index);
        public void SetSelection(int start, int stop)
        {
            // Bad bounds give a .NET IndexOutOfRangeException here; Android throws
            // IndexOutOfBoundsException.
            if (start < 0 || stop > Text.Length || start > stop) throw new IndexOutOfRangeException("setSelection(" + start + ", " + stop + ") out of bounds for length " + Text.Length);
            SelectionStart = start;
            SelectionEnd = stop;
        }
        public void SelectAll() => SetSelection(0, Text.Length);

        /// <summary>
        /// The user types: the text replaces the selection, through the key listener and input filters. In a
        /// single-line field a new line is the editor action key (the field's IME action, else Done).
        /// </summary>
        public void Type(string typed)
        {
            var parts = (InputType & InputTypes.TextFlagMultiLine) != 0 ? new[] { typed ?? "" } : (typed ?? "").Split('\n');
            for (int i = 0; i < parts.Length; i++)
            {
                if (i > 0)
                    OnEditorAction((ImeOptions & (ImeAction)0xFF) == ImeAction.Unspecified ? ImeAction.Done : ImeOptions & (ImeAction)0xFF);
                if (parts[i].Length > 0)
                    Replace(SelectionStart, SelectionEnd, parts[i], true);
            }
        }

        internal override void OnTextReplaced(int cursor) => SelectionStart = SelectionEnd = Math.Min(cursor, Text.Length);
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context) { Focusable = Clickable = true; }
        public Button(Context context, IAttributeSet attrs) : this(context) { }
    }

    public class CompoundButton : Button
    {
        bool _checked;

        public CompoundButton(Context context) : base(context) { }

        public Drawable ButtonDrawable { get; set; } = new ResourceDrawable(0);

        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked == value) return;
                _checked = value;
                CheckedChange?.Invoke(this, new CheckedChangeEventArgs(value));
            }
        }

        public event EventHandler<CheckedChangeEventArgs> CheckedChange;

        /// <summary>A click toggles the check, then runs the click handlers.</summary>
        public override bool PerformClick()
        {
            Checked = !Checked;
            base.PerformClick();
            return true;
        }

        public class CheckedChangeEventArgs : EventArgs
        {
            public CheckedChangeEventArgs(bool isChecked) { IsChecked = isChecked; }
            public bool IsChecked { get; }
        }
    }

    public class CheckBox : CompoundButton
    {
        public CheckBox(Context context) : base(context) { }
    }

    /// <summary>
    /// The inherited PerformClick toggles, so clicking a checked radio button unchecks it here.
    /// Android's RadioButton only checks on click and never unchecks.
    /// </summary>
    public class RadioButton : CompoundButton
    {
        public RadioButton(Context context) : base(context) { }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context) { }
        public ImageView(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Drawable Drawable { get; private set; }
        public ColorStateList ImageTintList { get; set; }
        public ColorFilter ColorFilter { get; private set; }
        public ScaleType Scale { get; private set; } = ScaleType.FitCenter;
        public bool AdjustViewBounds { get; private set; }
        public int MaxHeight { get; private set; } = int.MaxValue;

        public void SetImageDrawable(Drawable drawable) => Drawable = drawable;
        public void SetImageBitmap(Bitmap bitmap) => Drawable = bitmap == null ? null : new BitmapDrawable(Resources.System, bitmap);
        public void SetScaleType(ScaleType scaleType) => Scale = scaleType;
        public void SetAdjustViewBounds(bool adjustViewBounds) => AdjustViewBounds = adjustViewBounds;
        public void SetMaxHeight(int maxHeight) => MaxHeight = maxHeight;
        public void SetColorFilter(ColorFilter cf) => ColorFilter = cf;

        protected override void OnDraw(Canvas canvas) => Drawable?.Draw(canvas);

        public sealed class ScaleType : Java.Lang.Object
        {
            ScaleType(string name) { Name = name; }
            public string Name { get; }
            public static ScaleType CenterCrop { get; } = new ScaleType("CENTER_CROP");
            public static ScaleType FitCenter { get; } = new ScaleType("FIT_CENTER");
            public static ScaleType FitStart { get; } = new ScaleType("FIT_START");
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context) { Focusable = Clickable = true; }
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context) { }
        public LinearLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        public Orientation Orientation { get; set; }
        public GravityFlags Gravity { get; private set; }
        public void SetGravity(GravityFlags gravity) => Gravity = gravity;

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() =>
            Orientation == Orientation.Horizontal ? new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent) : new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, float weight) : base(width, height) { Weight = weight; }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
            public float Weight { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context) { }
        public FrameLayout(Context context, IAttributeSet attrs) : base(context, attrs) { }

        protected override ViewGroup.LayoutParams GenerateDefaultLayoutParams() => new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height) { }
            public LayoutParams(int width, int height, GravityFlags gravity) : base(width, height) { Gravity = gravity; }
            public GravityFlags Gravity { get; set; } = (GravityFlags)(-1);
        }
    }

    public enum GridAlign { Bounds = 0, Margins = 1 }

    public class GridLayout : ViewGroup
    {
        public GridLayout(Context context) : base(context) { }

        public int ColumnCount { get; set; } = int.MinValue;
        public GridAlign AlignmentMode { get; set; } = GridAlign.Margins;
        public bool ColumnOrderPreserved { get; set; } = true;

        public static Spec InvokeSpec(int start, int size) => new Spec(start, size);

        public class Spec : Java.Lang.Object
        {
            internal Spec(int start, int size) { Start = start; Size = size; }
            public int Start { get; }
            public int Size { get; }
        }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams() : base(WrapContent, WrapContent) { }
            public Spec ColumnSpec { get; set; }
            public Spec RowSpec { get; set; }
            public GravityFlags Gravity { get; private set; }
            public void SetGravity(GravityFlags gravity) => Gravity = gravity;
        }
    }

    public class ScrollView : FrameLayout
    {
        public ScrollView(Context context) : base(context) { }
        /// <summary>
        /// Jumps straight to the position; Android animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        /// <summary>
        /// Only a negative y is clamped, to 0; Android also limits the scroll to the content's
        /// height.
        /// </summary>
        public void ScrollTo(int x, int y) { ScrollX = x; ScrollY = Math.Max(0, y); }
    }

    public class HorizontalScrollView : FrameLayout
    {
        public HorizontalScrollView(Context context) : base(context) { }
        /// <summary>
        /// Jumps straight to the position; Android animates the scroll.
        /// </summary>
        public void SmoothScrollTo(int x, int y) => ScrollTo(x, y);
        /// <summary>
        /// Only a negative x is clamped, to 0; Android also limits the scroll to the content's
        /// width.
        /// </summary>
        public void ScrollTo(int x, int y) { ScrollX = Math.Max(0, x); ScrollY = y; }
    }

    public class Space : View
    {
        public Space(Context context) : base(context) { }
    }

    public class ProgressBar : View
    {
        int _progress;

        public ProgressBar(Context context) : base(context) { }

        public bool Indeterminate { get; set; }
        public Drawable IndeterminateDrawable { get; set; } = new ResourceDrawable(0);
        public int Max { get; set; } = 100;

        public int Progress
        {
            get => _progress;
            set
            {
                var v = Math.Clamp(value, 0, Max);
                if (v == _progress) return;
                _progress = v;
                OnProgressChanged(v);
            }
        }

        internal virtual void OnProgressChanged(int progress) { }
    }

    public class SeekBar : ProgressBar
    {
        public SeekBar(Context context) : base(context) { Focusable = true; }

        public event EventHandler<ProgressChangedEventArgs> ProgressChanged;

        internal override void OnProgressChanged(int progress) => ProgressChanged?.Invoke(this, new ProgressChangedEventArgs(this, progress, false));

        public class ProgressChangedEventArgs : EventArgs
        {
            public ProgressChangedEventArgs(SeekBar seekBar, int progress, bool fromUser) { SeekBar = seekBar; Progress = progress; FromUser = fromUser; }
            public SeekBar SeekBar { get; }
            public int Progress { get; }
            public bool FromUser { get; }
        }
    }

    /// <summary>The base of adapters: the views of its rows.</summary>
    public abstract class BaseAdapter : Java.Lang.Object
    {
        internal event Action Changed;
        public abstract int Count { get; }
        public abstract Java.Lang.Object GetItem(int position);
        public abstract long GetItemId(int position);
        public abstract View GetView(int position, View convertView, ViewGroup parent);
        public virtual View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
        public void NotifyDataSetChanged() => Changed?.Invoke();
    }

    /// <summary>Rows of a list as text views showing each item's text.</summary>
    public class ArrayAdapter : BaseAdapter
    {
        readonly Context _context;
        readonly List<object> _items;

        public ArrayAdapter(Context context, int resource, IList objects)
        {
            _context = context;
            // The items are copied into a new list, so later changes to the caller's list don't
            // show even after NotifyDataSetChanged. Android's ArrayAdapter keeps the given list
            // itself.
            _items = objects.Cast<object>().ToList();
        }

        public Context Context => _context;
        public override int Count => _items.Count;
        public override Java.Lang.Object GetItem(int position) => _items[position] as Java.Lang.Object ?? _items[position]?.ToString();
        public override long GetItemId(int position) => position;
        /// <summary>
        /// Ignored in this stub; Android uses this layout for drop-down rows.
        /// </summary>
        public void SetDropDownViewResource(int resource) { }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // The resource passed to the constructor is ignored; Android inflates that layout for
            // each row, while this builds a bare TextView.
            var view = convertView as TextView ?? new TextView(_context);
            view.Text = _items[position]?.ToString();
            return view;
        }

        public override View GetDropDownView(int position, View convertView, ViewGroup parent) => GetView(position, convertView, parent);
    }

    public class ArrayAdapter<T> : ArrayAdapter
    {
        public ArrayAdapter(Context context, int resource, T[] objects) : base(context, resource, objects) { }
        public ArrayAdapter(Context context, int resource, IList<T> objects) : base(context, resource, objects.ToList()) { }
    }

    /// <summary>A view whose children are the adapter's rows (rebuilt when the adapter's data change).</summary>
    public abstract class AdapterView : ViewGroup
    {
        BaseAdapter _adapter;

        protected AdapterView(Context context) : base(context) { }

        public BaseAdapter Adapter
        {
            get => _adapter;
            set
            {
                if (_adapter != null) _adapter.Changed -= Refresh;
                _adapter = value;
                if (_adapter != null) _adapter.Changed += Refresh;
                Refresh();
            }
        }

        public int Count => _adapter?.Count ?? 0;

        internal abstract void Refresh();

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemLongClickEventArgs : EventArgs
        {
            public ItemLongClickEventArgs(bool handled, AdapterView parent, View view, int position, long id) { Handled = handled; Parent = parent; View = view; Position = position; Id = id; }
            public bool Handled { get; set; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(AdapterView parent, View view, int position, long id) { Parent = parent; View = view; Position = position; Id = id; }
            public AdapterView Parent { get; }
            public View View { get; }
            public int Position { get; }
            public long Id { get; }
        }
    }

    /// <summary>Shows every row; tapping a row raises ItemClick, long-pressing raises ItemLongClick.</summary>
    public class ListView : AdapterView
    {
        public ListView(Context context) : base(context) { }

        public Drawable Divider { get; set; } = new ResourceDrawable(0);

        public event EventHandler<ItemClickEventArgs> ItemClick;
        public event EventHandler<ItemLongClickEventArgs> ItemLongClick;

        internal override void Refresh()
        {
            RemoveAllViews();
            for (int i = 0; i < Count; i++)
            {
                int position = i;
                // Every row is built anew on each refresh, with no recycled view passed in.
                // Android's ListView only builds the visible rows and hands back scrolled-off
                // views as convertView.
                var row = Adapter.GetView(i, null, this);
                row.DefaultClick = () => ItemClick?.Invoke(this, new ItemClickEventArgs(this, row, position, Adapter.GetItemId(position)));
                row.DefaultLongClick = () =>
                {
                    var args = new ItemLongClickEventArgs(true, this, row, position, Adapter.GetItemId(position));
                    ItemLongClick?.Invoke(this, args);
                    return ItemLongClick != null && args.Handled;
                };
                AddView(row, new LayoutParams(LayoutParams.MatchParent, LayoutParams.WrapContent));
            }
        }
    }

    /// <summary>Shows the selected row; SetSelection (also the device's choice) raises ItemSelected when it changes.</summary>
    public class Spinner : AdapterView
    {
        int _selected = -1;

        public Spinner(Context context) : base(context) { Focusable = Clickable = true; }

        public int SelectedItemPosition => _selected;
        public View SelectedView => GetChildAt(0);
        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        /// <summary>The texts of the drop-down rows (for the device program).</summary>
        public IReadOnlyList<string> Items =>
            Enumerable.Range(0, Count).Select(i => (Adapter.GetDropDownView(i, null, this) as TextView)?.Text ?? Adapter.GetItem(i)?.ToString()).ToList();

        internal override void Refresh()
        {
            int wanted = Count == 0 ? -1 : Math.Clamp(_selected, 0, Count - 1);
            _selected = -2;
            Select(wanted);
        }

        public void SetSelection(int position) => Select(position);

        void Select(int position)
        {
            if (position == _selected || position >= Count) return;
            _selected = position;
            RemoveAllViews();
            if (position < 0) return;
            var view = Adapter.GetView(position, null, this);
            AddView(view);
            Post(() => { if (_selected == position) ItemSelected?.Invoke(this, new ItemSelectedEventArgs(this, view, position, Adapter.GetItemId(position))); });
        }
    }

    public class DatePicker : FrameLayout
    {
        public DatePicker(Context context) : base(context) { }
        public System.DateTime DateTime { get; set; } = System.DateTime.Today;
    }

    public class TimePicker : FrameLayout
    {
        public TimePicker(Context context) : base(context) { }
        public Integer CurrentHour { get; set; } = new Integer(System.DateTime.Now.Hour);
        public Integer CurrentMinute { get; set; } = new Integer(System.DateTime.Now.Minute);
        public bool Is24HourView { get; private set; }
        public void SetIs24HourView(Java.Lang.Boolean is24HourView) => Is24HourView = is24HourView.BooleanValue();
    }

    public enum ToastLength { Short = 0, Long = 1 }

    public class Toast : Java.Lang.Object
    {
        Toast(string text) { Text = text; }
        public string Text { get; }
        /// <summary>
        /// The duration is ignored; Show reports the text to AndroidSystem instead of displaying
        /// it.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);
        public void Show() => AndroidSystem.RaiseToast(Text);
    }
}
