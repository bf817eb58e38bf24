/*
 * Serves shopping list, banner, category, deal, promotion and charity data from the Akavache
 * LocalMachine blob cache when it can, and fetches it from the wishlist service when it can't.
 * Cached reads share one pattern. GetOrFetchObject runs a fetch lambda only when the entry is
 * missing or expired, and that lambda checks connectivity, gets an access token from the base
 * manager and calls the matching service method. A null result removes the entry under its key, so
 * the next call fetches again. Add-to-cart, donation and deal loading go straight to the service,
 * and a successful deal load also replaces the cached app-only deals entry.
 */
using Akavache;
using Renroren.Exceptions;
using Renroren.Services;

namespace Renroren.Managers
{
    using System;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Threading.Tasks;
    using Renroren.Enumerations;
    using Renroren.Helpers;
    using Renroren.Models;
    using Renroren.Models.AppOnlyDeals;
    using Renroren.Models.DonateCashback;
    using Renroren.Models.ShoppingLists;

    /// <summary>
    /// The access token lookup and the connectivity check come from BaseManager, which is built
    /// from the user settings passed to the constructor.
    /// </summary>
    public class WishListManager : BaseManager, IWishListManager
    {
        /// <summary>
        /// Every service call in this class goes through this field and passes the current access
        /// token as its first argument.
        /// </summary>
        private readonly IWishlistService _shoppingListService;

        public WishListManager(IWishlistService shoppingListService, IUserSettings userSettings) : base(userSettings)
        {
            _shoppingListService = shoppingListService;
        }

        /// <summary>
        /// Uses one fixed key, so all requests share one entry: while it is unexpired, the stored
        /// list is returned whatever shoppingListRequest contains.
        /// </summary>
        public async Task<ShoppingListResponse> GetUserShoppingListAsync(ShoppingListRequest shoppingListRequest, int cachedTimeInHours)
        {
            // The expiry is fixed when the call is made: with cachedTimeInHours of 2 at 10:00 it
            // is 12:00, and a value of 0 makes the entry expire at once, so the next call fetches
            // again.
            var result = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.UserShoppingList.ToString(), async () =>
            {
                // The connectivity check and token lookup sit inside the fetch lambda, so they run
                // only on a cache miss, and a cached value is returned even when offline or logged
                // out.
                CheckThrowNotConnectedException();
                var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

                // A null token means no logged-in user, and the exception reaches the caller
                // through GetOrFetchObject.
                if (accessToken == null)
                {
                    throw new NotLoggedInException();
                }

                return await _shoppingListService.GetUserShoppingListAsync(accessToken, shoppingListRequest).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            // Removing the entry after a null fetch stops later calls from getting that null from
            // the cache, so the next call runs the fetch lambda again.
            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<ShoppingListResponse>(CacheKey.UserShoppingList.ToString());
            }

            return result;
        }

