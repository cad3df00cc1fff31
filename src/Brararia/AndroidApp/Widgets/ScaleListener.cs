/*
 * Tracks one pinch gesture as a running product of the detector's scale factors, starting from
 * App.GlobalZoomFactor captured in OnScaleBegin, and exposes the rounded zoom percentage while the
 * gesture lasts. StateChanged fires on begin, on each scale step and on end. ScaleEnded fires
 * after the final StateChanged, once the gesture is over.
 */
using System;
using Android.Content;
using Android.Views;

namespace Brararia.AndroidApp.Widgets
{
    /// <summary>
    /// Turns a pinch into a zoom percentage (50 to 150, steps of 10) starting from the app's
    /// current zoom.
    /// </summary>
    public class ScaleListener : ScaleGestureDetector.SimpleOnScaleGestureListener
    {
        float _scale = 1f;
        int _startFactor = 100;

        public bool ScalingInProgress { get; private set; }

        public int CalculatedScaleFactor { get; private set; } = 100;

        public event EventHandler StateChanged;
        public event EventHandler ScaleEnded;

        public ScaleListener(Context context)
        {
        }

        public override bool OnScaleBegin(ScaleGestureDetector detector)
        {
            _startFactor = App.GlobalZoomFactor;
            _scale = 1f;
            CalculatedScaleFactor = _startFactor;
            ScalingInProgress = true;
            StateChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public override bool OnScale(ScaleGestureDetector detector)
        {
            _scale *= detector.ScaleFactor;
            // Scales the captured start zoom, rounds to the nearest multiple of ten and then
            // clamps to 50..150. For example, a start of 100 with an accumulated 1.27 gives 12.7,
            // which rounds to 13, so 130. A start of 140 with 1.2 gives 168, which becomes 170 and
            // is clamped to 150.
            CalculatedScaleFactor = Math.Max(50, Math.Min(150, (int)Math.Round(_startFactor * _scale / 10) * 10));
            StateChanged?.Invoke(this, EventArgs.Empty);
            return true;
        }

        public override void OnScaleEnd(ScaleGestureDetector detector)
        {
            ScalingInProgress = false;
            StateChanged?.Invoke(this, EventArgs.Empty);
            ScaleEnded?.Invoke(this, EventArgs.Empty);
        }
    }
}
