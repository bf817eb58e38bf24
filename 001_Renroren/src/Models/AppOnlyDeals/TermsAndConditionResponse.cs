/*
 * Reply holding the terms-and-conditions consent flag and its text, plus a banner image URL and
 * heading, filled by Json.NET through the JsonProperty keys.
 */
using Newtonsoft.Json;

namespace Renroren.Models.AppOnlyDeals
{
    public class TermsAndConditionResponse
    {
        [JsonProperty("tAndC")]
        public bool IsTermsAndConditionConsentGivenFlag { get; set; }

        [JsonProperty("tAndCText")]
        public string TermsAndConditionText { get; set; }

        [JsonProperty("imageDeals4U")]
        public string ImageUrl { get; set; }

        [JsonProperty("delas4UText")]
        public string BannerHeadingText { get; set; }

        /// <summary>
        /// The status code is a string, so callers compare it as text.
        /// </summary>
        [JsonProperty("Statuscode")]
        public string ResponseCode { get; set; }
    }
}
