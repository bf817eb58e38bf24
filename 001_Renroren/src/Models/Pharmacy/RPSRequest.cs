using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Puts a script line on the repeat prescription service (RPS).
    /// </summary>
    public class RPSRequest
    {
        [JsonProperty("isPrimary")]
        public bool IsPrimary { get; set; }

        [JsonProperty("patientDetails")]
        public PatientDetailsDTO PatientDetails { get; set; }

        [JsonProperty("patientIdentifier")]
        public PatientIdentifierDTO PatientIdentifier { get; set; }

        /// <summary>
        /// Carries the pharmacy, the prescription and the lines of the one script being put on RPS.
        /// </summary>
        [JsonProperty("scriptCurrent")]
        public ScriptCurrentDTO ScriptCurrent { get; set; }
    }
}
