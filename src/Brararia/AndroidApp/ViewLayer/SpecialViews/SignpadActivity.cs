/*
 * Collects a signature on a pad and returns it to the caller as PNG bytes in the activity result.
 * CreateIntent packs a title, a message and a flag into intent extras. OnCreate shows the message
 * above a clear button and a SignpadView, which may also paint the message as gray text behind the
 * strokes. The view records strokes as ScribbleView does, width-relative and replayed from
 * bundles, but keeps its height at a third of its width. It reports changes through a callback
 * without arguments, which the activity uses to enable save and clear. Leaving by back or by the
 * up arrow asks for confirmation first. A small placeholder type at the end builds a colored bar
 * with a centered logo image.
 */
using System;
using System.Collections.Generic;

using AndroidX.AppCompat.App;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Util;
using Android.Views;
using Android.Widget;
using Brararia.AndroidApp.Bindings;
using Brararia.AndroidApp.Extensions;
using Brararia.AndroidApp.Helper;
using AlertDialog = Android.App.AlertDialog;

namespace Brararia.AndroidApp.ViewLayer.SpecialViews
{
    [Activity]
    public class SignpadActivity : AppCompatActivity
    {
        /// <summary>
        /// Key of the PNG byte array in the result intent returned on save.
        /// </summary>
        public const string IMAGE_DATA_KEY = "ImageData";

        private const string TitleKey = "title";
        private const string MessageKey = "message";
        private const string ShowBgDescription = "showbgdescription";

        private SignpadView _signpadView = null;
        private IMenuItem _menuSave = null;

        /// <summary>
        /// Remembers whether save should be enabled, because the draw callback can run before the
        /// menu item exists; OnCreateOptionsMenu reads this value.
        /// </summary>
        private bool _saveButtonIsEnabled = false;

        /// <summary>
        /// The flag decides whether the message is also drawn inside the pad.
        /// </summary>
        public static Intent CreateIntent(Context context, string title, string message, bool showBgDescription)
        {
            var intent = new Intent(context, typeof(SignpadActivity));
            intent.PutExtra(TitleKey, title);
            intent.PutExtra(MessageKey, message);
            intent.PutExtra(ShowBgDescription, showBgDescription);
            return intent;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);

            this.SupportActionBar.SetDisplayShowHomeEnabled(true);
            this.SupportActionBar.SetDisplayHomeAsUpEnabled(true);
            this.SetTheme(Resource.Style.AppTheme_NoActionBar);

            Title = Intent.GetStringExtra(TitleKey);

            int mainMargin = AndroidHelper.Grid_2_0;
            // On screens lower than 400 dp the margins are dropped to leave more room for the pad.
            if (this.Resources.Configuration.ScreenHeightDp < 400)
                mainMargin = 0;

            var root = new FrameLayout(this) { LayoutParameters = new ViewGroup.LayoutParams(-1, -1) };
            root.SetBackgroundColor(new Color(228, 228, 228));

            var mainParent = new LinearLayout(this)
            {
                Orientation = Orientation.Vertical,
                LayoutParameters =
                    new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.MatchParent) { MarginStart = mainMargin, MarginEnd = mainMargin, TopMargin = mainMargin, BottomMargin = mainMargin }
            };
            root.AddView(mainParent);

