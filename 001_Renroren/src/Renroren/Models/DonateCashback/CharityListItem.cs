using Newtonsoft.Json;

namespace Renroren.Models.DonateCashback
{
    /// <summary>
    /// A charity the customer can donate cashback to.
    /// </summary>
    public class CharityListItem
    {
        [JsonProperty("charityID")]
        public string CharityID { get; set; }

        [JsonProperty("charityName")]
        public string CharityName { get; set; }

        [JsonProperty("charityDescription")]
        public string CharityDescription { get; set; }

        [JsonProperty("charityLogo")]
        public string CharityLogo { get; set; }

        [JsonProperty("charityMemberAccount")]
        public string CharityMemberAccount { get; set; }

        [JsonProperty("charityReasonCode")]
        public string CharityReasonCode { get; set; }

        [JsonProperty("charityStoreID")]
        public string CharityStoreID { get; set; }

        /// <summary>
        /// The downloaded logo (JSON of its bytes), once the list has fetched it.
        /// </summary>
        [JsonIgnore]
        public string CharityImageBarcode { get; set; }
    }
}
