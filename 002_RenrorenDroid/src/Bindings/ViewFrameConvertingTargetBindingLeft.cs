using System;
using Android.Views;
using Renroren.Models;
using MvvmCross.Binding.Bindings.Target;

namespace Renroren.Droid.Bindings
{
    /// <summary>
    /// "Frame" on a View: places the view with its left edge at the frame's X and its top at the frame's Y.
    /// </summary>
    public class ViewFrameConvertingTargetBindingLeft : MvxConvertingTargetBinding
    {
        public ViewFrameConvertingTargetBindingLeft(View target) : base(target)
        {
        }

        public override Type TargetType => typeof(Frame);

        /// <summary>
        /// A null frame leaves the view where it is instead of failing the cast below.
        /// </summary>
        protected override bool ShouldSkipSetValueForViewSpecificReasons(object target, object value) => value == null;

        protected override void SetValueImpl(object target, object value)
        {
            var view = (View)target;
            var frame = (Frame)value;
            // Only the position is applied; the frame's Width and Height are ignored.
            view.SetX(frame.X);
            view.SetY(frame.Y);
        }
    }
}
