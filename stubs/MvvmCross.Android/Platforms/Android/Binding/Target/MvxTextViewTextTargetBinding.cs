// Stand-in for MvvmCross (MvvmCross.Platforms.Android.Binding.Target): "Text" on a TextView. Sets Text (skipped when
// unchanged, so the cursor stays); two-way by default on an EditText: the view's TextChanged reports the new text.
using System;
using Android.Text;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxTextViewTextTargetBinding : MvxConvertingTargetBinding
    {
        private TextView _subscribed;

        public MvxTextViewTextTargetBinding(TextView target)
            : base(target)
        {
        }

        public override Type TargetType => typeof(string);

        public override MvxBindingMode DefaultMode => Target is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        protected override bool ShouldSkipSetValueForViewSpecificReasons(object target, object value)
            => ((TextView)target).Text == ((string)value ?? string.Empty);

        protected override void SetValueImpl(object target, object value)
        {
            ((TextView)target).Text = (string)value;
        }

        public override void SubscribeToEvents()
        {
            if (_subscribed == null && Target is TextView view)
            {
                _subscribed = view;
                view.TextChanged += OnTextChanged;
            }
        }

        private void OnTextChanged(object sender, TextChangedEventArgs e) => FireValueChanged(_subscribed?.Text);

        protected override void Dispose(bool isDisposing)
        {
            if (isDisposing && _subscribed != null)
            {
                _subscribed.TextChanged -= OnTextChanged;
                _subscribed = null;
            }
            base.Dispose(isDisposing);
        }
    }
}
