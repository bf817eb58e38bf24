using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Code is a string, so compare it with "200" and "0" as text.
    /// </summary>
    public class RPSResponse
    {
        /// <summary>
        /// "200" or "0" when the line is on RPS.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }
    }
}
