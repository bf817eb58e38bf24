/*
 * Update request built on the enrolment fields, adding member and customer IDs and the
 * email-editable flag. It overrides JoinClubCard to leave it out of the JSON, and overrides
 * Password and ConfirmPassword to send them as "password" and "confirmPassword".
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class UpdateCustomerRequest : EnrolCustomerRequest
    {
        /// <summary>
        ///     Not applicable for any registration type that is not NewProfile
        /// </summary>
        [JsonIgnore]
        public override bool JoinClubCard { get; set; }

        [JsonProperty("memberID")]
        public string MemberId { get; set; }

        [JsonProperty("customerID")]
        public string CustomerId { get; set; }

        [JsonProperty("emailIDEditable")]
        public bool IsEmailAddressEditable { get; set; }

        [JsonProperty("password")]
        public override string Password { get; set; }

        [JsonProperty("confirmPassword")]
        public override string ConfirmPassword { get; set; }
    }
}
