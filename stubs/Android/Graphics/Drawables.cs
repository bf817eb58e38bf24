// Stand-in for Mono.Android (Android.Graphics.Drawables): drawables as values. ResourceDrawable (stand-in only)
// stands for a drawable loaded from a resource id, so a test can tell which image a view shows.
using Android.Graphics;

namespace Android.Graphics.Drawables
{
    public abstract class Drawable : Java.Lang.Object
    {
        public int Alpha { get; set; } = 255;

        public Rect Bounds { get; set; } = new Rect();

        public virtual int IntrinsicWidth => -1;

        public virtual int IntrinsicHeight => -1;

        public Drawable Mutate() => this;

        public void SetBounds(int left, int top, int right, int bottom) => Bounds = new Rect(left, top, right, bottom);

        // Nothing is drawn on the stand-in.
        public virtual void Draw(Canvas canvas)
        {
        }
    }

    public class ColorDrawable : Drawable
    {
        public ColorDrawable(Color color)
        {
            Color = color;
        }

        public Color Color { get; set; }
    }

    public class BitmapDrawable : Drawable
    {
        public BitmapDrawable(Bitmap bitmap)
        {
            Bitmap = bitmap;
        }

        public Bitmap Bitmap { get; }

        /// <summary>
        /// This is the raw pixel size, whereas Android scales a bitmap's size by its density and
        /// the display's.
        /// </summary>
        public override int IntrinsicWidth => Bitmap?.Width ?? -1;

        public override int IntrinsicHeight => Bitmap?.Height ?? -1;
    }

    public class ResourceDrawable : Drawable
    {
        public ResourceDrawable(int resourceId)
        {
            ResourceId = resourceId;
        }

        public int ResourceId { get; }

        public static ResourceDrawable For(int resourceId) => resourceId == 0 ? null : new ResourceDrawable(resourceId);

        public override string ToString() => $"ResourceDrawable 0x{ResourceId:x}";
    }
}
