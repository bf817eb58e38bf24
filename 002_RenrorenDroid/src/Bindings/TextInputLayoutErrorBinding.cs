using Android.Support.Design.Widget;
using MvvmCross.Binding.Bindings.Target;

namespace Renroren.Droid.Bindings
{
    /// <summary>
    /// "Error" on a TextInputLayout: shows the bound validation message under the field, and hides the error
    /// line when the message is empty.
    /// </summary>
    public class TextInputLayoutErrorBinding : MvxTargetBinding<TextInputLayout, string>
    {
        public TextInputLayoutErrorBinding(TextInputLayout target) : base(target)
        {
        }

        protected override void SetValue(string value)
        {
            // A null or empty message turns the error line off. The text is also cleared so no old
            // message shows if it is enabled again.
            var hasError = !string.IsNullOrEmpty(value);
            Target.ErrorEnabled = hasError;
            Target.Error = hasError ? value : null;
        }
    }
}
