/*
 * Holds the shared base addresses and the bearer-header helper that the service classes inherit.
 * The two protected bases are joined at compile time with relative paths to form each derived
 * service's endpoint constants. The public constants are complete web addresses plus a push
 * notification id, readable from outside the service hierarchy. The helper returns a new
 * dictionary on each call, so one request's headers are never shared with another's.
 */
using System.Collections.Generic;

namespace Renroren.Services
{
    public class BaseService
    {
        #region Base Urls

        /// <summary>
        /// Ends with a slash, so derived constants append paths such as v2/renroren/users to get a
        /// full address.
        /// </summary>
        protected const string BaseServiceUrl = "https://retailer.example/rest/";
        /// <summary>
        /// Base for the OAuth token endpoint used by the token methods in AuthenticationService.
        /// </summary>
        protected const string BaseServiceHybrisUpgradeUrl = "https://retailer.example/authorizationserver/";

        /// <summary>
        /// Public, unlike the two bases above; most of these carry the same utm_medium and
        /// utm_source query pair.
        /// </summary>
        public const string BaseServiceShopOnlineUrl = "https://retailer.example?utm_medium=app&utm_source=app";
        public const string BaseServiceTrackMyOrderUrl = "https://retailer.example/orderTracking?utm_medium=app&utm_source=app";
        public const string BaseServicePharmacyShopOnlineUrl = "https://retailer.example/health-and-pharmacy/c/OH10005?clppage=sc&utm_medium=app&utm_source=app";
        public const string BaseServiceShopPromotionsUrl = "https://retailer.example/mobileAppContent/shopPromotions?utm_medium=app&utm_source=app";
        public const string BaseServiceHealthyPointsUrl = "https://retailer.example/mobileAppContent/partnerdiscoverypage?utm_medium=app&utm_source=app";
        public const string BaseServiceDoublePointsUrl = "https://retailer.example/mobileAppContent/partnerdoublepointpage?utm_medium=app&utm_source=app";
        public const string BaseServiceJoinClubCardUrl = "https://retailer.example/clubCardPage?utm_medium=app&utm_source=app";
        public const string BaseServiceOrderOTCUrl = "https://retailer.example/health-and-pharmacy/-otc-medication-/c/OH20223?clppage=sc&utm_medium=app&utm_source=app";
        public const string BaseServiceClinicBookingUrl = "https://clinicbookings.retailer.example/";
        public const string BaseServicePharmacyHelpUrl = "https://retailer.example/health-and-pharmacy/c/OH10005?clppage=sc&utm_medium=app&utm_source=app";
        public const string BaseServiceMoreMenuHelpUrl = "https://retailer.example/help?utm_medium=app&utm_source=app";
        public const string BaseServiceVirtualDoctorUrl = "https://retailer.example/virtual-doctor?utm_medium=app&utm_source=app";
		public const string BaseServiceMoreLinkToCompetitionUrl = "https://retailer.example/competitions/view?utm_medium=app&utm_source=app";
		public const string BaseServicePushNotificationUUID = "YOUR_PUSH_NOTIFICATION_APP_ID";
        public const string BaseServiceTermsAndConditionsUrl = "https://retailer.example/legalHelp?utm_medium=app&utm_source=app";
        public const string BaseServiceDigitalVoucherUrl = "https://retailer.example/giftVoucherCheckoutPage/?giftVoucherApp=true&utm_medium=app&utm_source=app";
		public const string BaseServiceGameUrl = "https://competition-portal.example/competition/5f86d19f383a09fde09665eb";

        #endregion

        /// <summary>
        /// Scheme and token are joined with one space; a null token gives just the scheme and that
        /// space, since string concatenation treats null as empty.
        /// </summary>
        protected static IDictionary<string, string> GetAuthorizationHeader(string accessToken)
        {
            return new Dictionary<string, string>
            {
                { "Authorization", "bearer " + accessToken }
            };
        }
    }
}
