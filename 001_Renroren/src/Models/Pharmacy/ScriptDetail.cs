using System;
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// One prescription with its medicine lines.
    /// </summary>
    public class ScriptDetail
    {
        [JsonProperty("prescriptionDetails")]
        public PrescriptionDetails Prescription { get; set; }

        /// <summary>
        /// Null when the key is missing, so check before iterating.
        /// </summary>
        [JsonProperty("scriptLines")]
        public ScriptLine[] ScriptLines { get; set; }

        /// <summary>
        /// PharmacyIdentifier carries only the store id.
        /// </summary>
        [JsonProperty("pharmacy")]
        public PharmacyIdentifier Pharmacy { get; set; }

        /// <summary>
        /// A missing key leaves this null when reading; when writing, a null value is omitted.
        /// </summary>
        [JsonProperty("medicalAid", NullValueHandling = NullValueHandling.Ignore)]
        public MedicalAidDetails MedicalAid { get; set; }

        /// <summary>
        /// Date the script was last dispensed.
        /// </summary>
        [JsonProperty("serviceDate")]
        public DateTime ServiceDate { get; set; }
    }
}