        /// <summary>
        /// The cache key is the list id on its own, so each list has its own entry, while the
        /// service call itself receives only shoppingListRequest.
        /// </summary>
        public async Task<ShoppingListDetailResponse> GetUserProductsListAsync(ShoppingListRequest shoppingListRequest, string shoppingListId, int cachedTimeInHours)
        {
            var result = await BlobCache.LocalMachine.GetOrFetchObject(shoppingListId.ToString(), async () =>
            {
                CheckThrowNotConnectedException();
                var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

                if (accessToken == null)
                {
                    throw new NotLoggedInException();
                }

                return await _shoppingListService.GetUserProductsListAsync(accessToken, shoppingListRequest).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<ShoppingListDetailResponse>(shoppingListId);
            }

            return result;
        }

        /// <summary>
        /// Not cached: each call goes to the service with the current token and returns its
        /// response unchanged, and a missing token throws NotLoggedInException before any request
        /// is made.
        /// </summary>
        public async Task<AddToCartResponse> GetAddToCartResponseAsync(AddToCartRequest shoppingListRequest)
        {
            var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

            if (accessToken == null)
            {
                throw new NotLoggedInException();
            }
            var addToCartResponse = await _shoppingListService.GetAddToCartResponseAsync(accessToken, shoppingListRequest).ConfigureAwait(false);

            return addToCartResponse;
        }

        public async Task<PromotionalBannerResponse> GetPromotionalBannerResponseAsync(PromotionalBannerRequest promotionalBannerRequest, string bannerId, int cachedTimeInHours)
        {
            // The banner id is appended to the enum member name so each banner gets its own entry;
            // for example, bannerId "42" gives the key "ShoppingBanner-42".
            var key = $"{CacheKey.ShoppingBanner.ToString()}-{bannerId}";

            var result = await BlobCache.LocalMachine.GetOrFetchObject(key, async () =>
            {
                CheckThrowNotConnectedException();
                var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

                if (accessToken == null)
                {
                    throw new NotLoggedInException();
                }

                return await _shoppingListService.GetPromotionalBannerResponseAsync(accessToken, promotionalBannerRequest).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<PromotionalBannerResponse>(key);
            }

            return result;
        }

        public async Task<ShoppingCategoryResponse> GetShoppingCategoryResponseAsync(int cachedTimeInHours)
        {
            // The method group resolves to the private parameterless overload below, which matches
            // the fetch delegate and does the connectivity check, token lookup and service call on
            // a miss.
            var result = await BlobCache.LocalMachine.GetOrFetchObject<ShoppingCategoryResponse>(CacheKey.ShoppingCategory.ToString(), GetShoppingCategoryResponseAsync, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<ShoppingCategoryResponse>(CacheKey.ShoppingCategory.ToString());
            }

            return result;
        }

        /// <summary>
        /// Reads the same AppOnlyDeals key that LoadDealToClubCard overwrites after a successful
        /// load, so a later read returns the response stored there until it expires.
        /// </summary>
        public async Task<AppOnlyDealsResponse> GetAppOnlyDealsResponseAync(AppOnlyDealsRequest appOnlyDealsRequest, int cachedTimeInHours)
        {
            var result = await BlobCache.LocalMachine.GetOrFetchObject((CacheKey.AppOnlyDeals.ToString()), async () =>
            {
                CheckThrowNotConnectedException();
                var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

                if (accessToken == null)
                {
                    throw new NotLoggedInException();
                }

                return await _shoppingListService.GetAppOnlyDealsResponseAync(accessToken, appOnlyDealsRequest).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<AppOnlyDealsResponse>(CacheKey.AppOnlyDeals.ToString());
            }

            return result;
        }

        /// <summary>
        /// Calls the service on every invocation, checking connectivity and the token first, and on
        /// success replaces the cached app-only deals with the returned response.
        /// </summary>
        public async Task<AppOnlyDealsResponse> LoadDealToClubCard(LoadDealToClubCardRequest loadDealToClubCardObj, int cachedTimeInHours)
        {
            CheckThrowNotConnectedException();
            var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

            if (accessToken == null)
            {
                throw new NotLoggedInException();
            }

            var result = await _shoppingListService.LoadDealToClubCard(accessToken, loadDealToClubCardObj).ConfigureAwait(false);

            // Only an exact, case-sensitive "SUCCESS" code touches the cache; any other code or a
            // null result leaves the cached deals as they were and is returned unchanged.
            if (result != null && result.ResponseCode == "SUCCESS")
            {
                //Clear App Only Deals Cached Response if a user already load the deals to his club card.
                await BlobCache.LocalMachine.InvalidateObject<AppOnlyDealsResponse>(CacheKey.AppOnlyDeals.ToString());
                // Flush waits for the removal to be written before the new entry is inserted under
                // the same key.
                await BlobCache.LocalMachine.Flush();

                //Catch the new response for App Only Deals and create new cache instance for the response.
                await BlobCache.LocalMachine
                         .InsertObject((CacheKey.AppOnlyDeals.ToString()), result, DateTimeOffset.Now.AddHours(cachedTimeInHours));
            }

            return result ?? null;
        }

        /// <summary>
        /// Keyed by the selected promotion id alone, so each promotion has one entry, shared by all
        /// requests that name that id.
        /// </summary>
        public async Task<PromotionDetailsForSelectedPromoResponse> LoadPromotionDetails(PromotionDetailsForSelectedPromoRequest promotionDetailsRequest, int cachedTimeInHours)
        {
            var result = await BlobCache.LocalMachine.GetOrFetchObject((promotionDetailsRequest.SelectedPromotionId), async () =>
            {
                CheckThrowNotConnectedException();
                var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

                if (accessToken == null)
                {
                    throw new NotLoggedInException();
                }

                return await _shoppingListService.LoadPromotionDetails(accessToken, promotionDetailsRequest).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<PromotionDetailsForSelectedPromoResponse>(promotionDetailsRequest.SelectedPromotionId);
            }

            return result;
        }

        /// <summary>
        /// Fetched on every call with no cache lookup, and connectivity is checked before the
        /// token, so an offline device fails with the connectivity exception first.
        /// </summary>
        public async Task<TermsAndConditionResponse> GetTermsAndConditionResponseAsync(TermsAndConditionRequest termsAndConditionRequest, int cachedTimeInHours)
        {
            CheckThrowNotConnectedException();
            var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

            if (accessToken == null)
            {
                throw new NotLoggedInException();
            }

            return await _shoppingListService.TermsAndCondition(accessToken, termsAndConditionRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// One fixed key holds the charity list for any charityListRequest, in the same way as the
        /// user shopping list.
        /// </summary>
        public async Task<CharityListResponse> GetCharityListAsync(CharityListRequest charityListRequest, int cachedTimeInHours)
        {
            var result = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.CharityList.ToString(), async () =>
            {
                CheckThrowNotConnectedException();
                var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

                if (accessToken == null)
                {
                    throw new NotLoggedInException();
                }

                return await _shoppingListService.GetCharityListAsync(accessToken, charityListRequest).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<CharityListResponse>(CacheKey.CharityList.ToString());
            }

            return result;
        }

        /// <summary>
        /// Charity details skip the cache and go to the service on each call, after the same
        /// connectivity and login checks.
        /// </summary>
        public async Task<CharityDetailsResponse> GetCharityDetailsAsync(CharityDetailsRequest charityDetailsRequest, int cachedTimeInHours)
        {
            CheckThrowNotConnectedException();
            var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

            if (accessToken == null)
            {
                throw new NotLoggedInException();
            }
            return await _shoppingListService.GetCharityDetailsAsync(accessToken, charityDetailsRequest).ConfigureAwait(false);

        }

        /// <summary>
        /// Donations go to the service and nothing is cached or invalidated, so the donation
        /// history cached by CharityHistoryAsync stays as it was until it expires.
        /// </summary>
        public async Task<CharityDonatationResponse> CharityDonatationAsync(CharityDonatationRequest charityDonatationRequest)
        {
            CheckThrowNotConnectedException();
            var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

            if (accessToken == null)
            {
                throw new NotLoggedInException();
            }
            return await _shoppingListService.CharityDonatationAsync(accessToken, charityDonatationRequest).ConfigureAwait(false);
        }

        /// <summary>
        /// History is stored under one fixed key for any charityHistoryRequest, so a different
        /// request gets the stored entry while it is unexpired.
        /// </summary>
        public async Task<CharityHistoryResponse> CharityHistoryAsync(CharityHistoryRequest charityHistoryRequest, int cachedTimeInHours)
        {
            var result = await BlobCache.LocalMachine.GetOrFetchObject(CacheKey.DonationHistoryDetails.ToString(), async () =>
            {
                CheckThrowNotConnectedException();
                var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

                if (accessToken == null)
                {
                    throw new NotLoggedInException();
                }
                return await _shoppingListService.CharityHistoryAsync(accessToken, charityHistoryRequest).ConfigureAwait(false);
            }, DateTimeOffset.Now.AddHours(cachedTimeInHours));

            if (result == null)
            {
                await BlobCache.LocalMachine.InvalidateObject<CharityHistoryResponse>(CacheKey.DonationHistoryDetails.ToString());
            }

            return result;
        }

        /// <summary>
        /// Acts as the fetch delegate for GetShoppingCategoryResponseAsync(int), and since the
        /// service needs only the token, the category fetch takes no request argument.
        /// </summary>
        private async Task<ShoppingCategoryResponse> GetShoppingCategoryResponseAsync()
        {
            CheckThrowNotConnectedException();
            var accessToken = await GetAccessTokenAsync().ConfigureAwait(false);

            if (accessToken == null)
            {
                throw new NotLoggedInException();
            }

            return await _shoppingListService.GetShoppingCategoryResponseAsync(accessToken).ConfigureAwait(false);
        }
    }
}
