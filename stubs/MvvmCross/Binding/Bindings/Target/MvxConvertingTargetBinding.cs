// Stand-in for MvvmCross (MvvmCross.Binding.Bindings.Target): target binding that coerces the value to TargetType
// (MakeSafeValue) and calls SetValueImpl(target, value). While it sets the view, the view's change events are not
// reported back (no feedback loop).
using MvvmCross.Binding.Extensions;

namespace MvvmCross.Binding.Bindings.Target
{
    public abstract class MvxConvertingTargetBinding : MvxTargetBinding
    {
        private bool _isUpdatingTarget;

        protected MvxConvertingTargetBinding(object target)
            : base(target)
        {
        }

        public override void SetValue(object value)
        {
            var target = Target;
            if (target == null)
            {
                return;
            }
            var safeValue = MakeSafeValue(value);
            if (ShouldSkipSetValueForViewSpecificReasons(target, safeValue))
            {
                return;
            }
            _isUpdatingTarget = true;
            try
            {
                SetValueImpl(target, safeValue);
            }
            finally
            {
                _isUpdatingTarget = false;
            }
        }

        protected virtual object MakeSafeValue(object value) => TargetType.MakeSafeValue(value);

        protected virtual bool ShouldSkipSetValueForViewSpecificReasons(object target, object value) => false;

        protected abstract void SetValueImpl(object target, object value);

        protected override void FireValueChanged(object newValue)
        {
            if (!_isUpdatingTarget)
            {
                base.FireValueChanged(newValue);
            }
        }
    }
}
