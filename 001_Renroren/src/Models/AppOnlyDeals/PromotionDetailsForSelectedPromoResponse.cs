/*
 * Maps the JSON reply for one promotion's details and its product list. Json.NET fills the
 * attributed properties by their JsonProperty keys. Properties without an attribute fall back to
 * their own names as JSON keys.
 */
using Newtonsoft.Json;
using System.Collections.ObjectModel;

namespace Renroren.Models.AppOnlyDeals
{
    public class PromotionDetailsForSelectedPromoResponse
    {
        [JsonProperty("statuscode")]
        public string ResponseStatusCode { get; set; }

        [JsonProperty("code")]
        public string PromotionCode { get; set; }

        [JsonProperty("stickerMediaUrls")]
        public string PromotionImageUrl { get; set; }

        [JsonProperty("name")]
        public string PromotionName { get; set; }

        [JsonProperty("description")]
        public string PromotionDescription { get; set; }

        [JsonProperty("apponlymessage")]
        public string PromotionDisclaimerText { get; set; }

        /// <summary>
        /// The end date stays a string here and is never parsed, unlike the DateTime? dates in
        /// PromotionsListItem.
        /// </summary>
        [JsonProperty("endDate")]
        public string PromotionEndDate { get; set; }

        /// <summary>
        /// The ObservableCollection raises change notifications when items are added or removed, so
        /// bound lists can follow those changes.
        /// </summary>
        [JsonProperty("productList")]
        public ObservableCollection<PromotionProductItem> PromotionProductsList { get; set; }

        public string PromotionImageBarcode { get; set; }
        public bool IsPromotionImageDownloaded { get; set; }
    }

    /// <summary>
    /// Deriving from MvxNotifyPropertyChanged lets AddedToCart notify bindings. The auto-properties
    /// below raise no notification when reassigned.
    /// </summary>
    public class PromotionProductItem : MvvmCross.ViewModels.MvxNotifyPropertyChanged
    {
        private bool _addedToCart;

        [JsonProperty("addedtoCart")]
        public bool AddedToCart
        {
            get
            {
                return _addedToCart;
            }
            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs
                // from the current one. Setting true twice therefore notifies once.
                SetProperty(ref _addedToCart, value);
            }
        }

        [JsonProperty("brand")]
        public string ProductBrand { get; set; }

        [JsonProperty("code")]
        public string ProductCode { get; set; }

        [JsonProperty("description")]
        public string ProductDesc { get; set; }

        [JsonProperty("imageUrl")]
        public string ProductImageUrl { get; set; }

        [JsonProperty("name")]
        public string ProductName { get; set; }

        /// <summary>
        /// The price is kept as text, so nothing here parses or validates it as a number.
        /// </summary>
        [JsonProperty("pricevalue")]
        public string ProductPrice { get; set; }

        public string ProductImageOneBarcode { get; set; }
        public bool IsFirstGridImageDownloaded { get; set; }
    }
}
