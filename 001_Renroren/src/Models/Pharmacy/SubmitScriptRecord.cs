namespace Renroren.Models.Pharmacy
{
    /// <summary>
    /// Remembers on the device whether a repeat was already ordered for a script item.
    /// </summary>
    public class SubmitScriptRecord
    {
        /// <summary>
        /// Keyed by ScriptLine.ItemId, which is a long.
        /// </summary>
        public long ItemId { get; set; }

        public bool IsSubmitted { get; set; }
    }
}
