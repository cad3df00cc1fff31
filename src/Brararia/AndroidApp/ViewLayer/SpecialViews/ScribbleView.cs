/*
 * Draws a touch drawing surface that records each stroke point as a small bundle holding an action
 * name and coordinates, and replays these bundles into a Path. Points are stored divided by the
 * view width and scaled back by the width when drawn, so the drawing follows the view's size. The
 * recorded list serves both state saving and undo: restoring and undoing each rebuild the path by
 * replaying bundles through ApplyPathAction. An optional background bitmap is drawn under the
 * path, and GetBitmap renders the whole view into a new bitmap.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Util;
using Android.Views;
using Console = System.Console;
using Exception = System.Exception;

namespace Brararia.AndroidApp.ViewLayer.SpecialViews
{
    public class ScribbleView : View
    {
        private const string BaseStateKey = "ScribbleCanvasBaseState";
        private const string PathActionsKey = "PathActions";

        private const string MoveToKey = "MoveTo";
        private const string LineToKey = "LineTo";

        private const string ActionKey = "ActionKey";
        private const string XKey = "XKey";
        private const string YKey = "YKey";

        /// <summary>
        /// Background image set by SetBitmap, drawn at its own pixel size from the top-left corner.
        /// </summary>
        private Bitmap _scribble;

        private Paint _foreground;
        private Paint _background;
        private Path _path = new Path();

        /// <summary>
        /// Every MoveTo and LineTo applied to _path, in order; it is the only source for restore
        /// and undo.
        /// </summary>
        private List<Bundle> _pathActions;

        /// <summary>
        /// Called with true on each applied path action and with false from Initialize; during
        /// construction it is not yet set.
        /// </summary>
        public Action<bool> HasDrawnChangesCallBack;
        public bool HasBeenDrawn;

        public ScribbleView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            Initialize();
        }

        public ScribbleView(Context context)
            : base(context)
        {
            Initialize();
        }

        private void Initialize()
        {
            // Initialize also runs from Undo when no actions are left, so it resets the pen to
            // black at width 6 and clears the action list, but it keeps _scribble.
            _path = new Path();
            _foreground = new Paint
            {
                Color = Color.Black,
            };
            _foreground.SetStyle(Paint.Style.Stroke);
            _foreground.StrokeJoin = Paint.Join.Round;
            _foreground.StrokeCap = Paint.Cap.Round;
            _foreground.StrokeWidth = 6.0f;

            _background = new Paint { Color = Color.White };
            SetBackgroundColor(Color.White);

            _pathActions = new List<Bundle>();

            HasDrawnChangesCallBack?.Invoke(false);
        }

        public void SetPaint(int color, int thickness)
        {
            // A stroke width of 0 means hairline in Android, so 1 is the smallest width used.
            if (thickness == 0) thickness = 1;

            _foreground.Color = new Color(color);
            _foreground.StrokeWidth = thickness;
        }

        public void SetBitmap(Bitmap bitmap)
        {
            _scribble = bitmap;
        }

        protected override void OnDraw(Canvas canvas)
        {
            if (_scribble != null)
                canvas.DrawBitmap(_scribble, 0, 0, _background);


            // Stored points are fractions of the width; e.g. with Width 1000, a point stored as
            // (0.25, 0.4) is drawn at (250, 400).
            canvas.DrawPath(ScalePath(_path, DisplayFactor), _foreground);
            base.OnDraw(canvas);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            if (!HasBeenDrawn)
            {
                SetBackgroundColor(Color.White);
            }

            // A touch at (250, 400) in a view 1000 wide is stored as (0.25, 0.4); y is divided by
            // the width as well, not by the height.
            float x = e.GetX() * SaveFactor;
            float y = e.GetY() * SaveFactor;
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
                // Other actions, such as cancel, are not consumed.
                default:
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Replay goes through ApplyPathAction, so each replayed bundle is appended to _pathActions
        /// again and fires the callback.
        /// </summary>
        private void RestorePathAction(Bundle bundle)
        {
            float x = bundle.GetFloat(XKey);
            float y = bundle.GetFloat(YKey);
            string action = bundle.GetString(ActionKey);

            ApplyPathAction(action, x, y);

        }

        private void ApplyPathAction(string action, float x, float y)
        {
            HasDrawnChangesCallBack?.Invoke(true);

            var bundle = new Bundle();
            bundle.PutString(ActionKey, action);
            bundle.PutFloat(XKey, x);
            bundle.PutFloat(YKey, y);
            // The bundle is recorded before the switch, so an unknown action name is already in
            // the list when the exception is thrown.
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

        private Path ScalePath(Path input, float scale)
        {
            var output = new Path(input);
            var matrix = new Matrix();
            matrix.SetScale(scale, scale);
            output.Transform(matrix);
            return output;
        }

        /// <summary>
        /// Strokes are saved as the array of action bundles, next to the base class state.
        /// </summary>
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
            // Only a bundle that carries BaseStateKey came from OnSaveInstanceState; any other
            // state goes to the base class unchanged.
            if (state != null && (state as Bundle)?.ContainsKey(BaseStateKey) == true)
            {
                Bundle bundle = (Bundle)state;
                base.OnRestoreInstanceState(bundle.GetParcelable(BaseStateKey) as IParcelable);

                var actionsBundles = bundle.GetParcelableArray(PathActionsKey);
                if (actionsBundles == null)
                    return;

                foreach (Bundle actionBundle in actionsBundles)
                    RestorePathAction(actionBundle);
            }
            else base.OnRestoreInstanceState(state);
        }

        /// <summary>
        /// Keeps only the actions before the last MoveTo, which drops the last stroke; e.g. for
        /// MoveTo, LineTo, LineTo, MoveTo, LineTo the last MoveTo is at index 3, so the first three
        /// actions are replayed. With no MoveTo the index is -1 and every action is dropped.
        /// </summary>
        public void Undo()
        {
            var newPathActions = new List<Bundle>();
            int lastMoveIndex = _pathActions.FindLastIndex(b => b.GetString(ActionKey) == MoveToKey);
            foreach (var bundle in _pathActions)
            {
                if (newPathActions.Count >= lastMoveIndex) break;

                newPathActions.Add(bundle);
            }

            // The list is emptied first because replaying appends to it again.
            _pathActions = new List<Bundle>();
            _path.Reset();

            foreach (Bundle actionBundle in newPathActions)
                RestorePathAction(actionBundle);

            // With nothing left to draw, the view resets and reports false to the callback.
            if (newPathActions.Count == 0)
            {
                Initialize();
            }

            Invalidate();
        }

        public Bitmap GetBitmap()
        {
            return GetBitmap(Width, Height);
        }

        /// <summary>
        /// The bitmap is always rendered at the view size; it is scaled to the requested size only
        /// when the view is smaller in either dimension, and otherwise it keeps the view size.
        /// </summary>
        public Bitmap GetBitmap(int outputWidth, int outputHeight)
        {
            Bitmap bitmap = Bitmap.CreateBitmap(Width, Height, Bitmap.Config.Argb8888);
            var canvas = new Canvas(bitmap);
            Draw(canvas);

            if(Width < outputWidth || Height < outputHeight)
            {
                bitmap = Bitmap.CreateScaledBitmap(bitmap, outputWidth, outputHeight, false);
            }
            return bitmap;
        }
        /// <summary>
        /// Turns touch pixels into fractions of the width, and DisplayFactor turns them back.
        /// </summary>
        private float SaveFactor => 1.0f / Width;
        private float DisplayFactor => Width;

        
    }
}
