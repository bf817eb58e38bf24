// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.Target): "Checked" on a CompoundButton (check box,
// radio button, switch), two-way by default: the view's CheckedChange reports the new state.
using System;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxCompoundButtonCheckedTargetBinding : MvxConvertingTargetBinding
    {
        private CompoundButton _subscribed;

        public MvxCompoundButtonCheckedTargetBinding(CompoundButton target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(bool);

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        protected override void SetValueImpl(object target, object value)
        {
            ((CompoundButton)target).Checked = (bool)value;
        }

        public override void SubscribeToEvents()
        {
            if (_subscribed == null && Target is CompoundButton button)
            {
                _subscribed = button;
                button.CheckedChange += OnCheckedChange;
            }
        }

        private void OnCheckedChange(object sender, CompoundButton.CheckedChangeEventArgs e) => FireValueChanged(e.IsChecked);

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed != null)
            {
                _subscribed.CheckedChange -= OnCheckedChange;
                _subscribed = null;
            }
            base.Dispose(isDisposing);
        }
    }
}
