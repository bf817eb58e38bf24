// Stand-in for MvvmCross (MvvmCross.Binding.Bindings.Target): the view side of a binding. SetValue pushes a value
// into the view; ValueChanged reports the view's own changes (used by TwoWay bindings after SubscribeToEvents).
using System;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding : IMvxBinding
    {
        Type TargetType { get; }

        MvxBindingMode DefaultMode { get; }

        void SetValue(object value);

        void SubscribeToEvents();

        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
    }

    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }
}
