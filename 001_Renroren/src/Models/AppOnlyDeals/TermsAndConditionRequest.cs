/*
 * Request body with the same card and email keys as AppOnlyDealsRequest, plus a getSave bool that
 * is false unless set.
 */
namespace Renroren.Models.AppOnlyDeals
{
    public class TermsAndConditionRequest
    {
        #region Property
        [Newtonsoft.Json.JsonProperty("clubCardID")]
        public string ClubCardNumber { get; set; }

        [Newtonsoft.Json.JsonProperty("emailID")]
        public string EmailAddress { get; set; }

        [Newtonsoft.Json.JsonProperty("getSave")]
        public bool IsSubmittingTermsAndCondition { get; set; }
        #endregion
    }
}
