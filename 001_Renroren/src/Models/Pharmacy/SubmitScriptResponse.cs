using System.Collections.Generic;
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Answer of a script submission or repeat request.
    /// </summary>
    public class SubmitScriptResponse
    {
        /// <summary>
        /// ErrorCode.Success when accepted.
        /// </summary>
        [JsonProperty("code")]
        public string Code { get; set; }

        /// <summary>
        /// Request-for-medicine reference number.
        /// </summary>
        [JsonProperty("requestForMedicineId")]
        public int RequestForMedicineId { get; set; }

        /// <summary>
        /// A long here, while RegisterPatientResponse carries marconiId as a string.
        /// </summary>
        [JsonProperty("marconiId")]
        public long MarconiId { get; set; }

        /// <summary>
        /// Medicine of a refused repeat.
        /// </summary>
        [JsonProperty("medicineName")]
        public string MedicineName { get; set; }

        /// <summary>
        /// Null when the key is absent, so check before iterating.
        /// </summary>
        [JsonProperty("errors")]
        public List<Error> Errors { get; set; }

        public class Error
        {
            [JsonProperty("message")]
            public string Message { get; set; }
        }

        public static class ErrorCode
        {
            /// <summary>
            /// Code is compared with this as text; RegisterPatientResponse.Code uses the same word
            /// when the record is stored.
            /// </summary>
            public const string Success = "Success";
        }
    }
}
