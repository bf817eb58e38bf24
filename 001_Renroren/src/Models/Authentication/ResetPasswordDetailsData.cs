using Newtonsoft.Json;

namespace Renroren.Models.Authentication
{
    /// <summary>
    /// The account an OTP was sent for: its id and the (masked) cell number the OTP went to.
    /// </summary>
    public class ResetPasswordDetailsData
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Deserialized from mobile; it is null when the server sends no number.
        /// </summary>
        [JsonProperty("mobile")]
        public string Mobile { get; set; }
    }
}
