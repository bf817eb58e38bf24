using Newtonsoft.Json;

namespace Renroren.Models.DonateCashback
{
    /// <summary>
    /// A charity as the charity list and the charity details return it.
    /// </summary>
    public class CharityListItem
    {
        /// <summary>
        /// The id, member account, reason code and store id correspond to the charity fields that
        /// CharityDetailsRequest and CharityHistoryRequest carry.
        /// </summary>
        [JsonProperty("charityID")]
        public string CharityID { get; set; }

        [JsonProperty("charityMemberAccount")]
        public string CharityMemberAccount { get; set; }

        [JsonProperty("charityReasonCode")]
        public string CharityReasonCode { get; set; }

        [JsonProperty("charityStoreID")]
        public string CharityStoreID { get; set; }

        [JsonProperty("charityName")]
        public string CharityName { get; set; }

        [JsonProperty("charityDescription")]
        public string CharityDescription { get; set; }

        [JsonProperty("charityKeyfacts")]
        public string CharityKeyfacts { get; set; }

        /// <summary>
        /// Image and logo hold the strings the API sends; CharityImageBarcode is filled in
        /// separately by the view.
        /// </summary>
        [JsonProperty("charityImage")]
        public string CharityImage { get; set; }

        [JsonProperty("charityLogo")]
        public string CharityLogo { get; set; }

        /// <summary>
        /// Downloaded logo bytes (JSON), kept by the view; not part of the API answer.
        /// </summary>
        [JsonIgnore]
        public string CharityImageBarcode { get; set; }
    }
}
