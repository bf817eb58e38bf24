using System;
using Newtonsoft.Json;

namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// One medicine on a prescription, with its repeats.
    /// </summary>
    public class ScriptLine
    {
        /// <summary>
        /// A long; SubmitScriptRecord and RPSConfirmationData hold item ids of the same type.
        /// </summary>
        [JsonProperty("itemId")]
        public long ItemId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("repeatTotal")]
        public int RepeatTotal { get; set; }

        [JsonProperty("repeatNumber")]
        public int RepeatNumber { get; set; }

        /// <summary>
        /// Nullable, so a missing or null nextRepeatDate stays null.
        /// </summary>
        [JsonProperty("nextRepeatDate")]
        public DateTime? NextRepeatDate { get; set; }

        /// <summary>
        /// "Y" when the line is on the repeat prescription service, else "N".
        /// </summary>
        [JsonProperty("rpsFlag")]
        public string RpsFlag { get; set; }

        /// <summary>
        /// Lowercase C# name; the JSON key comes from the attribute, not from the name.
        /// </summary>
        [JsonProperty("blockRepeatScript")]
        public bool blockRepeatScript { get; set; }

        /// <summary>
        /// Set on the line a repeat is asked for.
        /// </summary>
        [JsonProperty("dispense")]
        public bool Dispense { get; set; }
    }
}
