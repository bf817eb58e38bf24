/*
 * Validates South African identity numbers by matching a 13-digit pattern and recomputing the
 * final control digit, and derives the birth date or gender from a number. GetDateOfBirth calls
 * IsValid first, but IsMale checks only the pattern, so it answers even when the control digit is
 * wrong.
 */
namespace Renroren.Validators
{
    using System;
    using System.Globalization;
    using System.Text.RegularExpressions;
    using Renroren.Helpers;

    public static class IdNumberValidator
    {
        /// <summary>
        /// IdFormat is a constant, so this initializer can use it even though it is declared
        /// further down.
        /// </summary>
        private static readonly Regex IdRegex = new Regex(IdFormat, RegexOptions.Singleline);

        private static readonly CultureInfo Culture = CultureInfo.CurrentUICulture;

        // South African Rules:
        // YYMMDD_GSSSCAZ
        // YYMMDD: Date of Birth
        // G: Century Digit (0 for 1900's, 1 for 2000's)
        // SSS: Three-digit Sequence (0-499 for female, 500-999 for male)
        // C: Citizenship (0 for SA Citizen, 1 for resident, 2 for something else)
        // A: Formally '8' (fixed), but now usable for race. Actively used values still 8 & 9.
        // Z: Control Digit
        private const string IdFormat = @"^(?<Year>[0-9][0-9])(?<Month>([0][1-9])|([1][0-2]))(?<Day>([0-2][0-9])|([3][0-1]))(?<Gender>[0-9])(?<Series>[0-9]{3})(?<Citizenship>[0-9])(?<Uniform>[0-9])(?<Control>[0-9])$";

        public static bool IsValid(string id)
        {
            if (string.IsNullOrWhiteSpace(id))
            {
                return false;
            }

            var match = IdRegex.Match(id);

            if (!match.Success)
            {
                return false;
            }

            var expectedControl = CalculateControlDigit(id);

            return match.Groups["Control"].Value == expectedControl.ToString(Culture);
        }

        public static DateTime? GetDateOfBirth(string id)
        {
            if (IsValid(id))
            {
                var yearPart = int.Parse(id.Substring(0, 2), CultureInfo.InvariantCulture);

                var year = SystemTime.Today().Year;
                var century = year / 100;
                var years = year % 100;

                // A two-digit year is placed in the current century unless it is later than this
                // year's last two digits. For example, with years = 24 a prefix of 30 takes
                // century - 1, while 05 keeps the century. fullYear holds only the century digits,
                // which are put in front of YYMMDD.
                var fullYear = yearPart <= years ? century : century - 1;
                // The pattern allows days such as 31 in any month, so TryParseExact is what
                // rejects impossible calendar dates, and the method then returns null.
                if (DateTime.TryParseExact(fullYear + id.Substring(0, 6), "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out var result))
                {
                    return result;
                }
            }

            return null;
        }

        public static bool? IsMale(string id)
        {
            var match = IdRegex.Match(id);

            if (!match.Success)
            {
                return null;
            }

            return int.Parse(match.Groups["Gender"].Value, CultureInfo.InvariantCulture) >= 5;
        }

        /// <summary>
        /// Needs the 13-digit string that IsValid has already confirmed. The digits at indexes 0, 2
        /// to 10 are summed, and the digits at 1, 3 to 11 form a six-digit number that is doubled
        /// and digit-summed. For example, 123456 doubles to 246912 with a digit sum of 24, and with
        /// an even sum of 20 the total of 44 gives a control digit of 10 - 4 = 6. A total ending in
        /// 0 gives 0.
        /// </summary>
        private static int CalculateControlDigit(string id)
        {
            var evenPart = 0;

            for (var i = 0; i < 6; i++)
            {
                evenPart += int.Parse(id[2 * i].ToString(), Culture);
            }

            var oddPart = 0;

            for (var i = 0; i < 6; i++)
            {
                oddPart = (oddPart * 10) + int.Parse(id[(2 * i) + 1].ToString(), Culture);
            }

            oddPart *= 2;

            var sum = 0;

            do
            {
                sum += oddPart % 10;
                oddPart /= 10;
            }
            while (oddPart > 0);

            sum += evenPart;

            var controlDigit = 10 - (sum % 10);

            if (controlDigit == 10)
            {
                controlDigit = 0;
            }

            return controlDigit;
        }
    }
}
