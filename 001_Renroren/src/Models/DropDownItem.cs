namespace Renroren.Models
{
    /// <summary>
    /// An entry of a drop-down list (title, country, dependant, topic): the code sent to the API and the text shown.
    /// </summary>
    public class DropDownItem
    {
        public string Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// The text the platform list adapters show.
        /// </summary>
        public override string ToString()
        {
            // Returns Title unchanged, so a null Title makes ToString return null.
            return Title;
        }
    }
}
