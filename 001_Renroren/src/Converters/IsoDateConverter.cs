using Newtonsoft.Json.Converters;

namespace Renroren.Converters
{
    /// <summary>
    /// Reads and writes a date without time, as "yyyy-MM-dd".
    /// </summary>
    public class IsoDateConverter : IsoDateTimeConverter
    {
        public IsoDateConverter()
        {
            // Dates are written without a time part, and reading expects exactly this pattern.
            DateTimeFormat = "yyyy-MM-dd";
        }
    }
}
