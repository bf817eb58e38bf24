/*
 * Carries the JSON body that registers a child dependant under the main patient, and it is reused
 * as the details part of a dependant update. Each property is written under its camelCase JSON
 * name. Only medicalAid is dropped when null, so every other unset reference field is sent as JSON
 * null.
 */
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// A child dependant linked to the main patient.
    /// </summary>
    public class RegisterDependantRequest
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("contactNumber")]
        public string ContactNumber { get; set; }

        /// <summary>
        /// yyyy-MM-dd
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; }

        /// <summary>
        /// "M" or "F"
        /// </summary>
        [JsonProperty("gender")]
        public string Gender { get; set; }

        [JsonProperty("idNumber")]
        public string IdNumber { get; set; }

        /// <summary>
        /// Booleans have no unset state, so MyMedicinePatient and AcceptGeneric are sent as false
        /// when left alone.
        /// </summary>
        [JsonProperty("myMedicinePatient")]
        public bool MyMedicinePatient { get; set; }

        [JsonProperty("physicalAddress")]
        public PatientPhysicalAddress PhysicalAddress { get; set; }

        [JsonProperty("acceptGeneric")]
        public bool AcceptGeneric { get; set; }

        [JsonProperty("preferredPharmacy")]
        public string PreferredPharmacy { get; set; }

        /// <summary>
        /// Marconi id of the main patient the dependant belongs to.
        /// </summary>
        [JsonProperty("linkedMarconiId")]
        public string LinkedMarconiId { get; set; }

        /// <summary>
        /// Relationship is a free string, and nothing here checks its value.
        /// </summary>
        [JsonProperty("relationship")]
        public string Relationship { get; set; }

        /// <summary>
        /// When null, this key is left out of the JSON, unlike the physical address, which is sent
        /// as null.
        /// </summary>
        [JsonProperty("medicalAid", NullValueHandling = NullValueHandling.Ignore)]
        public MedicalAidDetails MedicalAid { get; set; }
    }
}
