/*
 * Newtonsoft writes these under camel-case keys, with the address nested as its own object.
 */
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Patient fields sent with an RPS request.
    /// </summary>
    public class PatientDetailsDTO
    {
        [JsonProperty("title")]
        public string Title { get; set; }

        [JsonProperty("firstName")]
        public string FirstName { get; set; }

        [JsonProperty("lastName")]
        public string LastName { get; set; }

        [JsonProperty("idNumber")]
        public string IDNumber { get; set; }

        /// <summary>
        /// yyyy-MM-dd
        /// </summary>
        [JsonProperty("dateOfBirth")]
        public string DateOfBirth { get; set; }

        [JsonProperty("contactNumber")]
        public string ContactNumber { get; set; }

        [JsonProperty("relationship")]
        public string Relationship { get; set; }

        /// <summary>
        /// Null here is written as JSON null; this is not the ignore handling that the medical-aid
        /// identifier uses.
        /// </summary>
        [JsonProperty("marconiId")]
        public string MarconiID { get; set; }

        /// <summary>
        /// Uses the same address type as the medical-aid request.
        /// </summary>
        [JsonProperty("physicalAddress")]
        public PatientPhysicalAddress PhysicalAddress { get; set; }
    }
}
