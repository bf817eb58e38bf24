/*
 * View that draws the mirror diagonal of the left line view across its whole canvas.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Renroren.Droid.Controls
{

    public class WalkthroughRightLineView : WalkthroughLineView
    {
        public WalkthroughRightLineView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Runs from the top-right to the bottom-left corner with the base class's paint.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            // Top-right to bottom-left diagonal line
            canvas.DrawLine(canvas.Width, 0, 0, canvas.Height, this.paint);
        }
    }
}
