/*
 * Three strings handed to the app-only details popup: terms text, banner header and banner
 * description.
 */
namespace Renroren.Models.AppOnlyDeals
{
    public class AppOnlyDetailsPopupNavigationModel
    {
        public string TermsAndConditionString { get; set; }
        public string BannerHeaderString { get; set; }
        public string BannerDescriptionString { get; set; }
    }
}
