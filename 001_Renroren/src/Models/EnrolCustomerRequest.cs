/*
 * Adds contact, address and four consent flags to BaseRegisterCustomerRequest, each serialized
 * under its JsonProperty key. JoinClubCard is virtual so subclasses can override it; the derived
 * classes show that the base's Password and ConfirmPassword are overridable too.
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class EnrolCustomerRequest : BaseRegisterCustomerRequest
    {
        [JsonProperty("joinClubCard")]
        public virtual bool JoinClubCard { get; set; }

        /// <summary>
        /// JsonIgnore keeps PreferredName out of the serialized request even though a key is named;
        /// Town below is handled the same way.
        /// </summary>
        [JsonIgnore]
        [JsonProperty("preferredName")]
        public string PreferredName { get; set; }

        [JsonProperty("cellNumber")]
        public string CellNumber { get; set; }

        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("addressLine1")]
        public string AddressLine1 { get; set; }

        [JsonProperty("addressLine2")]
        public string AddressLine2 { get; set; }

        [JsonIgnore]
        [JsonProperty("town")]
        public string Town { get; set; }

        [JsonProperty("suburb")]
        public string Suburb { get; set; }

        [JsonProperty("postalCode")]
        public string PostalCode { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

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
