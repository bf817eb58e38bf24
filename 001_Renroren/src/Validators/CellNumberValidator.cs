/*
 * Validates cell numbers by stripping every non-digit character and then requiring exactly ten
 * digits to remain, so spaces, dashes and brackets in the input are tolerated.
 */
namespace Renroren.Validators
{
    using System.Text.RegularExpressions;

    public static class CellNumberValidator
    {
        private static readonly Regex NonDigitRegex = new Regex("[^\\d]");

        public static string StripPunctuation(string cellNumber)
        {
            if (string.IsNullOrEmpty(cellNumber))
                return cellNumber;

            return NonDigitRegex.Replace(cellNumber, string.Empty);
        }

        public static bool IsValid(string cellNumber)
        {
            var digits = StripPunctuation(cellNumber);
            // Null input stays null and fails, and empty input gives a length of zero and fails.
            return digits != null && digits.Length == 10;
        }
    }
}
