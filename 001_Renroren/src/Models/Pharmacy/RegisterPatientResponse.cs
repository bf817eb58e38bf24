using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Answer of the patient and dependant register/update calls.
    /// </summary>
    public class RegisterPatientResponse
    {
        /// <summary>
        /// "Success" when stored.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// Marconi id of the patient or dependant stored.
        /// </summary>
        [JsonProperty("marconiId")]
        public string MarconiId { get; set; }
    }
}