            // Height 0 with weight 1 makes the message share the remaining height with the pad and
            // scroll when the text does not fit.
            var messageScrollView = new ScrollView(this)
            {
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                    0, 1.0f)
            };
            mainParent.AddView(messageScrollView);

            var textView = new TextView(this)
            {
                Text = Intent.GetStringExtra(MessageKey),
                LayoutParameters =
                    new FrameLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent,
                        ViewGroup.LayoutParams.WrapContent),
                TextSize = 24.0f,
                Background = new ColorDrawable(Color.Transparent),
                Gravity = GravityFlags.Center,
                Focusable = false
            };
            messageScrollView.AddView(textView);

            var buttonParent = new LinearLayout(this)
            {
                Orientation = Orientation.Horizontal,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent)
                { Gravity = GravityFlags.Right }
            };

            // Starts disabled; the draw callback enables it after the first stroke.
            var clearButton = new Button(this)
            {
                Text = AppTranslation.DataBaseTextConstant.WINDOWCLEARBUTTON,
                LayoutParameters = new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent,
                    ViewGroup.LayoutParams.WrapContent),
                Enabled = false
            };
            clearButton.Click += delegate { _signpadView.ClearDrawing(); };
            clearButton.DeactivateTextWithAllCapitalLetters();
            buttonParent.AddView(clearButton);

            mainParent.AddView(buttonParent);

            // The message string is passed as the pad's title, and the fixed id lets Android save
            // and restore the pad's strokes.
            _signpadView = new SignpadView(this, Intent.GetStringExtra(MessageKey), Intent.GetBooleanExtra(ShowBgDescription, false))
            {
                Id = 1337,
                LayoutParameters = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, ViewGroup.LayoutParams.WrapContent, 1.0f)
            };
            mainParent.AddView(_signpadView);

            // Set right after construction, so it is in place before any touch; the pad raises
            // HasBeenDrawn only while a callback is attached.
            _signpadView.HasBeenDrawnChangedCallBack = () =>
            {
                _saveButtonIsEnabled = _signpadView.HasBeenDrawn;
                _menuSave?.SetEnabled(_signpadView.HasBeenDrawn);

                clearButton.Enabled = _signpadView.HasBeenDrawn;
            };

            AndroidHelper.SetItemBackgroundSelectable(clearButton);

            SetContentView(root);
        }

        public override bool OnCreateOptionsMenu(IMenu menu)
        {
            // Labeled with the translated OK text, and starts with the remembered enabled state.
            _menuSave = menu.Add(AppTranslation.DataBaseTextConstant.WINDOWOKBUTTON);
            _menuSave?.SetEnabled(_saveButtonIsEnabled);
            _menuSave?.SetShowAsAction(ShowAsAction.IfRoom);
            return base.OnCreateOptionsMenu(menu);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Android.Resource.Id.Home:
                    OnBackPressed();
                    return true;
            }

            if (item == _menuSave)
            {
                // GetBitmap(800) returns a bitmap at the view size when the view is at least 800
                // wide; otherwise it returns one scaled to 800 by 266.
                var data = BitmapUtil.ToPngByteArray(_signpadView.GetBitmap(800));
                var dataResultIntent = new Intent();
                dataResultIntent.PutExtra(IMAGE_DATA_KEY, data);

                // The caller reads the bytes under IMAGE_DATA_KEY of the result.
                SetResult(Result.Ok, dataResultIntent);
                Finish();
            }
            return base.OnOptionsItemSelected(item);
        }

        /// <summary>
        /// Back never closes the activity directly; only the dialog's positive button finishes it,
        /// without setting a result, so the caller gets Android's default canceled result.
        /// </summary>
        public override void OnBackPressed()
        {
            ShowCancelConfirmDialog();
        }

        private void ShowCancelConfirmDialog()
        {
            // The message is the translated cancel text followed by a question mark; the negative
            // button only closes the dialog.
            var dialog = new AlertDialog.Builder(this)
                ?.SetMessage($"{AppTranslation.DataBaseTextConstant.WINDOWCANCELBUTTON}?")
                ?.SetCancelable(true)
                ?.SetPositiveButton(AppTranslation.StaticTranslationContract.GetStaticTranslation(AppTranslation.StaticTranslationContract.OverridableConstants.YES), delegate { Finish(); })
                ?.SetNegativeButton(AppTranslation.StaticTranslationContract.GetStaticTranslation(AppTranslation.StaticTranslationContract.OverridableConstants.NO), delegate { })
                ?.Create();

            if (dialog == null) return;

            // Runs once the dialog is shown, when its buttons exist.
            dialog.ShowEvent += (_, _) =>
            {
                dialog.DeactivateAllButtonCapitalLetters();
            };
            dialog.Show();
        }
    }

    public class SignpadView : View
    {
        /// <summary>
        /// Height is the width divided by this, e.g. 900 wide gives 300 high.
        /// </summary>
        private const int aspectRatio = 3;
        private const string BaseStateKey = "SignCanvasBaseState";
        private const string PathActionsKey = "PathActions";

        private const string MoveToKey = "MoveTo";
        private const string LineToKey = "LineTo";

        private const string ActionKey = "ActionKey";
        private const string XKey = "XKey";
        private const string YKey = "YKey";

        private Paint _foregroundPaint;
        private Paint _backgroundPaint;
        private Path _path;

        /// <summary>
        /// Every recorded point, replayed on restore; ClearDrawing drops them by creating a new
        /// list.
        /// </summary>
        private List<Bundle> _pathActions;

        /// <summary>
        /// Called without arguments, so listeners read HasBeenDrawn to get the new state.
        /// </summary>
        public Action HasBeenDrawnChangedCallBack;
        public bool HasBeenDrawn;

        private float SaveFactor => 1.0f / Width;
        private float DisplayFactor => Width;

        /// <summary>
        /// Text drawn inside the pad when _showBgDescription is true; the activity passes the
        /// message here.
        /// </summary>
        private readonly string _title;
        private readonly bool _showBgDescription;

        public SignpadView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            InitClean();
        }

        public SignpadView(Context context, string title, bool showBgDescription)
            : base(context)
        {
            _title = title;
            _showBgDescription = showBgDescription;
            InitClean();
        }

        /// <summary>
        /// Used by the constructors and by ClearDrawing. The flag is reset and the callback invoked
        /// first, which lets the activity disable save and clear; during construction the callback
        /// is still null.
        /// </summary>
        private void InitClean()
        {
            HasBeenDrawn = false;
            HasBeenDrawnChangedCallBack?.Invoke();

            _pathActions = new List<Bundle>();

            _path = new Path();
            _foregroundPaint = new Paint
            {
                Color = Color.Black,
            };
            _foregroundPaint.SetStyle(Paint.Style.Stroke);
            _foregroundPaint.StrokeJoin = Paint.Join.Round;
            _foregroundPaint.StrokeCap = Paint.Cap.Round;
            _foregroundPaint.StrokeWidth = 6.0f;

            _backgroundPaint = new Paint { Color = Color.White };
            SetBackgroundColor(Color.White);
        }

        protected override void OnDraw(Canvas canvas)
        {
            // The text is drawn before the path so strokes cover it; it also ends up in GetBitmap
            // output, because that method calls Draw.
            DrawText(canvas);

            canvas.DrawPath(ScalePath(_path, DisplayFactor), _foregroundPaint);
            base.OnDraw(canvas);
        }

        private void DrawText(Canvas canvas)
        {
            if (!_showBgDescription) return;

            var paint = new Paint
            {
                TextSize = 25,
                AntiAlias = true,
                TextAlign = Paint.Align.Center,
                Color = Color.Gray
            };

            // Ascent is negative, so the baseline sits below the middle by half the ascent; e.g.
            // Height 300 with an ascent of -23 gives 161.5.
            canvas.DrawText(this._title, (float)(canvas.Width / 2), (canvas.Height - paint.Ascent()) / 2, paint);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            // Both x and y are stored as fractions of the width, so a pad restored at another
            // width draws the same shape at a new scale.
            float saveFactor = SaveFactor;

            float x = e.GetX() * saveFactor;
            float y = e.GetY() * saveFactor;
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    ApplyPathAction(MoveToKey, x, y);
                    break;
                case MotionEventActions.Move:
                    ApplyPathAction(LineToKey, x, y);
                    Invalidate();
                    break;
                case MotionEventActions.Up:
                    break;
                // Other actions are ignored but still consumed, because the method returns true
                // for every event.
                default:
                    break;
            }
            return true;
        }

        private Path ScalePath(Path input, float scale)
        {
            var output = new Path(input);
            var matrix = new Matrix();
            matrix.SetScale(scale, scale);
            output.Transform(matrix);
            return output;
        }

        protected override IParcelable OnSaveInstanceState()
        {
            base.OnSaveInstanceState();

            Bundle state = new Bundle();
            state.PutParcelable(BaseStateKey, base.OnSaveInstanceState());
            state.PutParcelableArray(PathActionsKey, _pathActions.ToArray());
            return state;
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            // Only a non-null bundle that carries BaseStateKey came from OnSaveInstanceState; any
            // other state goes to the base class unchanged.
            if (state is Bundle { } && (state as Bundle).ContainsKey(BaseStateKey))
            {
                Bundle bundle = (Bundle)state;
                base.OnRestoreInstanceState(bundle.GetParcelable(BaseStateKey) as IParcelable);

                var actionsBundles = bundle.GetParcelableArray(PathActionsKey);
                if (actionsBundles == null)
                    return;

                // Replaying through ApplyPathAction rebuilds _path, refills _pathActions and sets
                // HasBeenDrawn, which re-enables save and clear.
                foreach (Bundle actionBundle in actionsBundles)
                    RestorePathAction(actionBundle);
            }
            else base.OnRestoreInstanceState(state);
        }

        /// <summary>
        /// The height spec is ignored; the pad is always as tall as its width divided by
        /// aspectRatio, using integer division.
        /// </summary>
        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            int measureWidth = MeasureSpec.GetSize(widthMeasureSpec);
            MeasureSpec.GetSize(heightMeasureSpec);
            SetMeasuredDimension(measureWidth, measureWidth / aspectRatio);
        }

        private void RestorePathAction(Bundle bundle)
        {
            float x = bundle.GetFloat(XKey);
            float y = bundle.GetFloat(YKey);
            string action = bundle.GetString(ActionKey);

            ApplyPathAction(action, x, y);
        }

        private void ApplyPathAction(string action, float x, float y)
        {
            // The flag and the callback change only on the first action after a reset, and only
            // when a callback is attached.
            if (!HasBeenDrawn && HasBeenDrawnChangedCallBack != null)
            {
                HasBeenDrawn = true;
                HasBeenDrawnChangedCallBack();
            }


            var bundle = new Bundle();
            bundle.PutString(ActionKey, action);
            bundle.PutFloat(XKey, x);
            bundle.PutFloat(YKey, y);
            _pathActions.Add(bundle);

            switch (action)
            {
                case MoveToKey:
                    _path.MoveTo(x, y);
                    break;
                case LineToKey:
                    _path.LineTo(x, y);
                    break;
                default:
                    throw new Exception("InvalidPathAction");
            }
        }

        /// <summary>
        /// Returns null until something is drawn. The bitmap is rendered at the view size and
        /// scaled to width by width/aspectRatio only when the view is narrower than width; e.g. a
        /// 600 by 200 view with width 800 becomes 800 by 266, while a 1080 by 360 view is returned
        /// unscaled.
        /// </summary>
        public Bitmap GetBitmap(int width)
        {
            if (!HasBeenDrawn)
                return null;

            int height = width / aspectRatio;

            Bitmap bitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            Draw(canvas);

            if (Width < width)
                return Bitmap.CreateScaledBitmap(bitmap, width, height, false);
            else
                return bitmap;
        }

        /// <summary>
        /// Invalidate makes the cleared strokes disappear at once.
        /// </summary>
        public void ClearDrawing()
        {
            InitClean();
            Invalidate();
        }
    }

    /// <summary>
    /// Builds a vertical RootView, without subclassing View, holding a colored bar that takes the
    /// weighted height, with LogoView centered inside it at DefaultMargin on every side.
    /// </summary>
    public class EditableListKeyboardPlaceholderView
    {
        private const int MATCH_PARENT = ViewGroup.LayoutParams.MatchParent;
        private const int WRAP_CONTENT = ViewGroup.LayoutParams.WrapContent;

        private static readonly int DefaultMargin = AndroidHelper.DefaultGrid_2_0;
        
        public readonly ImageView LogoView;
        public readonly LinearLayout RootView;

        public EditableListKeyboardPlaceholderView(Context context, ViewManager viewManager, Color appBarBackgroundColor)
        {
            RootView = new LinearLayout(context) { Orientation = Orientation.Vertical };

            // The value AddLayout returns serves as the bar and as the logo's parent.
            var appBar = viewManager.AddLayout(new FrameLayout(context), RootView,
                new LinearLayout.LayoutParams(MATCH_PARENT, 0, 1.0f));
            appBar.SetBackgroundColor(appBarBackgroundColor);

            LogoView = viewManager.AddView(new ImageView(context), appBar, new FrameLayout.LayoutParams(WRAP_CONTENT, WRAP_CONTENT)
            {
                Gravity = GravityFlags.Center,
                MarginStart = DefaultMargin,
                MarginEnd = DefaultMargin,
                TopMargin = DefaultMargin,
                BottomMargin = DefaultMargin,
            });
        }
    }
}
