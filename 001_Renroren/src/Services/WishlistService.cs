/*
 * Authenticated client for the current user's shopping lists, cart entries, banners, shop
 * categories, app-only deals and charity donations. Each method builds headers from the caller's
 * access token, sends one request through the shared IRestService to a fixed endpoint, and returns
 * the deserialized reply unchanged. Most calls POST a JSON request body even when they only fetch
 * data, while the banner and category calls are GETs. Apart from the injected client the service
 * keeps no state, so its calls do not depend on one another here.
 */
using System;
using System.Threading.Tasks;
using Renroren.Interfaces;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.DonateCashback;
using Renroren.Models.ShoppingLists;

namespace Renroren.Services
{
    public class WishlistService : BaseService, IWishlistService
    {
        /// <summary>
        /// Every endpoint is a fixed constant, so the methods differ only in path, verb, and
        /// request and response types.
        /// </summary>
        private const string ShoppingListsUrl = BaseServiceUrl + "v2/renroren/users/current/shoppinglists";
        private const string ShoppingListProductsUrl = BaseServiceUrl + "v2/renroren/users/current/shoppinglists/products";
        private const string CartEntriesUrl = BaseServiceUrl + "v2/renroren/users/current/carts/current/entries";
        /// <summary>
        /// Ends with a slash because the banner id is appended as the last path segment.
        /// </summary>
        private const string BannersUrl = BaseServiceUrl + "v2/renroren/banners/";
        private const string ShopCategoriesUrl = BaseServiceUrl + "v2/renroren/shopcategories";
        private const string AppDealsUrl = BaseServiceUrl + "v2/renroren/users/current/appdeals";
        private const string LoadAppDealUrl = BaseServiceUrl + "v2/renroren/users/current/appdeals/load";
        private const string AppDealDetailsUrl = BaseServiceUrl + "v2/renroren/users/current/appdeals/details";
        private const string AppDealsTermsUrl = BaseServiceUrl + "v2/renroren/users/current/appdeals/terms";
        private const string CharitiesUrl = BaseServiceUrl + "v2/renroren/users/current/charities";
        private const string CharityDetailsUrl = BaseServiceUrl + "v2/renroren/users/current/charities/details";
        private const string DonationsUrl = BaseServiceUrl + "v2/renroren/users/current/charities/donations";
        private const string DonationHistoryUrl = BaseServiceUrl + "v2/renroren/users/current/charities/donations/history";

        private readonly IRestService _restService;

        public WishlistService(IRestService restService)
        {
            _restService = restService;
        }

        /// <summary>
        /// Fetches the lists by POSTing the request as JSON rather than by a GET with query
        /// parameters.
        /// </summary>
        public async Task<ShoppingListResponse> GetUserShoppingListAsync(string accessToken, ShoppingListRequest shoppingListRequest)
        {
            // Every method here starts with this step, and the token is not checked before it is
            // handed to GetAuthorizationHeader.
            var headers = GetAuthorizationHeader(accessToken);

            // ConfigureAwait(false) lets the continuation run off the caller's context, which
            // works because nothing after the await touches the UI; the same holds in every method
            // below.
            var response = await _restService.PostJsonAsync<ShoppingListResponse, ShoppingListRequest>(ShoppingListsUrl, shoppingListRequest, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Same request type as the list call, but it is sent to the products path and read back as
        /// the detail response.
        /// </summary>
        public async Task<ShoppingListDetailResponse> GetUserProductsListAsync(string accessToken, ShoppingListRequest shoppingListRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<ShoppingListDetailResponse, ShoppingListRequest>(ShoppingListProductsUrl, shoppingListRequest, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Adds entries to the current cart by posting the request unchanged to the cart entries
        /// endpoint.
        /// </summary>
        public async Task<AddToCartResponse> GetAddToCartResponseAsync(string accessToken, AddToCartRequest shoppingListRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<AddToCartResponse, AddToCartRequest>(CartEntriesUrl, shoppingListRequest, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<PromotionalBannerResponse> GetPromotionalBannerResponseAsync(string accessToken, PromotionalBannerRequest promotionalBannerRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // The id is percent-escaped so it stays one path segment, e.g. BannerId "home top"
            // gives banners/home%20top and "a/b" gives banners/a%2Fb; a null BannerId makes
            // EscapeDataString throw ArgumentNullException before any request is sent.
            var url = BannersUrl + Uri.EscapeDataString(promotionalBannerRequest.BannerId);

            // GET with no query parameters, so only the URL and headers carry data.
            var response = await _restService.GetAsync<PromotionalBannerResponse>(url, null, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<ShoppingCategoryResponse> GetShoppingCategoryResponseAsync(string accessToken)
        {
            var headers = GetAuthorizationHeader(accessToken);

            // There is no request object here, so only the token goes with this GET.
            var response = await _restService.GetAsync<ShoppingCategoryResponse>(ShopCategoriesUrl, null, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<AppOnlyDealsResponse> GetAppOnlyDealsResponseAync(string accessToken, AppOnlyDealsRequest appOnlyDealsRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<AppOnlyDealsResponse, AppOnlyDealsRequest>(AppDealsUrl, appOnlyDealsRequest, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// Loading a deal answers with the same response type as the deal list.
        /// </summary>
        public async Task<AppOnlyDealsResponse> LoadDealToClubCard(string accessToken, LoadDealToClubCardRequest loadDealToClubCardObj)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<AppOnlyDealsResponse, LoadDealToClubCardRequest>(LoadAppDealUrl, loadDealToClubCardObj, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<PromotionDetailsForSelectedPromoResponse> LoadPromotionDetails(string accessToken, PromotionDetailsForSelectedPromoRequest promotionDetailsRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<PromotionDetailsForSelectedPromoResponse, PromotionDetailsForSelectedPromoRequest>(AppDealDetailsUrl, promotionDetailsRequest, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<TermsAndConditionResponse> TermsAndCondition(string accessToken, TermsAndConditionRequest termsAndConditionRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<TermsAndConditionResponse, TermsAndConditionRequest>(AppDealsTermsUrl, termsAndConditionRequest, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// The charity calls follow one pattern, each under the charities path: list, details, a
        /// donation, then history.
        /// </summary>
        public async Task<CharityListResponse> GetCharityListAsync(string accessToken, CharityListRequest charityListRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<CharityListResponse, CharityListRequest>(CharitiesUrl, charityListRequest, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<CharityDetailsResponse> GetCharityDetailsAsync(string accessToken, CharityDetailsRequest charityDetailsRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<CharityDetailsResponse, CharityDetailsRequest>(CharityDetailsUrl, charityDetailsRequest, headers).ConfigureAwait(false);

            return response;
        }

        /// <summary>
        /// The donation posts to donations, while history posts to the nested donations/history
        /// path.
        /// </summary>
        public async Task<CharityDonatationResponse> CharityDonatationAsync(string accessToken, CharityDonatationRequest charityDonatationRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<CharityDonatationResponse, CharityDonatationRequest>(DonationsUrl, charityDonatationRequest, headers).ConfigureAwait(false);

            return response;
        }

        public async Task<CharityHistoryResponse> CharityHistoryAsync(string accessToken, CharityHistoryRequest charityDonatationRequest)
        {
            var headers = GetAuthorizationHeader(accessToken);

            var response = await _restService.PostJsonAsync<CharityHistoryResponse, CharityHistoryRequest>(DonationHistoryUrl, charityDonatationRequest, headers).ConfigureAwait(false);

            return response;
        }
    }
}
