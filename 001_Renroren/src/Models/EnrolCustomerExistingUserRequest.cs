/*
 * Enrolment request for an existing user that adds an emailIDEditable flag and, through JsonIgnore
 * overrides, drops password and confirmation from JSON.
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class EnrolCustomerExistingUserRequest : EnrolCustomerRequest
    {
        [JsonProperty("emailIDEditable")]
        public bool IsEmailAddressEditable { get; set; }

        [JsonIgnore]
        public override string Password { get; set; }

        [JsonIgnore]
        public override string ConfirmPassword { get; set; }
    }
}
