/*
 * Wraps a dependant's details together with the Marconi id of the stored dependant;
 * PharmacyService posts it as the body of the dependant update endpoint.
 */
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    public class UpdateDependantRequest
    {
        [JsonProperty("patientIdentifier")]
        public PatientId PatientIdentifier { get; set; }

        [JsonProperty("patientDetails")]
        public RegisterDependantRequest PatientDetails { get; set; }

        public class PatientId
        {
            [JsonProperty("marconiId")]
            public string MarconiId { get; set; }
        }
    }
}
