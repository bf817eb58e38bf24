/*
 * Answer of the reset-password details step; it shares the responseCode, errorTitle and message
 * keys with the OTP and new-password answers.
 */
using Newtonsoft.Json;

namespace Renroren.Models.Authentication
{
    public class ResetPasswordDetailsResponse
    {
        [JsonProperty("responseCode")]
        public string ResponseCode { get; set; }

        [JsonProperty("errorTitle")]
        public string ErrorTitle { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        /// <summary>
        /// Stays null when the JSON answer has no "data" object.
        /// </summary>
        [JsonProperty("data")]
        public ResetPasswordDetailsData DetailsData { get; set; }
    }
}
