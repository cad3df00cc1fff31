/*
 * Draws a count badge: a filled circle in the top right of its bounds with the number centred in
 * it, sized from the bounds height. SetCount turns the number into text and asks for a redraw;
 * empty text draws nothing.
 */
using Android.Graphics;
using Android.Graphics.Drawables;

namespace Brararia.AndroidApp.Widgets
{
    /// <summary>
    /// Round badge with a number, drawn in the top right corner of the icon it is layered on;
    /// nothing is drawn for 0.
    /// </summary>
    public class CountDrawable : Drawable
    {
        readonly Paint _badgePaint;
        readonly Paint _textPaint;
        string _count = "";

        public CountDrawable(Color backgroundColor, Color foregroundColor)
        {
            _badgePaint = new Paint { Color = backgroundColor, AntiAlias = true };
            _badgePaint.SetStyle(Paint.Style.Fill);
            _textPaint = new Paint { Color = foregroundColor, AntiAlias = true, TextAlign = Paint.Align.Center };
        }

        /// <summary>
        /// Counts above 99 show as "99+".
        /// </summary>
        public void SetCount(int count)
        {
            // For example, 0 or -2 give "" (no badge), 7 gives "7" and 150 gives "99+".
            _count = count <= 0 ? "" : count > 99 ? "99+" : count.ToString();
            InvalidateSelf();
        }

        public override void Draw(Canvas canvas)
        {
            if (_count.Length == 0)
                return;

            var bounds = Bounds;
            // A radius of a quarter of the height makes the circle touch the top and right edges:
            // bounds 48 high give radius 12, centred 12 in from both.
            float radius = bounds.Height() / 4f;
            float centerX = bounds.Right - radius;
            float centerY = bounds.Top + radius;
            canvas.DrawCircle(centerX, centerY, radius, _badgePaint);
            // The three-character "99+" gets smaller text. Placing the baseline a third of the
            // text size below the centre makes the digits look vertically centred.
            _textPaint.TextSize = radius * (_count.Length > 2 ? 1f : 1.4f);
            canvas.DrawText(_count, centerX, centerY + _textPaint.TextSize / 3f, _textPaint);
        }

        public override void SetAlpha(int alpha)
        {
        }

        public override void SetColorFilter(ColorFilter colorFilter)
        {
        }

        public override int Opacity => (int)Format.Translucent;
    }
}
