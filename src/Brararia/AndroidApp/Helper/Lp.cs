/*
 * Short helpers that build or adjust layout parameters in one expression, so a view can be added
 * with its parameters inline.
 */
using Android.Views;
using Android.Widget;

namespace Brararia.AndroidApp.Helper
{
    /// <summary>
    /// Short forms for layout parameters.
    /// </summary>
    public static class Lp
    {
        public static LinearLayout.LayoutParams LinearLayoutLp(int width, int height) => new LinearLayout.LayoutParams(width, height);

        /// <summary>
        /// Width and height are pixel sizes or the platform's MatchParent/WrapContent constants.
        /// Weight shares out the space left over in the parent layout.
        /// </summary>
        public static LinearLayout.LayoutParams LinearLayoutLp(int width, int height, int weight) => new LinearLayout.LayoutParams(width, height, weight);

        /// <summary>
        /// The same object comes back, so the call can be chained inside an AddView.
        /// </summary>
        public static LinearLayout.LayoutParams SetMargins(LinearLayout.LayoutParams layoutParams, int left, int top, int right, int bottom)
        {
            layoutParams.SetMargins(left, top, right, bottom);
            return layoutParams;
        }

        /// <summary>
        /// The same margin on all four sides.
        /// </summary>
        public static FrameLayout.LayoutParams SetMargins(this FrameLayout.LayoutParams layoutParams, int margin)
        {
            layoutParams.SetMargins(margin, margin, margin, margin);
            return layoutParams;
        }

        /// <summary>
        /// Each call returns a new instance, so callers may change the result without affecting
        /// other views.
        /// </summary>
        public static ViewGroup.LayoutParams WrapContentLayoutParam() => new ViewGroup.LayoutParams(ViewGroup.LayoutParams.WrapContent, ViewGroup.LayoutParams.WrapContent);
    }
}
