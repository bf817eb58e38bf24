/*
 * Body asking for one charity's details: the customer's card and email, plus the four charity
 * fields that CharityListItem also carries.
 */
using Newtonsoft.Json;

namespace Renroren.Models.DonateCashback
{
    public class CharityDetailsRequest
    {
        /// <summary>
        /// The key is "clubCardID", not the "clubCardNumber" that the list and donation requests
        /// send.
        /// </summary>
        [JsonProperty("clubCardID")]
        public string ClubCardID { get; set; }

        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("charityAccountID")]
        public string CharityAccountID { get; set; }

        [JsonProperty("charityMemberAccount")]
        public string CharityMemberAccount { get; set; }

        [JsonProperty("charityReasonCode")]
        public string CharityReasonCode { get; set; }

        [JsonProperty("charityStoreID")]
        public string CharityStoreID { get; set; }
    }
}
