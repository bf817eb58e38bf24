using Newtonsoft.Json;

namespace Renroren.Models
{
    /// <summary>
    /// Drops JoinClubCard from the payload and adds memberID, with no password or customer ID
    /// fields.
    /// </summary>
    public class UpdateEnrolmentRequest : EnrolCustomerRequest
    {
        /// <summary>
        ///     Not applicable for any registration type that is not NewProfile
        /// </summary>
        [JsonIgnore]
        public override bool JoinClubCard { get; set; }

        [JsonProperty("memberID")]
        public string MemberId { get; set; }
    }
}
