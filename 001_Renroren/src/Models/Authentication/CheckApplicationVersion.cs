/*
 * Request and reply for the version check. The request sends the user id, OS and app versions and
 * the device token. The reply wraps a single ServiceResult, reached through the static import of
 * CustomerResponse.
 */
using static Renroren.Models.CustomerResponse;

namespace Renroren.Models.Authentication
{
    public class CheckApplicationVersionRequest
    {
        [Newtonsoft.Json.JsonProperty("uid")]
        public string UserId { get; set; }

        [Newtonsoft.Json.JsonProperty("osVersion")]
        public string OsVersion { get; set; }

        [Newtonsoft.Json.JsonProperty("appVersion")]
        public string AppVersion { get; set; }

        [Newtonsoft.Json.JsonProperty("deviceToken")]
        public string DeviceToken { get; set; }
    }

    public class CheckApplicationVersionResponse
    {
        [Newtonsoft.Json.JsonProperty("result")]
        public ServiceResult Result { get; set; }
    }
}
