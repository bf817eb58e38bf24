/*
 * Builds the JSON body that PharmacyService posts both for a new script and for a repeat, each to
 * its own endpoint. A new script fills ScriptImage, and a repeat fills Prescription and
 * ScriptLines. Whichever of those three is left null is dropped from the JSON rather than sent as
 * null. Inside this class, the names PharmacyIdentifier and PrescriptionDetails resolve to the
 * nested types declared below.
 */
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// A new script (photo) or a repeat of a script line, for the patient or a dependant.
    /// </summary>
    public class SubmitScriptRequest
    {
        /// <summary>
        /// Tells the server whether the script is for the signed-in patient or for a dependant, and
        /// it is sent as false when unset.
        /// </summary>
        [JsonProperty("isForSelf")]
        public bool IsForSelf { get; set; }

        [JsonProperty("patient")]
        public SubmitScriptPatientRoot Patient { get; set; }

        [JsonProperty("script")]
        public SubmitScriptDetail Script { get; set; }

        /// <summary>
        /// Groups who the script is for: an identifier plus the details sent with it.
        /// </summary>
        public class SubmitScriptPatientRoot
        {
            [JsonProperty("patientIdentifier")]
            public PatientId PatientIdentifier { get; set; }

            [JsonProperty("patientDetails")]
            public PatientScriptDetails PatientDetails { get; set; }
        }

        public class SubmitScriptDetail
        {
            /// <summary>
            /// Unlike the optional parts below, this key is written even when null.
            /// </summary>
            [JsonProperty("orderNo")]
            public string OrderNo { get; set; }

            [JsonProperty("pharmacy")]
            public PharmacyIdentifier Pharmacy { get; set; }

            /// <summary>
            /// Base64 photos of a new script.
            /// </summary>
            [JsonProperty("scriptImage", NullValueHandling = NullValueHandling.Ignore)]
            public string[] ScriptImage { get; set; }

            [JsonProperty("additionalComments")]
            public string AdditionalComments { get; set; }

            [JsonProperty("medicalAid", NullValueHandling = NullValueHandling.Ignore)]
            public MedicalAidDetails MedicalAid { get; set; }

            /// <summary>
            /// The prescription a repeat is asked for.
            /// </summary>
            [JsonProperty("prescriptionDetails", NullValueHandling = NullValueHandling.Ignore)]
            public PrescriptionDetails Prescription { get; set; }

            /// <summary>
            /// For a repeat, these are the lines of the prescription, and ScriptLine.Dispense marks
            /// the line the repeat is asked for.
            /// </summary>
            [JsonProperty("scriptLines", NullValueHandling = NullValueHandling.Ignore)]
            public ScriptLine[] ScriptLines { get; set; }
        }

        /// <summary>
        /// Within this class, this type takes precedence over any PharmacyIdentifier elsewhere in
        /// the namespace, and only the store id is sent.
        /// </summary>
        public class PharmacyIdentifier
        {
            [JsonProperty("storeId")]
            public string StoreId { get; set; }
        }

        public class PrescriptionDetails
        {
            [JsonProperty("doctorDetails")]
            public DoctorDetails Doctor { get; set; }

            [JsonProperty("scriptNo")]
            public string ScriptNo { get; set; }

            [JsonProperty("scriptType")]
            public string ScriptType { get; set; }
        }
    }
}
