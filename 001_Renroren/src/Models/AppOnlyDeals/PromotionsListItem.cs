/*
 * Describes one entry in the promotions list reply, filled by Json.NET through the JsonProperty
 * keys. The four unattributed properties at the end hold image state for the entry.
 */
using Newtonsoft.Json;
using System;

namespace Renroren.Models.AppOnlyDeals
{
    public class PromotionsListItem
    {
        /// <summary>
        /// Because the type is nullable, an endDate that is missing or null in the reply
        /// deserializes to null instead of failing; the same holds for startDate.
        /// </summary>
        [JsonProperty("endDate")]
        public DateTime? PromotionEndDate { get; set; }

        [JsonProperty("isOrderThreshold")]
        public bool IsOrderThreshold { get; set; }

        [JsonProperty("isRegistered")]
        public bool IsPromotionRegistered { get; set; }

        [JsonProperty("orderActValue")]
        public string PromotionStickerOfferText { get; set; }

        [JsonProperty("orderCondValue")]
        public string PromotionStickerOfferConditionText { get; set; }

        [JsonProperty("productImageURL")]
        public string PromotionImageUrl { get; set; }

        [JsonProperty("promotionCorrelationID")]
        public string PromotionCorrelationId { get; set; }

        [JsonProperty("promotionDesc")]
        public string PromotionDescription { get; set; }

        [JsonProperty("promotionID")]
        public string PromotionID { get; set; }

        [JsonProperty("promotionName")]
        public string PromotionName { get; set; }

        [JsonProperty("startDate")]
        public DateTime? PromotionStartDate { get; set; }

        [JsonProperty("stickerURL")]
        public string PromotionStickerURL { get; set; }

        /// <summary>
        /// Each image URL has a string property and a downloaded flag beside it: these two go with
        /// the product image, and the next two go with the sticker image.
        /// </summary>
        public string PromotionImageBarcode { get; set; }
        public bool IsPromotionImageDownloaded { get; set; }

        public string PromotionStickerImageBarcode { get; set; }
        public bool IsPromotionStickerImageDownloaded { get; set; }
    }
}
