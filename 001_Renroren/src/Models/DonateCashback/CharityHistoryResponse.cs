/*
 * Charity history reply: a status, a list of key/value pairs and a list of past donations; each
 * collection is null when its key is absent.
 */
using System.Collections.ObjectModel;

namespace Renroren.Models.DonateCashback
{
    public class CharityHistoryResponse
    {
        #region Property
        [Newtonsoft.Json.JsonProperty("charityDetailsMaps")]
        public ObservableCollection<CharityDetailsMap> CharityDetailsMaps { get; set; }

        [Newtonsoft.Json.JsonProperty("charityHistoryList")]
        public ObservableCollection<CharityHistoryList> CharityHistoryList { get; set; }

        [Newtonsoft.Json.JsonProperty("status")]
        public string Status { get; set; }
        #endregion
    }

    /// <summary>
    /// Plain key and value strings kept in a list rather than a dictionary, so duplicate keys are
    /// allowed and a lookup must decide which match to use.
    /// </summary>
    public class CharityDetailsMap
    {

        #region Property
        [Newtonsoft.Json.JsonProperty("key")]
        public string Key { get; set; }

        [Newtonsoft.Json.JsonProperty("value")]
        public string Value { get; set; }
        #endregion
    }

    public class CharityHistoryList
    {
        #region Property
        [Newtonsoft.Json.JsonProperty("charityName")]
        public string CharityName { get; set; }

        [Newtonsoft.Json.JsonProperty("amount")]
        public string Amount { get; set; }

        /// <summary>
        /// The date, like the amount, arrives as unparsed text.
        /// </summary>
        [Newtonsoft.Json.JsonProperty("date")]
        public string Date { get; set; }

        [Newtonsoft.Json.JsonProperty("reasonCode")]
        public string ReasonCode { get; set; }
        #endregion
    }
}
