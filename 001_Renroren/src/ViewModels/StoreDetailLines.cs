/*
 * Row types for a store-detail list: each carries a Description and a Value from the shared base,
 * and the subclasses differ only by type except the phone row, which adds CanCall.
 */
using Renroren.Helpers;

namespace Renroren.ViewModels
{
    public class StoreDetailSpace : StoreDetailLineBase
    {
    }

    public class StoreDetailPhoneNumber : StoreDetailLineBase
    {
        public bool CanCall { get; set; }
    }

    public class StoreDetailOpeningHours : StoreDetailLineBase
    {
    }

    public class StoreDetailHeading : StoreDetailLineBase
    {
    }

    public abstract class StoreDetailLineBase
    {
        public string Description { get; set; }
        public string Value { get; set; }
    }
}
