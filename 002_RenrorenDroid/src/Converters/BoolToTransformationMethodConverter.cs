/*
 * Binding converter that turns a visibility flag into a text transformation: false gives masked
 * password display and true gives plain display.
 */
using System;
using System.Globalization;
using Android.Text;
using Android.Text.Method;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class BoolToTransformationMethodConverter : MvxValueConverter<bool, ITransformationMethod>
    {
        protected override ITransformationMethod Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // HideReturnsTransformationMethod shows the characters themselves, so true means the
            // password is readable.
            return (value == false) ? PasswordTransformationMethod.Instance : HideReturnsTransformationMethod.Instance;
        }
    }
}
