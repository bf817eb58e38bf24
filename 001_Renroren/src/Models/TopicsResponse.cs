/*
 * Deserializes the "topics" list; each topic has a code, a name and a pharmacyRelated flag that
 * callers can use to filter topics.
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class TopicsResponse
    {
        [JsonProperty("topics")]
        public Topic[] Topics { get; set; }

        public class Topic
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("pharmacyRelated")]
            public bool IsPharmacyRelated { get; set; }
        }
    }
}
