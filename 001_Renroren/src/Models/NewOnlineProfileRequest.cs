/*
 * Base registration request extended only by a cell number field.
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class NewOnlineProfileRequest : BaseRegisterCustomerRequest
    {
        [JsonProperty("cellNumber")]
        public string CellNumber { get; set; }
    }
}
