/*
 * Shopping list, cart, banner, category, app-only deal, promotion, terms and charity calls, each
 * taking an access token before any request. None takes a cache duration or a separate id.
 * IWishListManager declares the cached, token-free counterparts.
 */
using System.Threading.Tasks;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.DonateCashback;
using Renroren.Models.ShoppingLists;

namespace Renroren.Services
{
    public interface IWishlistService
    {
        Task<ShoppingListResponse> GetUserShoppingListAsync(string accessToken, ShoppingListRequest shoppingListRequest);

        /// <summary>
        /// Takes only a ShoppingListRequest, with no separate list id as on IWishListManager.
        /// </summary>
        Task<ShoppingListDetailResponse> GetUserProductsListAsync(string accessToken, ShoppingListRequest shoppingListRequest);

        Task<AddToCartResponse> GetAddToCartResponseAsync(string accessToken, AddToCartRequest shoppingListRequest);

        /// <summary>
        /// No separate banner id, unlike the manager version.
        /// </summary>
        Task<PromotionalBannerResponse> GetPromotionalBannerResponseAsync(string accessToken, PromotionalBannerRequest promotionalBannerRequest);

        /// <summary>
        /// Takes only the access token, with no request object.
        /// </summary>
        Task<ShoppingCategoryResponse> GetShoppingCategoryResponseAsync(string accessToken);

        Task<AppOnlyDealsResponse> GetAppOnlyDealsResponseAync(string accessToken, AppOnlyDealsRequest appOnlyDealsRequest);
        /// <summary>
        /// Returns AppOnlyDealsResponse, like the deals query.
        /// </summary>
        Task<AppOnlyDealsResponse> LoadDealToClubCard(string accessToken, LoadDealToClubCardRequest loadDealToClubCardObj);

        Task<PromotionDetailsForSelectedPromoResponse> LoadPromotionDetails(string accessToken, PromotionDetailsForSelectedPromoRequest promotionDetailsRequest);

        /// <summary>
        /// Its manager counterpart is GetTermsAndConditionResponseAsync.
        /// </summary>
        Task<TermsAndConditionResponse> TermsAndCondition(string accessToken, TermsAndConditionRequest termsAndConditionRequest);

        Task<CharityListResponse> GetCharityListAsync(string accessToken,CharityListRequest charityListRequest);

        Task<CharityDetailsResponse> GetCharityDetailsAsync(string accessToken, CharityDetailsRequest charityDetailsRequest);

        Task<CharityDonatationResponse> CharityDonatationAsync(string accessToken, CharityDonatationRequest charityDonatationRequest);

        Task<CharityHistoryResponse> CharityHistoryAsync(string accessToken, CharityHistoryRequest charityDonatationRequest);
    }
}
