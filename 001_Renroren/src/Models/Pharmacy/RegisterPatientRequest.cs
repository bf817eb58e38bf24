/*
 * Carries the JSON body of the signed-in user's own patient record, and PharmacyService posts the
 * same shape both to register it and to update it. Unlike the dependant request, it has a
 * clubCardId and has no linked patient id or relationship.
 */
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// The signed-in user's patient record for script management (register or update).
    /// </summary>
    public class RegisterPatientRequest
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        /// <summary>
        /// When null, the key is omitted, so a user without a club card sends no clubCardId key
        /// rather than a null one.
        /// </summary>
        [JsonProperty("clubCardId", NullValueHandling = NullValueHandling.Ignore)]
        public string ClubCardId { get; set; }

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
        /// An unset boolean is sent as false; it is not omitted.
        /// </summary>
        [JsonProperty("myMedicinePatient")]
        public bool MyMedicinePatient { get; set; }

        [JsonProperty("physicalAddress")]
        public PatientPhysicalAddress PhysicalAddress { get; set; }

        /// <summary>
        /// When null, this key is omitted, while a null physical address above is still written as
        /// null.
        /// </summary>
        [JsonProperty("medicalAid", NullValueHandling = NullValueHandling.Ignore)]
        public MedicalAidDetails MedicalAid { get; set; }

        [JsonProperty("acceptGeneric")]
        public bool AcceptGeneric { get; set; }

        /// <summary>
        /// Store id of the preferred pharmacy.
        /// </summary>
        [JsonProperty("preferredPharmacy")]
        public string PreferredPharmacy { get; set; }
    }
}
