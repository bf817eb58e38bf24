using Newtonsoft.Json;

namespace Renroren.Models
{
    /// <summary>
    /// Request of the three OTP reset-password calls (sendOTP, validateOTP, resetPassword).
    /// </summary>
    public class ResetPasswordNewRequest
    {
        /// <summary>
        /// Email address, ClubCard number or SA ID number of the account.
        /// </summary>
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// SessionId has no null-skipping attribute, unlike Otp and Password.
        /// </summary>
        [JsonProperty("sessionId")]
        public string SessionId { get; set; }

        /// <summary>
        /// Otp and Password are dropped when null, so a call can send only the id and the session.
        /// </summary>
        [JsonProperty("otp", NullValueHandling = NullValueHandling.Ignore)]
        public string Otp { get; set; }

        [JsonProperty("password", NullValueHandling = NullValueHandling.Ignore)]
        public string Password { get; set; }
    }
}
