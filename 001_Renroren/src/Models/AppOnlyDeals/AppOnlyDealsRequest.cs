/*
 * Request body for the app-only deals call, sending the card number and email under the keys
 * clubCardID and emailID.
 */
namespace Renroren.Models.AppOnlyDeals
{
    public class AppOnlyDealsRequest
    {
        #region Property
        [Newtonsoft.Json.JsonProperty("clubCardID")]
        public string ClubCardNumber { get; set; }
        [Newtonsoft.Json.JsonProperty("emailID")]
        public string EmailAddress { get; set; }
        #endregion
    }
}
