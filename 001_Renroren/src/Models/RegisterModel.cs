using Renroren.Enumerations;

namespace Renroren.Models
{
    using System;

    public class RegisterModel
    {
        /// <summary>
        ///     Registration Type
        /// </summary>
        public RegistrationType RegistrationType { get; set; }

        #region Input fields/Constants

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public Gender Gender { get; set; }
        
        /// <summary>
        /// Held separately from Gender, and nothing in this type keeps the two in step.
        /// </summary>
        public string GenderString { get; set; }

        /// <summary>
        ///     Email Address / username
        /// </summary>
        public string EmailAddress { get; set; }

        /// <summary>
        ///     Cell Phone Number with S.A dialling prefix  (0##### #### #)
        /// </summary>
        public string CellNumber { get; set; }

        public string IdNumber { get; set; }

        /// <summary>
        ///     date of birth - format yyyy-MM-dd. For users with invalid/empty sa ID number
        /// </summary>
        public string DateOfBirth { get; set; }

        public bool IsSouthAfricanResident { get; set; }

        /// <summary>
        ///     TRUE if user has card
        /// </summary>
        public bool DoesUserHasClubCard { get; set; }

        public string Password { get; set; }
        public string ConfirmPassword { get; set; }

        /// <summary>
        ///     Not visible to user on UI
        /// </summary>
        public string Country { get; set; }

        public string AddressLine1 { get; set; }

        public string AddressLine2 { get; set; }

        public string Suburb { get; set; }

        public string Postcode { get; set; }

        public bool AccountEmailConsentInfo { get; set; }
        public bool AccountSmsConsentInfo { get; set; }
        public bool MarketingSmsConsentInfo { get; set; }
        public bool MarketingEmailConsentInfo { get; set; }
        public string ClubCardNumber { get; set; }
        /// <summary>
        /// A nullable DateTime alongside the DateOfBirth string, and nothing here keeps the two in
        /// step.
        /// </summary>
        public DateTime? UserDateOfBirth { get; set; }

        #endregion

        /// <summary>
        /// A null input maps to Unknown; true maps to Male and false maps to Female.
        /// </summary>
        public static Gender BoolToGender(bool? isMale)
        {
            if (isMale.HasValue)
            {
                return isMale.Value ? Gender.Male : Gender.Female;
            }

            return Gender.Unknown;
        }

        /// <summary>
        /// The inverse of BoolToGender. Unknown and any other value give null, so Male and Female
        /// round-trip unchanged.
        /// </summary>
        public bool? GenderToBool()
        {
            switch (Gender)
            {
                case Gender.Male:
                    return true;
                case Gender.Female:
                    return false;
                default:
                    return null;
            }
        }
    }
}
