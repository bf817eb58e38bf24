/*
 * Body of the charity list call: the customer's email and ClubCard number, under camel-case keys.
 */
using Newtonsoft.Json;

namespace Renroren.Models.DonateCashback
{
    public class CharityListRequest
    {
        [JsonProperty("emailAddress")]
        public string EmailAddress { get; set; }

        [JsonProperty("clubCardNumber")]
        public string ClubCardNumber { get; set; }
    }
}
