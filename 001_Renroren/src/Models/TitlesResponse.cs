/*
 * Deserializes the "titles" array into Title entries, each with a code and a display name.
 */
using Newtonsoft.Json;

namespace Renroren.Models
{
    public class TitlesResponse
    {
        [JsonProperty("titles")]
        public Title[] Titles { get; set; }

        public class Title
        {
            [JsonProperty("code")]
            public string Code { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }
        }
    }
}
