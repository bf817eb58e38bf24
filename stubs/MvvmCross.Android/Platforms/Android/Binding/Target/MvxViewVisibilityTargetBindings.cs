// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.Target): View visibility bindings.
// "Visible": true -> Visible, false/null -> Gone. "Visibility": a ViewStates value as is; anything else is read as a
// bool (true -> Visible, false/null -> Gone).
using System;
using Android.Views;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Extensions;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxViewVisibleTargetBinding : MvxConvertingTargetBinding
    {
        public MvxViewVisibleTargetBinding(View target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            ((View)target).Visibility = (bool)value ? ViewStates.Visible : ViewStates.Gone;
        }
    }

    public class MvxViewVisibilityTargetBinding : MvxConvertingTargetBinding
    {
        public MvxViewVisibilityTargetBinding(View target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(object);

        protected override void SetValueImpl(object target, object value)
        {
            ((View)target).Visibility = value is ViewStates state
                ? state
                : value.ConvertToBoolean() ? ViewStates.Visible : ViewStates.Gone;
        }
    }
}
