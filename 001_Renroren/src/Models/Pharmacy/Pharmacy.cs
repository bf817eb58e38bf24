using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Collection pharmacy of an RPS request.
    /// </summary>
    public class Pharmacy
    {
        /// <summary>
        /// StoreId is a string, as it is in PharmacyIdentifier and in the preferredPharmacy field
        /// of the register requests.
        /// </summary>
        [JsonProperty("storeId")]
        public string StoreId { get; set; }

        [JsonProperty("pharmacyName")]
        public string PharmacyName { get; set; }
    }
}
