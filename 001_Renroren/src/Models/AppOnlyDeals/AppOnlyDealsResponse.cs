/*
 * Filled from the app-only deals reply by Newtonsoft. It holds a response code, promotion dates
 * kept as raw strings, two promotion counts, the promotion list and several display texts. The
 * JsonProperty keys decide which JSON field fills each property, so a property can be renamed
 * freely but changing a key stops that field from being read.
 */
using System.Collections.ObjectModel;

namespace Renroren.Models.AppOnlyDeals
{
    public class AppOnlyDealsResponse
    {
        #region property

        [Newtonsoft.Json.JsonProperty("code")]
        public string ResponseCode { get; set; }

        [Newtonsoft.Json.JsonProperty("promoEndDate")]
        public string PromotionValidUntil { get; set; }

        [Newtonsoft.Json.JsonProperty("nextPromotionStartDate")]
        public string NextPromotionStartDate { get; set; }

        /// <summary>
        /// Non-nullable int: a missing key leaves 0, while an explicit JSON null makes
        /// deserialisation throw.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("promotionsToBeRegistered")]
        public int NumberOfPromotionCanBeRegistered { get; set; }

        [Newtonsoft.Json.JsonProperty("promotionsToBeShown")]
        public int NumberOfPromotionCanBeShown { get; set; }

        [Newtonsoft.Json.JsonProperty("promotionsList")]
        public ObservableCollection<PromotionsListItem> PromotionsListItem { get; set; }

        [Newtonsoft.Json.JsonProperty("message")]
        public string PromotionLoadedMessage { get; set; }

        [Newtonsoft.Json.JsonProperty("appImageUrl")]
        public string AppOnlyPromotionImageUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("displayText")]
        public string CustomizedPromotionMessage { get; set; }

        /// <summary>
        /// Kept as a string, so any check on it compares text, not a bool.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("isPromoRegistered")]
        public string IsPromoRegistered { get; set; }
        #endregion
    }
}
