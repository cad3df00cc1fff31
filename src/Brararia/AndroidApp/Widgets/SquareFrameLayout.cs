using Android.Content;
using Android.Widget;

namespace Brararia.AndroidApp.Widgets
{
    /// <summary>
    /// Frame whose height always equals its width (menu tiles).
    /// </summary>
    public class SquareFrameLayout : FrameLayout
    {
        public SquareFrameLayout(Context context) : base(context)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            base.OnMeasure(widthMeasureSpec, widthMeasureSpec);
        }
    }
}
