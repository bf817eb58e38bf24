/*
 * Request body for loading a promotion onto a club card. Json.NET writes each property under the
 * key in its JsonProperty attribute, so renaming a property leaves the wire format unchanged.
 */
using Newtonsoft.Json;

namespace Renroren.Models.AppOnlyDeals
{
    public class LoadDealToClubCardRequest
    {
        [JsonProperty("emailID")]
        public string EmailId { get; set; }

        /// <summary>
        /// The JSON key is clubCardID, so changing this attribute string changes what the server
        /// receives.
        /// </summary>
        [JsonProperty("clubCardID")]
        public string ClubCardNumber { get; set; }

        [JsonProperty("promo_code")]
        public string PromotionId { get; set; }

        [JsonProperty("promo_correlationID")]
        public string PromotionCorrelationId { get; set; }
    }
}
