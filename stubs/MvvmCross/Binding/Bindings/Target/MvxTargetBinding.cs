// Stand-in for MvvmCross (MvvmCross.Binding.Bindings.Target): target binding bases for custom bindings.
// Non-generic: override TargetType and SetValue(object). Generic: override SetValue(TValue); the IMvxTargetBinding
// SetValue(object) coerces the value to TValue first. Both: DefaultMode OneWay, SubscribeToEvents to hook view
// events, FireValueChanged to report a view change, Dispose(bool) to unhook.
using System;
using MvvmCross.Binding.Extensions;

namespace MvvmCross.Binding.Bindings.Target
{
    public abstract class MvxTargetBinding : MvxBinding, IMvxTargetBinding
    {
        protected MvxTargetBinding(object target)
        {
            Target = target;
        }

        protected object Target { get; }

        public abstract Type TargetType { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        public abstract void SetValue(object value);

        public virtual void SubscribeToEvents()
        {
        }

        protected virtual void FireValueChanged(object newValue)
            => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
    }

    public abstract class MvxTargetBinding<TTarget, TValue> : MvxBinding, IMvxTargetBinding
        where TTarget : class
    {
        protected MvxTargetBinding(TTarget target)
        {
            Target = target;
        }

        protected TTarget Target { get; }

        public virtual Type TargetType => typeof(TValue);

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        void IMvxTargetBinding.SetValue(object value)
        {
            if (Target != null)
            {
                SetValue((TValue)typeof(TValue).MakeSafeValue(value));
            }
        }

        protected abstract void SetValue(TValue value);

        public virtual void SubscribeToEvents()
        {
        }

        protected virtual void FireValueChanged(TValue newValue)
            => ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
    }
}
