using Newtonsoft.Json;

namespace Renroren.Models
{
    /// <summary>
    /// One entry of the "errors" list the API returns with a failed call.
    /// </summary>
    public class LoginError
    {
        /// <summary>
        /// Only the message of each error entry is mapped.
        /// </summary>
        [JsonProperty("message")]
        public string Message { get; set; }
    }
}
