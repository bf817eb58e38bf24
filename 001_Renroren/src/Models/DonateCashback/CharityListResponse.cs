/*
 * Answer of the charity list call: the donate-cashback header text and image URL, the customer's
 * cashback available and donated, and the charities.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Renroren.Models.DonateCashback
{
    public class CharityListResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        [JsonProperty("donateCashbackHeaderTitle")]
        public string DonateCashbackHeaderTitle { get; set; }

        [JsonProperty("donateCashbackHeaderDescription")]
        public string DonateCashbackHeaderDescription { get; set; }

        [JsonProperty("donateCashbackImageUrl")]
        public string DonateCashbackImageUrl { get; set; }

        /// <summary>
        /// Both cashback amounts are strings as sent, so they must be parsed before any arithmetic.
        /// </summary>
        [JsonProperty("cashbackAvailableToDonate")]
        public string CashbackAvailableToDonate { get; set; }

        [JsonProperty("cashbackDonated")]
        public string CashbackDonated { get; set; }

        /// <summary>
        /// Stays null, not an empty collection, when the JSON has no "charityList".
        /// </summary>
        [JsonProperty("charityList")]
        public ObservableCollection<CharityListItem> CharityList { get; set; }
    }
}
