/*
 * Deserializes a store search result: the bounding box and source coordinates as floats, paging
 * details, and an array of StoreResult entries.
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class StoreListResult
    {
        /// <summary>
        /// A float holds about seven significant digits, so a coordinate such as 30.123456 keeps
        /// only about five decimals (30.12346).
        /// </summary>
        [JsonProperty("boundEastLongitude")]
        public float BoundEastLongitude { get; set; }

        [JsonProperty("boundNorthLatitude")]
        public float BoundNorthLatitude { get; set; }

        [JsonProperty("boundSouthLatitude")]
        public float BoundSouthLatitude { get; set; }

        [JsonProperty("boundWestLongitude")]
        public float BoundWestLongitude { get; set; }

        /// <summary>
        /// Tells callers which page they hold and how many exist; this class only carries the
        /// numbers and never requests another page.
        /// </summary>
        [JsonProperty("pagination")]
        public ResultPagination Pagination { get; set; }

        [JsonProperty("sourceLatitude")]
        public float SourceLatitude { get; set; }

        [JsonProperty("sourceLongitude")]
        public float SourceLongitude { get; set; }

        /// <summary>
        /// A missing "stores" key leaves this null, not an empty array.
        /// </summary>
        [JsonProperty("stores")]
        public StoreResult[] Stores { get; set; }

        public class ResultPagination
        {
            [JsonProperty("currentPage")]
            public int CurrentPage { get; set; }

            [JsonProperty("pageSize")]
            public int PageSize { get; set; }

            [JsonProperty("sort")]
            public string Sort { get; set; }

            [JsonProperty("totalPages")]
            public int TotalPages { get; set; }

            [JsonProperty("totalResults")]
            public int TotalResults { get; set; }
        }
    }
}
