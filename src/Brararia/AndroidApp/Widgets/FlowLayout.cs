/*
 * Arranges visible children in columns: each goes below the previous one, and a child that would
 * pass the available height starts a new column. The new column sits to the right by the widest
 * child of the last column plus CellSpacing. OnMeasure and OnLayout repeat the same walk, so the
 * measured size matches where children land. Gone children take no space.
 */
using System;
using Android.Content;
using Android.Views;

namespace Brararia.AndroidApp.Widgets
{
    /// <summary>
    /// Places its children top to bottom and starts a new column when the height is used up, with
    /// CellSpacing between cells; its width grows with the columns (for horizontal scrolling).
    /// </summary>
    public class FlowLayout : ViewGroup
    {
        public int CellSpacing { get; set; }

        public FlowLayout(Context context) : base(context)
        {
        }

        protected override void OnMeasure(int widthMeasureSpec, int heightMeasureSpec)
        {
            var availableHeight = MeasureSpec.GetSize(heightMeasureSpec);
            int x = 0, y = 0, columnWidth = 0, width = 0, height = 0;
            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;

                MeasureChild(child, widthMeasureSpec, heightMeasureSpec);
                // A new column starts only when the current one already holds a child, so a child
                // taller than the height still gets a column of its own; a height size of 0 never
                // wraps. For example, with height 100, spacing 10 and children 40 high, y goes 0,
                // then 50, then 50+40 passes 100, so the third child starts a new column.
                if (y > 0 && availableHeight > 0 && y + child.MeasuredHeight > availableHeight)
                {
                    x += columnWidth + CellSpacing;
                    y = 0;
                    columnWidth = 0;
                }

                columnWidth = Math.Max(columnWidth, child.MeasuredWidth);
                width = Math.Max(width, x + columnWidth);
                height = Math.Max(height, y + child.MeasuredHeight);
                // Spacing is added after each child, but height counts only to the child's bottom,
                // so no trailing spacing is measured.
                y += child.MeasuredHeight + CellSpacing;
            }

            SetMeasuredDimension(ResolveSize(width, widthMeasureSpec), ResolveSize(height, heightMeasureSpec));
        }

        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            var availableHeight = b - t;
            int x = 0, y = 0, columnWidth = 0;
            for (var i = 0; i < ChildCount; i++)
            {
                var child = GetChildAt(i);
                if (child.Visibility == ViewStates.Gone)
                    continue;

                // This is the same wrap test as in OnMeasure, but against the laid-out height and
                // without the check for 0.
                if (y > 0 && y + child.MeasuredHeight > availableHeight)
                {
                    x += columnWidth + CellSpacing;
                    y = 0;
                    columnWidth = 0;
                }

                child.Layout(x, y, x + child.MeasuredWidth, y + child.MeasuredHeight);
                columnWidth = Math.Max(columnWidth, child.MeasuredWidth);
                y += child.MeasuredHeight + CellSpacing;
            }
        }
    }
}
