using System;
using Java.Lang;
using Renroren.Droid.Controls;
using MvvmCross.Binding.Bindings.Target;

namespace Renroren.Droid.Bindings
{
    /// <summary>
    /// "StyledText" on a RenrorenTextView: shows styled text (spans, e.g. from DecimalToStyledCurrencyValueConverter)
    /// through TextFormatted; a plain value is shown as its text.
    /// </summary>
    public class StyledTextTargetBinding : MvxConvertingTargetBinding
    {
        public StyledTextTargetBinding(RenrorenTextView target) : base(target)
        {
        }

        public override Type TargetType => typeof(ICharSequence);

        protected override object MakeSafeValue(object value)
        {
            // Styled text passes through unchanged so its spans survive. Any other value is shown
            // as its ToString text, and null as empty text.
            return value as ICharSequence ?? new Java.Lang.String(value?.ToString() ?? string.Empty);
        }

        protected override void SetValueImpl(object target, object value)
        {
            ((RenrorenTextView)target).TextFormatted = (ICharSequence)value;
        }
    }
}
