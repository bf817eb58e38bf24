/*
 * Binding converter that formats an amount as rand text, "R" plus two decimals, and shows the
 * decimal part smaller.
 */
using System;
using System.Globalization;
using Android.Text;
using Android.Text.Style;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class DecimalToStyledCurrencyValueConverter : MvxValueConverter<decimal, SpannableStringBuilder>
    {
        protected override SpannableStringBuilder Convert(decimal value, Type targetType, object parameter, CultureInfo culture)
        {
            // The invariant culture always gives '.' as the separator, so dotIndex is always
            // found; for example 12.5 becomes "R12.50" and -3 becomes "R-3.00".
            var currencyValue = $"R{value.ToString("f2", CultureInfo.InvariantCulture)}";
            var spanStringBuilder = new SpannableStringBuilder(currencyValue);

            var dotIndex = currencyValue.IndexOf('.');
            var relativeSizeSpan = new RelativeSizeSpan(0.60f);
            // Continuing the example, dotIndex is 3, so ".50" (positions 3 to 6) is drawn at 60%
            // size.
            spanStringBuilder.SetSpan(relativeSizeSpan, dotIndex, currencyValue.Length, SpanTypes.ExclusiveExclusive);

            return spanStringBuilder;
        }
    }
}
