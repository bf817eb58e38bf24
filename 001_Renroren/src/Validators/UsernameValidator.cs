/*
 * Sends input made only of digits and whitespace to the club-card check and anything else to the
 * email check.
 */
using System.Text.RegularExpressions;

namespace Renroren.Validators
{
    public static class UsernameValidator
    {
        public static bool FormatIsValid(string username)
        {
            return NumericRegex.IsMatch(username) ? ClubCardNumberValidator.FormatIsValid(username) : EmailValidator.FormatIsValid(username);
        }

        static readonly Regex NumericRegex = new Regex("^[\\s\\d]+$", RegexOptions.IgnoreCase);
    }
}
