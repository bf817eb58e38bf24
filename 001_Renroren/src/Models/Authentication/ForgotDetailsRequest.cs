/*
 * Body of the forgot-details call, written by Newtonsoft under the keys in the attributes.
 */
using Newtonsoft.Json;

namespace Renroren.Models.Authentication
{
    public class ForgotDetailsRequest
    {
        [JsonProperty("clubCardNumber")]
        public string ClubCardNumber { get; set; }

        [JsonProperty("residentNumber")]
        public string ResidentNumber { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        /// <summary>
        /// The date of birth goes as three separate strings, day, month and year, not as one date
        /// value.
        /// </summary>
        [JsonProperty("dobDay")]
        public string DateOBirthDay { get; set; }

        [JsonProperty("dobMonth")]
        public string DateOBirthMonth { get; set; }

        [JsonProperty("dobYear")]
        public string DateOBirthYear { get; set; }

        /// <summary>
        /// The key is "SAResident" in capitals, unlike the camel-case keys around it; the value is
        /// false unless set.
        /// </summary>
        [JsonProperty("SAResident")]
        public bool IsSaResident { get; set; }
    }
}
