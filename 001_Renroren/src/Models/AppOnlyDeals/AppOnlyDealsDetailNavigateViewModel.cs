/*
 * Groups a promotion's product list, name, description, id, disclaimer, image link, load flag and
 * correlation id into one object. It has plain settable properties and no logic, so a caller fills
 * it and passes it along.
 */
using System.Collections.ObjectModel;

namespace Renroren.Models.AppOnlyDeals
{
    public class AppOnlyDealsDetailNavigateViewModel
    {
        public ObservableCollection<PromotionProductItem> PromotionProductsList { get; set; }

        public string PromotionName { get; set; }

        public string PromotionDescription { get; set; }

        public string PromotionId { get; set; }

        public string PromotionDisclaimerText { get; set; }

        public string PromotionImageUrl { get; set; }

        public bool IsPromotionLoaded { get; set; }

        public string PromotionCorrelationId { get; set; }
    }
}
