/*
 * Newtonsoft writes these fields under the attribute keys, and derived requests add their own
 * fields beside them.
 */
using System;
using Newtonsoft.Json;

namespace Renroren.Models
{
    /// <summary>
    /// Person fields shared by the registration and profile update requests.
    /// </summary>
    public class BaseRegisterCustomerRequest
    {
        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("hasClubCard")]
        public bool HasClubCard { get; set; }

        /// <summary>
        /// The key is "SAResident" in capitals, the same key ForgotDetailsRequest uses.
        /// </summary>
        [JsonProperty("SAResident")]
        public bool IsSaResident { get; set; }

        [JsonProperty("idNumber")]
        public string IdNumber { get; set; }

        /// <summary>
        /// A null date of birth is written as JSON null, and a set one in Newtonsoft's default ISO
        /// 8601 form.
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public DateTime? DateOfBirth { get; set; }

        /// <summary>
        /// Password and ConfirmPassword are both virtual, so a derived request can override them.
        /// </summary>
        [JsonProperty("password")]
        public virtual string Password { get; set; }

        [JsonProperty("confirmPassword")]
        public virtual string ConfirmPassword { get; set; }
    }
}
