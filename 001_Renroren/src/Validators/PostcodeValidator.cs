/*
 * Validates postcodes only for South Africa, where exactly four digits are required, and any other
 * country code passes without the postcode being checked.
 */
namespace Renroren.Validators
{
    using System.Text.RegularExpressions;
    using Renroren.Extensions;

    public static class PostcodeValidator
    {
        private static readonly Regex SaPostcodeRegex = new Regex("^[0-9]{4}$");

        public static bool IsValid(string postcode, string countryCode)
        {
            if (countryCode != Enumerations.Country.SouthAfrica.GetCode())
            {
                return true;
            }

            if (string.IsNullOrWhiteSpace(postcode))
            {
                return false;
            }

            return SaPostcodeRegex.IsMatch(postcode);
        }
    }
}
