/*
 * Newtonsoft writes a "patientIdentifier" object and a "medicalAidEmail" object, whose shapes the
 * two nested classes define. The address reuses PatientPhysicalAddress from the pharmacy models.
 */
using Newtonsoft.Json;
using Renroren.Models.Pharmacy;

namespace Renroren.Models.MedicalAid
{
    /// <summary>
    /// New medical-aid details of a patient or dependant, with the old ones and photos of the card.
    /// </summary>
    public class MedicalAidRequest
    {
        [JsonProperty("patientIdentifier")]
        public PatientIdentifierMedicalAid PatientIdentifier { get; set; }

        [JsonProperty("medicalAidEmail")]
        public MedicalAidEmailDTO MedicalAidEmail { get; set; }

        /// <summary>
        /// Identifies the patient by hybris id, marconi id or both.
        /// </summary>
        public class PatientIdentifierMedicalAid
        {
            /// <summary>
            /// NullValueHandling.Ignore leaves a null id out of the JSON. With only MarconiID set,
            /// the object is written as {"marconiId": "..."} with no "hybrisId" key.
            /// </summary>
            [JsonProperty("hybrisId", NullValueHandling = NullValueHandling.Ignore)]
            public string HybrisId { get; set; }

            [JsonProperty("marconiId", NullValueHandling = NullValueHandling.Ignore)]
            public string MarconiID { get; set; }
        }

        /// <summary>
        /// Unlike the identifier, this object writes its null fields as JSON null.
        /// </summary>
        public class MedicalAidEmailDTO
        {
            [JsonProperty("firstName")]
            public string FirstName { get; set; }

            [JsonProperty("lastName")]
            public string LastName { get; set; }

            [JsonProperty("contactNumber")]
            public string ContactNumber { get; set; }

            [JsonProperty("physicalAddress")]
            public PatientPhysicalAddress PhysicalAddress { get; set; }

            [JsonProperty("preferredPharmacy")]
            public string PreferredPharmacy { get; set; }

            /// <summary>
            /// The old and the new details travel together in the same MedicalAidDetails shape.
            /// </summary>
            [JsonProperty("oldMedicalAid")]
            public MedicalAidDetails OldMedicalAid { get; set; }

            [JsonProperty("newMedicalAid")]
            public MedicalAidDetails NewMedicalAid { get; set; }

            /// <summary>
            /// Base64 photos of the front and back of the card.
            /// </summary>
            [JsonProperty("scriptImage")]
            public string[] ScriptImage { get; set; }
        }
    }
}
