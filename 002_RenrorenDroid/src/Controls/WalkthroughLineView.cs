using Android.Content;
using Android.Graphics;
using Android.Util;
using Android.Views;

namespace Renroren.Droid.Controls
{
    /// <summary>
    /// Base of the walkthrough's connector lines between icons: holds the paint the subclasses draw their
    /// diagonal with.
    /// </summary>
    public abstract class WalkthroughLineView : View
    {
        protected readonly Paint paint;

        protected WalkthroughLineView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
            // The stroke is 2 dp in pixels. At density 3.0 it is 6 px wide.
            paint = new Paint(PaintFlags.AntiAlias)
            {
                Color = Color.White,
                StrokeWidth = 2 * Resources.DisplayMetrics.Density
            };
            paint.SetStyle(Paint.Style.Stroke);
        }
    }
}
