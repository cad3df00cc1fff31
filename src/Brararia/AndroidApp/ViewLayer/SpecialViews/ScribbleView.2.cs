/*
 * Draws freehand strokes over a background bitmap and exports them burned into a copy of that
 * bitmap. Touch input becomes actions (move-to, line-to, paint change) that are logged as Bundles
 * in _pathActions and also applied to _history, a list of path and paint pairs. Because the log
 * replays through the same method, it is what instance state saves and restores. Coordinates are
 * divided by the view width before storage, so paths are scaled back up to the view width in
 * OnDraw or to the bitmap width in GetBitmap. Undo trims both lists back to the last stroke start.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using Android.Util;
using Android.Graphics;
using System.Collections.Generic;
using System;
using Android.Runtime;

namespace Brararia.AndroidApp.ViewLayer.SpecialViews
{
    public class ScribbleView : View
    {
        /// <summary>
        /// Keys for the saved state Bundle and for each logged action; the three action names are
        /// the only values ApplyPathAction accepts.
        /// </summary>
        private const string BaseStateKey = "SignCanvasBaseState";
        private const string PathActionsKey = "PathActions";
        private const string ActionMoveToKey = "MoveTo";
        private const string ActionLineToKey = "LineTo";
        private const string ActionChangePaint = "ChangePaint";
        private const string ActionKey = "ActionKey";
        private const string XKey = "XKey";
        private const string YKey = "YKey";

        private Paint _foregroundPaint;
        private Path _path;
        /// <summary>
        /// Drawable strokes; each item's Path is in width-normalized units and keeps the Paint that
        /// was current when the stroke began.
        /// </summary>
        private List<HistoryItem> _history;
        /// <summary>
        /// Replayable log of every applied action, in order; it is the only stroke data saved in
        /// instance state.
        /// </summary>
        private List<Bundle> _pathActions;
        /// <summary>
        /// Invoked on every draw with whether any stroke is present.
        /// </summary>
        public Action<bool> HasDrawnChangesCallBack;
        public bool HasBeenDrawn = false;
        private Bitmap _bitmap;
        /// <summary>
        /// Multiplying a touch coordinate by this maps the view width to 1. Example: with Width
        /// 800, touch x 400 gives 0.5; y uses the same factor, so a y of 600 gives 0.75.
        /// </summary>
        private float SaveFactor
        {
            get { return (1.0f / Width); }
        }
        /// <summary>
        /// Bitmap width over height, replaced by SetBitmap; OnMeasure sizes the view from it.
        /// </summary>
        private float _aspectRatio = 1.334f;

        public ScribbleView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            this.InitClean();
        }

        public ScribbleView(Context context) : base(context)
        {
            this.InitClean();
        }

        /// <summary>
        /// Also used by ClearDrawing: it empties both lists and resets the paint to black with
        /// width 3, but keeps the bitmap and aspect ratio.
        /// </summary>
        private void InitClean()
        {
            this.HasBeenDrawn = false;
            this._history = new List<HistoryItem>();
            this._pathActions = new List<Bundle>();
            this._path = new Path();
            this._foregroundPaint = new Paint
            {
                Color = Color.Black,
                StrokeJoin = Paint.Join.Round,
                StrokeCap = Paint.Cap.Round,
                StrokeWidth = 3f,
            };
            this._foregroundPaint.SetStyle(Paint.Style.Stroke);
            SetBackgroundColor(Color.White);
        }

        /// <summary>
        /// A new Paint object is created rather than changing the existing one, so strokes already
        /// in _history keep their own paint.
        /// </summary>
        private void ApplayPaint(int color, int width) {
            this._foregroundPaint = new Paint
            {
                StrokeJoin = Paint.Join.Round,
                StrokeCap = Paint.Cap.Round,
                Color = new Color(color),
                StrokeWidth = width,
            };
            this._foregroundPaint.SetStyle(Paint.Style.Stroke);
        }

        public void SetPaint(int color, int width) {
            // Logged as an action so that a restore replays it at the same point between strokes.
            // The color travels in the x slot and the tripled width in the y slot; for example,
            // width 2 becomes a stroke width of 6.
            this.ApplyPathAction(ActionChangePaint, color, width*3);
        }

        public void Undo() {
            if (this._history.Count == 0) {
                return;
            }
            this._history.RemoveAt(this._history.Count - 1);

            // Removes logged actions from the end up to and including the newest move-to, which
            // starts the stroke just dropped from _history. Line-tos and any paint changes logged
            // after that move-to are removed too.
            while (this._pathActions.Count > 0) {
                int pathIndex = this._pathActions.Count - 1;
                bool hitStrokeStart = this._pathActions[pathIndex].GetString(ActionKey) == ActionMoveToKey;
                this._pathActions.RemoveAt(this._pathActions.Count - 1);
                if (hitStrokeStart) {
                    break;
                }
            }
            Invalidate();
        }

        public void SetBitmap(Bitmap bitmap) {
            this._bitmap = bitmap;
            this._aspectRatio = (float)bitmap.Width / (float)bitmap.Height;
            // Reassigning LayoutParameters requests a new layout, so OnMeasure runs again with the
            // new ratio.
            this.LayoutParameters = this.LayoutParameters;
            this.Invalidate();
        }

        private struct HistoryItem {
            public Path path;
            public Paint paint;
        }

        protected override void OnDraw(Canvas canvas)
        {
            // Without a bitmap no strokes are drawn, though they are still recorded.
            if (this._bitmap != null) {
                Rect srcRect = new Rect(0, 0, this.Width, this.Height);
                // A null source rectangle draws the whole bitmap, stretched into the view bounds.
                canvas.DrawBitmap(this._bitmap, null, srcRect, null);
                foreach (HistoryItem item in this._history) {
                    // Each stored path is copied and scaled by Width, undoing the division in
                    // OnTouchEvent.
                    canvas.DrawPath(this.ScalePath(item.path, this.Width), item.paint);
                }
            }
            this.HasDrawnChangesCallBack?.Invoke(this._history.Count > 0);

            base.OnDraw(canvas);
        }

        public override bool OnTouchEvent(MotionEvent e)
        {
            float fac = this.SaveFactor;
            var saveX = e.GetX() * fac;
            var saveY = e.GetY() * fac;

            // Only down and move are handled: down starts a new stroke, and move extends the
            // current one and redraws. Returning true keeps the view receiving the rest of the
            // gesture.
            switch (e.Action)
            {
                case MotionEventActions.Down:
                    this.ApplyPathAction(ActionMoveToKey, saveX, saveY);
                    break;
                case MotionEventActions.Move:
                    this.ApplyPathAction(ActionLineToKey, saveX, saveY);
                    Invalidate();
                    break;
            }
            return true;
        }

        private Path ScalePath(Path input, float scale) {
            // Works on a copy so the stored path stays in normalized units.
            var path = new Path(input);
            var m = new Matrix();
            m.SetScale(scale, scale);
            path.Transform(m);
            return path;
        }

        protected override IParcelable OnSaveInstanceState()
        {
            base.OnSaveInstanceState();
            Bundle bundle = new Bundle();
            bundle.PutParcelable(ScribbleView.BaseStateKey, base.OnSaveInstanceState());
            // The base state is nested under its own key, and the action log is stored next to it
            // for replay.
            bundle.PutParcelableArray(ScribbleView.PathActionsKey, this._pathActions.ToArray());
            return bundle;
        }

        protected override void OnRestoreInstanceState(IParcelable state)
        {
            Bundle bundle = state as Bundle;
            if (bundle != null && bundle.ContainsKey(ScribbleView.BaseStateKey))
            {
                base.OnRestoreInstanceState(bundle.GetParcelable(ScribbleView.BaseStateKey) as IParcelable);
                IParcelable[] pathActions = bundle.GetParcelableArray(ScribbleView.PathActionsKey);
                // Replaying goes through ApplyPathAction, which rebuilds _history and re-adds each
                // action to _pathActions. This restores paints and strokes in their original
                // order.
                for (int i = 0; i < pathActions.Length; i++)
                {
                    this.RestorePathAction((Bundle)pathActions[i]);
                }
            }
            else
            {
                base.OnRestoreInstanceState(state);
            }
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            if (this._aspectRatio >= 0)
            {
                int width = View.MeasureSpec.GetSize(widthMeasureSpec);
                int height = View.MeasureSpec.GetSize(heightMeasureSpec);
                // The first argument to SetMeasuredDimension is the width, so newHeight ends up as
                // the measured width and newWidth as the measured height. Example: 1000 by 600
                // available with ratio 1.334 gives a height of 749.6, which is too tall. The
                // height is clamped to 600 and the width becomes 800.4, so the view measures 800
                // by 600.
                float newHeight = width;
                float newWidth = width / this._aspectRatio;

                if (newWidth > height)
                {
                    newWidth = height;
                    newHeight = newWidth * this._aspectRatio;
                }

                SetMeasuredDimension((int)newHeight, (int)newWidth);
            }
            else
            {
                base.OnMeasure(widthMeasureSpec, heightMeasureSpec);
            }
        }

        private void RestorePathAction(Bundle bundle)
        {
            float x = bundle.GetFloat(ScribbleView.XKey);
            float y = bundle.GetFloat(ScribbleView.YKey);
            string action = bundle.GetString(ScribbleView.ActionKey);

            this.ApplyPathAction(action, x, y);
        }

        private void ApplyPathAction(string action, float x, float y)
        {
            // Any action, paint changes included, marks the view as drawn, which GetBitmap checks.
            if (!this.HasBeenDrawn) {
                this.HasBeenDrawn = true;
            }

            Bundle pathAction = new Bundle();
            pathAction.PutString(ActionKey, action);
            pathAction.PutFloat(XKey, x);
            pathAction.PutFloat(YKey, y);
            // The action is logged before it is applied.
            this._pathActions.Add(pathAction);
            switch (action)
            {
                case ScribbleView.ActionMoveToKey:
                    this.HasBeenDrawn = true;
                    // Each stroke gets a new Path. The history item holds this same Path object,
                    // so later line-tos extend it in place.
                    this._path = new Path();
                    this._path.MoveTo(x, y);
                    this._history.Add(new HistoryItem { path = this._path, paint = this._foregroundPaint });
                    break;
                case ScribbleView.ActionLineToKey:
                    this._path.LineTo(x, y);
                    break;
                case ScribbleView.ActionChangePaint:
                    // For paint changes, x and y carry the color and width and are cast back to
                    // int.
                    this.ApplayPaint((int)x, (int)y);
                    break;
                default:
                    throw new Exception("InvalidPathAction");
            }
        }

        public Bitmap GetBitmap() {
            // If no action was ever applied, or there is no bitmap, the stored bitmap itself is
            // returned, not a copy.
            if (!this.HasBeenDrawn || this._bitmap == null) {
                return this._bitmap;
            }
            var newHeight = this._bitmap.Height;
            var newWidth = this._bitmap.Width;
            Rect srcRect = new Rect(0, 0, newWidth, newHeight);
            // The output has the bitmap's own size rather than the view's, so normalized paths are
            // scaled by the bitmap width. Example: a point at 0.5 on a 2000-wide bitmap lands at
            // 1000.
            Bitmap result = Bitmap.CreateBitmap(newWidth, newHeight, Bitmap.Config.Argb8888);
            Canvas canvas = new Canvas(result);
            canvas.DrawBitmap(this._bitmap, null, srcRect, null);

            foreach (HistoryItem item in this._history) {
                // A copy of the stroke's Paint is made thinner by 0.8, so the Paint shared by
                // strokes and the screen keeps its width.
                var paint = new Paint(item.paint);
                paint.AntiAlias = true;
                paint.StrokeMiter *= 0.8f;
                paint.StrokeWidth *= 0.8f;
                canvas.DrawPath(this.ScalePath(item.path, newWidth), paint);
            }
            return result;
        }

        public void ClearDrawing()
        {
            // Invalidate redraws the bitmap alone, and the next draw reports no strokes through
            // the callback.
            this.InitClean();
            Invalidate();
        }
    }
}
