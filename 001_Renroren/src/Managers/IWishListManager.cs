/*
 * Shopping list, cart, banner, category, app-only deal, promotion, terms and charity calls, with
 * no access token argument. Each matches an IWishlistService method that takes a token first. Most
 * reads add a cache duration in hours. The cart and donation calls take no cache duration.
 */
using System.Threading.Tasks;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.DonateCashback;
using Renroren.Models.ShoppingLists;

namespace Renroren.Managers
{
    public interface IWishListManager
    {
        Task<ShoppingListResponse> GetUserShoppingListAsync(ShoppingListRequest shoppingListRequest, int cachedTimeInHours);

        /// <summary>
        /// The list id is a separate argument here; IWishlistService.GetUserProductsListAsync takes
        /// only the token and the request.
        /// </summary>
        Task<ShoppingListDetailResponse> GetUserProductsListAsync(ShoppingListRequest shoppingListRequest, string shoppingListId, int cachedTimeInHours);

        Task<AddToCartResponse> GetAddToCartResponseAsync(AddToCartRequest shoppingListRequest);

        /// <summary>
        /// The banner id is likewise separate; the service version takes only the token and the
        /// request.
        /// </summary>
        Task<PromotionalBannerResponse> GetPromotionalBannerResponseAsync(PromotionalBannerRequest promotionalBannerRequest, string bannerId, int cachedTimeInHours);

        /// <summary>
        /// Takes only a cache duration; the service version takes only an access token.
        /// </summary>
        Task<ShoppingCategoryResponse> GetShoppingCategoryResponseAsync(int cachedTimeInHours);

        Task<AppOnlyDealsResponse> GetAppOnlyDealsResponseAync(AppOnlyDealsRequest appOnlyDealsRequest, int cachedTimeInHours);
        /// <summary>
        /// Returns AppOnlyDealsResponse, the same type as the deals query, and also takes a cache
        /// duration.
        /// </summary>
        Task<AppOnlyDealsResponse> LoadDealToClubCard(LoadDealToClubCardRequest loadDealToClubCardObj, int cachedTimeInHours);

        Task<PromotionDetailsForSelectedPromoResponse> LoadPromotionDetails(PromotionDetailsForSelectedPromoRequest  promotionDetailsRequest, int cachedTimeInHours);

        /// <summary>
        /// Its service counterpart is IWishlistService.TermsAndCondition, whose name differs.
        /// </summary>
        Task<TermsAndConditionResponse> GetTermsAndConditionResponseAsync(TermsAndConditionRequest termsAndConditionRequest, int cachedTimeInHours);

        Task<CharityListResponse> GetCharityListAsync(CharityListRequest charityListRequest, int cachedTimeInHours);

        Task<CharityDetailsResponse> GetCharityDetailsAsync(CharityDetailsRequest charityDetailsRequest, int cachedTimeInHours);

        /// <summary>
        /// Charity list, details and history take a cache duration; donation does not.
        /// </summary>
        Task<CharityDonatationResponse> CharityDonatationAsync(CharityDonatationRequest charityDonatationRequest);

        Task<CharityHistoryResponse> CharityHistoryAsync(CharityHistoryRequest charityHistoryRequest, int cachedTimeInHours);

    }
}
