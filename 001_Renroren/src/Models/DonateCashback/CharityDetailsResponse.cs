/*
 * Answer of the charity details call: the charities and the customer's cashback totals.
 */
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace Renroren.Models.DonateCashback
{
    public class CharityDetailsResponse
    {
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// Uses the same item type as the charity list answer; as an ObservableCollection, a bound
        /// list view follows its changes.
        /// </summary>
        [JsonProperty("charityList")]
        public ObservableCollection<CharityListItem> CharityList { get; set; }

        /// <summary>
        /// Both totals arrive as strings, not numbers.
        /// </summary>
        [JsonProperty("userTotalCashbackValue")]
        public string UserTotalCashbackValue { get; set; }

        [JsonProperty("usertotalCashbackDonatedValue")]
        public string UsertotalCashbackDonatedValue { get; set; }
    }
}
