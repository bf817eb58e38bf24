using System.Collections.Generic;
using Newtonsoft.Json;

namespace Renroren.Models
{
    /// <summary>
    /// Answer of the OAuth token endpoint: the tokens on success, the error fields otherwise.
    /// </summary>
    public class LoginResponse
    {
        /// <summary>
        /// Null on a failed call. ExpiresIn then keeps its default of 0; a value of 3600 would mean
        /// one hour.
        /// </summary>
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        /// <summary>
        /// Lifetime of the access token in seconds.
        /// </summary>
        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("error_description")]
        public string ErrorDescription { get; set; }

        /// <summary>
        /// Null when the answer has no errors list, so check for null before iterating.
        /// </summary>
        [JsonProperty("errors")]
        public List<LoginError> Errors { get; set; }
    }
}
