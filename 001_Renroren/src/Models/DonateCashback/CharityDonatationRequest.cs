/*
 * Body of a donation: the donor (email, card number), the charity (account, member account, reason
 * code) and the amount.
 */
using Newtonsoft.Json;

namespace Renroren.Models.DonateCashback
{
    public class CharityDonatationRequest
    {
        /// <summary>
        /// The key is "emailId", where the other charity requests send "emailAddress" or "emailID".
        /// </summary>
        [JsonProperty("emailId")]
        public string EmailId { get; set; }

        [JsonProperty("clubCardNumber")]
        public string ClubCardNumber { get; set; }

        [JsonProperty("charityAccountNumber")]
        public string CharityAccountNumber { get; set; }

        /// <summary>
        /// The property name and the key are spelled differently; only the key reaches the server.
        /// </summary>
        [JsonProperty("charityMemberAccountNumber")]
        public string CharityMemberAccounttNumber { get; set; }

        [JsonProperty("charityReasonCode")]
        public string CharityReasonCode { get; set; }

        /// <summary>
        /// Amount in rand as the user typed it.
        /// </summary>
        [JsonProperty("amount")]
        public string Amount { get; set; }
    }
}
