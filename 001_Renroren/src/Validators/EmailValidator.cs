/*
 * Applies a loose e-mail check: the input must be non-null, have text, an at sign, text, a dot and
 * more text, and be at most 128 characters long.
 */
namespace Renroren.Validators
{
    using System.Text.RegularExpressions;

    public static class EmailValidator
    {
        private static readonly Regex EmailRegex = new Regex(".+\\@.+\\..+", RegexOptions.IgnoreCase);

        public static bool FormatIsValid(string email)
        {
            return email != null && EmailRegex.IsMatch(email) && email.Length <= 128;
        }
    }
}
