/*
 * Checks the format of a club card number after removing all whitespace: it must be 02 followed by
 * eleven digits, thirteen in total.
 */
namespace Renroren.Validators
{
    using System.Text.RegularExpressions;

    public static class ClubCardNumberValidator
    {
        public static bool FormatIsValid(string clubCardNumber)
        {
            // Null or empty counts as valid, so an omitted number passes.
            if (string.IsNullOrEmpty(clubCardNumber))
                return true;
            var whiteSpaceRegex = new Regex("\\s+");
            var clubCardNumberWithoutSpaceChars = whiteSpaceRegex.Replace(clubCardNumber, string.Empty);
            return Regex.IsMatch(clubCardNumberWithoutSpaceChars, "^02[0-9]{11}$");
        }
    }
}
