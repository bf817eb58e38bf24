/*
 * Display-ready store row, with distance kept as text and with pharmacy and clinic flags.
 */
namespace Renroren.Models
{
    public class RenrorenPharmacyStore
    {
        public int Id { get; set; }
        public string StoreName { get; set; }
        public string AddressSummary { get; set; }
        public string DistanceAway { get; set; }
        public bool HasPharmacy { get; set; }
        public bool HasClinic { get; set; }
    }
}
