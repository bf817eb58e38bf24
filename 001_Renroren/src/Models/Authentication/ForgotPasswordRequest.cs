/*
 * Body of the forgot-password call: only the user id, under the key "userId".
 */
using Newtonsoft.Json;

namespace Renroren.Models.Authentication
{
    public class ForgotPasswordRequest
    {
        [JsonProperty("userId")]
        public string UserId { get; set; }
    }
}
