/*
 * View that draws one diagonal across its whole canvas with the paint of its base class.
 */
using Android.Content;
using Android.Graphics;
using Android.Util;

namespace Renroren.Droid.Controls
{

    public class WalkthroughLeftLineView : WalkthroughLineView
    {
        public WalkthroughLeftLineView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        /// <summary>
        /// Drawn from corner to corner, so the slope follows the view's aspect ratio.
        /// </summary>
        protected override void OnDraw(Canvas canvas)
        {
            // Top-left to bottom-right diagonal line
            canvas.DrawLine(0, 0, canvas.Width, canvas.Height, this.paint);
        }
    }
}
