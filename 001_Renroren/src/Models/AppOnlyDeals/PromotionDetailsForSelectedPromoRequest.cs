/*
 * Request body naming one promotion under the JSON key promotionId.
 */
using Newtonsoft.Json;

namespace Renroren.Models.AppOnlyDeals
{
    public class PromotionDetailsForSelectedPromoRequest
    {
        [JsonProperty("promotionId")]
        public string SelectedPromotionId { get; set; }
    }
}
