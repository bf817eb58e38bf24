/*
 * Wraps the authentication service with connectivity checks and token handling for login, app
 * version checks, token refresh, password reset, forgotten-details requests and logout. Calls that
 * need no user session first obtain a temporary token through GetTempToken, which retries once
 * with the alternate flag when the first attempt reports errors. The version check instead needs
 * the stored access token from the base manager. Logout clears cached customer data from Akavache
 * before wiping the user settings shared through the base class.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Models;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.Authentication;
using Renroren.Models.BillPayment;
using Renroren.Models.DonateCashback;
using Renroren.Models.Pharmacy;
using Renroren.Models.PushNotifications;
using Renroren.Models.ShoppingLists;
using Renroren.Services;

namespace Renroren.Managers
{
    public class AuthenticationManager : BaseManager, IAuthenticationManager
    {
        readonly IAuthenticationService authenticationService;

        public AuthenticationManager(
            IAuthenticationService authenticationService,
            IUserSettings userSettings) : base(userSettings)
        {
            this.authenticationService = authenticationService;
        }

        /// <summary>
        /// Checks connectivity through the base class, then forwards the credentials and
        /// redirection flag to the service and returns its response unchanged; nothing is saved
        /// locally here.
        /// </summary>
        public async Task<LoginResponse> LoginAsync(string username, string password, bool rememberMe, bool isRedirectionToHybridUpgradeRequired)
        {
            CheckThrowNotConnectedException();
            var response = await authenticationService.LoginAsync(username, password, isRedirectionToHybridUpgradeRequired).ConfigureAwait(false);
            return response;
        }

        public async Task<CheckApplicationVersionResponse> CheckApplicationVersion(CheckApplicationVersionRequest request)
        {
            CheckThrowNotConnectedException();
            // The stored access token comes from the base manager; a null result means no session,
            // so the call stops before reaching the service.
            var accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);
            if (accessToken == null)
                throw new NotLoggedInException();

            var response = await authenticationService.CheckApplicationVersion(accessToken, request).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Asks for a temporary token with the flag false first; null Errors or an empty list
        /// counts as success. If the first response carries any error, a second request with true
        /// is made and its response is returned even if it also has errors. For example, a first
        /// reply with one error yields whatever the true request returns.
        /// </summary>
        public async Task<LoginResponse> GetTempToken()
        {
            var normalBearerResponse = await authenticationService.GetTemporaryAccessTokenAsync(false).ConfigureAwait(false);
            if (normalBearerResponse.Errors != null && normalBearerResponse.Errors.Any())
            {
                return await authenticationService.GetTemporaryAccessTokenAsync(true).ConfigureAwait(false);
            }

            return normalBearerResponse;
        }

        /// <summary>
        /// Sends the same first request as GetTempToken and returns true only when that reply has
        /// at least one error. No connectivity check is made before the call.
        /// </summary>
        public async Task<bool> HasHybrisUpgradeBeenImplemented()
        {
            var normalBearerResponse = await authenticationService.GetTemporaryAccessTokenAsync(false).ConfigureAwait(false);
            if (normalBearerResponse.Errors != null && normalBearerResponse.Errors.Any())
            {
                return true;
            }

            return false;
        }

        public async Task<LoginResponse> RefreshAccessTokenAsync(string refreshToken)
        {
            CheckThrowNotConnectedException();
            // The service always receives false here, independent of what
            // HasHybrisUpgradeBeenImplemented would report.
            bool isHybrisUpgradehasBeenImplemented = false;
            var response = await authenticationService.RefreshAccessTokenAsync(refreshToken, isHybrisUpgradehasBeenImplemented).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// The caches are cleared before the settings, and there is no connectivity check, so
        /// logout also completes offline.
        /// </summary>
        public async Task Logout()
        {
            await ClearCachedCustomerDetailsAsync().ConfigureAwait(false);
            UserSettings.Clear();
        }

        public async Task<bool> SendResetPasswordAsync(string emailAddress)
        {
            CheckThrowNotConnectedException();

            // The reset request is authorised with the temporary token, not the user's token. If
            // both attempts in GetTempToken fail, that response's AccessToken is still passed on
            // as it is.
            var loginResponse = await GetTempToken();

            var response = await authenticationService.SendResetPasswordAsync(loginResponse.AccessToken, emailAddress).ConfigureAwait(false);
            return response;
        }

        public async Task<ForgotDetailsResponse> SendForgotDetailsAsync(string clubCardNumber, string residentNumber, string emailAddress, DateTime? dateOfBirth, bool isSAResident)
        {
            CheckThrowNotConnectedException();

            var loginResponse = await GetTempToken();

            // Date parts use the invariant culture. The day has no padding, the month has two
            // digits and the year has four. For example, 5 March 1990 gives "5", "03" and "1990".
            // A null date leaves all three fields null.
            var forgotDetails = new ForgotDetailsRequest
            {
                ClubCardNumber = clubCardNumber,
                ResidentNumber = residentNumber,
                EmailAddress = emailAddress,
                DateOBirthDay = dateOfBirth?.Day.ToString(CultureInfo.InvariantCulture),
                DateOBirthMonth = dateOfBirth?.ToString("MM", CultureInfo.InvariantCulture),
                DateOBirthYear = dateOfBirth?.ToString("yyyy", CultureInfo.InvariantCulture),
                IsSaResident = isSAResident
            };

            var response = await authenticationService.SendForgotDetailsAsync(loginResponse.AccessToken, forgotDetails).ConfigureAwait(false);
            return response;
        }

        public async Task<ResetPasswordDetailsResponse> ResetPasswordDetailsAsync(ResetPasswordNewRequest request)
        {
            CheckThrowNotConnectedException();

            // Each of the three reset steps fetches its own temporary token rather than reusing
            // one from an earlier step.
            var loginResponse = await GetTempToken();

            var response = await authenticationService.ResetPasswordDetailsAsync(loginResponse.AccessToken, request).ConfigureAwait(false);
            return response;
        }

        public async Task<ResetPasswordOtpResponse> ResetPasswordOtpAsync(ResetPasswordNewRequest request)
        {
            CheckThrowNotConnectedException();

            var loginResponse = await GetTempToken();

            var response = await authenticationService.ResetPasswordOtpAsync(loginResponse.AccessToken, request).ConfigureAwait(false);
            return response;
        }

        public async Task<ResetPasswordNewResponse> ResetPasswordNewAsync(ResetPasswordNewRequest request)
        {
            CheckThrowNotConnectedException();

            var loginResponse = await GetTempToken();

            var response = await authenticationService.ResetPasswordNewAsync(loginResponse.AccessToken, request).ConfigureAwait(false);
            return response;
        }

        /// <summary>
        /// Removes cached entries by the string name of each CacheKey value. Some entries are
        /// removed from the persistent LocalMachine cache and others from the InMemory cache, so
        /// the type and the cache used must match where each entry was written for it to be
        /// removed. Each await waits for the observable to complete, so the steps run one after
        /// another.
        /// </summary>
        static async Task ClearCachedCustomerDetailsAsync()
        {
            await BlobCache.LocalMachine.InvalidateObject<CustomerResponse>(CacheKey.CustomerDetails.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            // This entry lives in the in-memory cache, while the flush that follows persists the
            // LocalMachine cache.
            await BlobCache.InMemory.InvalidateObject<PatientDetailsResponse>(CacheKey.PatientDetails.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.InMemory.InvalidateObject<ScriptHistoryResponse>(CacheKey.ScriptHistory.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.InMemory.InvalidateObject<PromotionalBannerResponse>(CacheKey.ClubCardBanner.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.InMemory.InvalidateObject<PromotionalBannerResponse>(CacheKey.ShoppingBanner.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.InMemory.InvalidateObject<ShoppingCategoryResponse>(CacheKey.ShoppingCategory.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.InMemory.InvalidateObject<ShoppingListRequest>(CacheKey.UserShoppingList.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.InMemory.InvalidateObject<ShoppingListDetailResponse>(CacheKey.ProductsList.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.LocalMachine.InvalidateObject<AppOnlyDealsResponse>(CacheKey.AppOnlyDeals.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            await BlobCache.LocalMachine.InvalidateObject<PromotionDetailsForSelectedPromoResponse>(CacheKey.AppOnlyPromotionDetails.ToString()).GetAwaiter();
            await BlobCache.LocalMachine.Flush().GetAwaiter();

            // From here the keyed removals are not flushed one by one; the single flush at the end
            // persists them together.
            await BlobCache.LocalMachine.InvalidateObject<HistoryResponse>(CacheKey.NotificationHistory.ToString()).GetAwaiter();

            await BlobCache.LocalMachine.InvalidateObject<CharityListResponse>(CacheKey.CharityList.ToString()).GetAwaiter();

            await BlobCache.LocalMachine.InvalidateObject<CharityHistoryResponse>(CacheKey.DonationHistoryDetails.ToString()).GetAwaiter();

            await BlobCache.LocalMachine.InvalidateObject<GetBillPaymentsResponse>(CacheKey.FetchBillPayServices.ToString()).GetAwaiter();

            await BlobCache.LocalMachine.InvalidateObject<GetHistoryResponse>(CacheKey.FetchBillPaymentHistory.ToString()).GetAwaiter();

            // InvalidateAllObjects removes every cached entry of the given type, whatever key it
            // was stored under.
            await BlobCache.LocalMachine.InvalidateAllObjects<GetServiceByTypeResponse>().GetAwaiter();

            await BlobCache.LocalMachine.InvalidateAllObjects<VerifyUtilityDetailsResponse>().GetAwaiter();

            await BlobCache.LocalMachine.InvalidateAllObjects<UtilityOrderDetailsRequest>().GetAwaiter();
            // This final flush persists the LocalMachine removals made since the last flush, so
            // the next start does not reload stale data for the previous user.
            await BlobCache.LocalMachine.Flush().GetAwaiter();

        }
    }
}
