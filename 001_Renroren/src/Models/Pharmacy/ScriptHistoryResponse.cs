using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Current and past scripts of the patient and of each dependant.
    /// </summary>
    public class ScriptHistoryResponse
    {
        [JsonProperty("patient")]
        public PatientRoot Patient { get; set; }

        /// <summary>
        /// One PatientRoot per dependant. It may be null when the key is absent.
        /// </summary>
        [JsonProperty("dependants")]
        public PatientRoot[] Dependants { get; set; }
    }
}
