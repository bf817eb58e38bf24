/*
 * Identifies the patient of an RPS request by marconi id alone, under the key "marconiId".
 */
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    public class PatientIdentifierDTO
    {
        [JsonProperty("marconiId")]
        public string MarconiID { get; set; }
    }
}
