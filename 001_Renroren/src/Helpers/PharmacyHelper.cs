using System.Linq;
using Renroren.Models.Pharmacy;

namespace Renroren.Helpers
{
    public static class PharmacyHelper
    {
        /// <summary>
        /// The patient's address on one line: "line 1, line 2, suburb, postal code", leaving out the empty parts.
        /// </summary>
        public static string FormatAddressSummary(PatientPhysicalAddress address)
        {
            // A null address gives an empty string, never null.
            if (address == null)
            {
                return string.Empty;
            }

            // Blank parts are skipped so no ", ," appears. For example, an empty Line2 gives
            // "Line1, Suburb, PostalCode".
            var parts = new[] { address.Line1, address.Line2, address.Suburb, address.PostalCode }
                .Where(p => !string.IsNullOrWhiteSpace(p))
                .Select(p => p.Trim());

            return string.Join(", ", parts);
        }
    }
}
