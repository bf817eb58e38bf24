/*
 * Checks a date of birth against an age window counted back from SystemTime.Today: members must be
 * 18 to 120 years old and dependants 0 to 18.
 */
namespace Renroren.Validators
{
    using System;
    using Renroren.Helpers;

    public static class DateOfBirthValidator
    {
        public static bool IsValidForMember(DateTime dateOfBirth)
        {
            return IsValid(dateOfBirth, minimumYearsOld: 18, maximumYearsOld: 120);
        }

        public static bool IsValidForDependant(DateTime dateOfBirth)
        {
            return IsValid(dateOfBirth, minimumYearsOld: 0, maximumYearsOld: 18);
        }

        /// <summary>
        /// Both bounds are inclusive, so a birth exactly 18 years before today passes the member
        /// check and the dependant check, and a birth today passes the dependant check.
        /// </summary>
        private static bool IsValid(DateTime dateOfBirth, int minimumYearsOld, int maximumYearsOld)
        {
            var today = SystemTime.Today();

            //at the minimum end
            var maximumDate = today.AddYears(-minimumYearsOld);
            if (dateOfBirth > maximumDate)
            {
                return false;
            }

            //at the maximum end
            var minimumDate = today.AddYears(-maximumYearsOld);
            if (dateOfBirth < minimumDate)
            {
                return false;
            }

            return true;
        }
    }
}
