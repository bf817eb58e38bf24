/*
 * Donation reply with a status and two cashback totals, all strings, so the totals are not parsed
 * or added here.
 */
namespace Renroren.Models.DonateCashback
{
    public class CharityDonatationResponse
    {
        #region Property
        [Newtonsoft.Json.JsonProperty("status")]
        public string StatusCode { get; set; }
        [Newtonsoft.Json.JsonProperty("userTotalCashbackValue")]
        public string UserTotalCashbackValue { get; set; }
        [Newtonsoft.Json.JsonProperty("usertotalCashbackDonatedValue")]
        public string UsertotalCashbackDonatedValue { get; set; }
        #endregion
    }
}
