/*
 * Paints a divider line under every visible RecyclerView row; it is drawn over the rows after they
 * are drawn.
 */
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.Content;
using Android.Support.V7.Widget;
using Android.Views;

namespace Renroren.Droid.Controls
{
    /// <summary>
    /// Draws a divider below each row of a RecyclerView, across the list's width inside its padding.
    /// </summary>
    public class SimpleDividerItemDecoration : RecyclerView.ItemDecoration
    {
        /// <summary>
        /// When this is null, OnDrawOver draws nothing.
        /// </summary>
        public Drawable _divider;

        public SimpleDividerItemDecoration(Context context)
        {
            _divider = ContextCompat.GetDrawable(context, Resource.Drawable.abc_list_divider_mtrl_alpha);
        }

        public override void OnDrawOver(Canvas c, RecyclerView parent, RecyclerView.State state)
        {
            if (_divider == null)
            {
                return;
            }

            int left = parent.PaddingLeft;
            int right = parent.Width - parent.PaddingRight;
            // A drawable without an intrinsic height (0, or -1 as for a plain color) still gets a
            // 1 pixel line.
            int dividerHeight = _divider.IntrinsicHeight > 0 ? _divider.IntrinsicHeight : 1;

            for (int i = 0; i < parent.ChildCount; i++)
            {
                View child = parent.GetChildAt(i);
                var layoutParams = child.LayoutParameters as ViewGroup.MarginLayoutParams;
                // The line starts below the row's bottom margin: a child with Bottom 200,
                // BottomMargin 8 and a 2 pixel divider gets bounds top 208 and bottom 210.
                int top = child.Bottom + (layoutParams != null ? layoutParams.BottomMargin : 0);
                int bottom = top + dividerHeight;

                _divider.SetBounds(left, top, right, bottom);
                _divider.Draw(c);
            }
        }
    }
}
