/*
 * Registration request that adds device details, member ID, contact, a partial address and consent
 * flags to BaseRegisterCustomerRequest, each bound to its JSON key. It does not derive from
 * EnrolCustomerRequest, so these properties are declared separately and none of them is ignored.
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class RegisterCustomerRequest : BaseRegisterCustomerRequest
    {
        [JsonProperty("uid")]
        public string UserId { get; set; }

        [JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        [JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        [JsonProperty("deviceToken")]
        public string DeviceToken { get; set; }

        [JsonProperty("memberID")]
        public string MemberId { get; set; }
        
        [JsonProperty("cellNumber")]
        public string CellNumber { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        /// <summary>
        /// A plain bool, so it is always serialized, as false when never set.
        /// </summary>
        [JsonProperty("simplifiedRegistration")]
        public bool SimplifiedRegistration { get; set; }

        [JsonProperty("joinClubCard")]
        public bool JoinClubCard { get; set; }

        [JsonProperty("addressLine1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("suburb")]
        public string Suburb { get; set; }

        /// <summary>
        /// The birth date is sent as preformatted text under "dateOfBirthString"; this class does
        /// no formatting, so the caller decides the exact string.
        /// </summary>
        [JsonProperty("dateOfBirthString")]
        public string DateOfBirthString { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("accEmailConsentInfo")]
        public bool AccountEmailConsentInfo { get; set; }

        [JsonProperty("accSMSConsentInfo")]
        public bool AccountSmsConsentInfo { get; set; }

        [JsonProperty("marketingSMSConsentInfo")]
        public bool MarketingSmsConsentInfo { get; set; }

        [JsonProperty("marketingEmailConsentInfo")]
        public bool MarketingEmailConsentInfo { get; set; }
    }
}
