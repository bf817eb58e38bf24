using System.Globalization;
using System.Text.RegularExpressions;

namespace Renroren.Extensions
{
    /// <summary>
    /// Reads the numbers the API sends as text (points, balances, prices) and tidies text for display.
    /// </summary>
    public static class StringExtensions
    {
        /// <summary>
        /// The whole number in <paramref name="value"/> ("149", "1,250", "12.00"); 0 when it is empty or not a number.
        /// A value with decimals is truncated.
        /// </summary>
        public static int ParseInt(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0;
            }

            // AllowThousands reads "1,250" as 1250. A decimal point fails this parse and falls
            // through to the decimal path.
            if (int.TryParse(value.Trim(), NumberStyles.Integer | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out var result))
            {
                return result;
            }

            // The decimal fallback truncates toward zero: "12.99" becomes 12 and "-3.7" becomes
            // -3. A number outside the int range throws OverflowException on this cast.
            return (int)ParseDecimal(value);
        }

        /// <summary>
        /// The number in <paramref name="value"/> ("12.50", "-3", "1,000.25"); 0 when it is empty or not a number.
        /// </summary>
        public static decimal ParseDecimal(this string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return 0m;
            }

            // Invariant culture makes "," always the thousands separator and "." the decimal
            // point. Text that is not a number gives 0, the same as "0".
            return decimal.TryParse(value.Trim(), NumberStyles.Number, CultureInfo.InvariantCulture, out var result) ? result : 0m;
        }

        /// <summary>
        /// <paramref name="value"/> with each run of white space replaced by one space (e.g. medicine names padded by the pharmacy system).
        /// </summary>
        public static string ReplaceMultipleSpacesWithOne(this string value)
        {
            // \s also matches tabs and line breaks. A single one is left as it is, so a lone tab
            // stays a tab.
            return value == null ? null : Regex.Replace(value, @"\s{2,}", " ");
        }
    }
}
