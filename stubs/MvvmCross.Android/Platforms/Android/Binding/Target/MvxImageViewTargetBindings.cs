// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.Target): ImageView image bindings. "Bitmap": a Bitmap
// shown as is (null clears the image). "DrawableId": a drawable resource id (0 clears the image).
using System;
using Android.Graphics;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxImageViewBitmapTargetBinding : MvxConvertingTargetBinding
    {
        public MvxImageViewBitmapTargetBinding(ImageView target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(Bitmap);

        protected override void SetValueImpl(object target, object value)
        {
            ((ImageView)target).SetImageBitmap((Bitmap)value);
        }
    }

    public class MvxImageViewDrawableIdTargetBinding : MvxConvertingTargetBinding
    {
        public MvxImageViewDrawableIdTargetBinding(ImageView target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(int);

        protected override void SetValueImpl(object target, object value)
        {
            var imageView = (ImageView)target;
            if ((int)value == 0)
            {
                imageView.SetImageDrawable(null);
            }
            else
            {
                imageView.SetImageResource((int)value);
            }
        }
    }
}
