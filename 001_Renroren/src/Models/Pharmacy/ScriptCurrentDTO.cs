using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// The script line an RPS request is for.
    /// </summary>
    public class ScriptCurrentDTO
    {
        /// <summary>
        /// Uses the Pharmacy model, which includes the name, unlike ScriptDetail's store-id-only
        /// PharmacyIdentifier.
        /// </summary>
        [JsonProperty("pharmacy")]
        public Pharmacy Pharmacy { get; set; }

        [JsonProperty("prescriptionDetails")]
        public PrescriptionDetails PrescriptionDetails { get; set; }

        [JsonProperty("scriptLines")]
        public ScriptLine[] ScriptLines { get; set; }
    }
}
