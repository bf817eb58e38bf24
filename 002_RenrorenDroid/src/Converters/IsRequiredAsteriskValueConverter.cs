/*
 * Binding converter that builds a label from the binding parameter and adds an asterisk when the
 * field is required.
 */
using System;
using System.Globalization;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class IsRequiredAsteriskValueConverter : MvxValueConverter<bool, string>
    {
        protected override string Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            var labelText = parameter as string;
            if (!value)
            {
                return labelText;
            }

            // Example: parameter "Email" with true gives "Email*"; a non-string parameter gives
            // just "*".
            return labelText + "*";
        }
    }
}
