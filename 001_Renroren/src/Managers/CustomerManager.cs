/*
 * Registers and updates customers and reads their details. Access tokens are kept in user
 * settings, and the details are cached for one hour in Akavache's LocalMachine blob cache under
 * the CustomerDetails key. Registration first gets and stores a temporary token, calls the service
 * with it, then swaps in the customer's OAuth token and clears the cached details. An update needs
 * a stored access token. It caches a successful response and stores a new token only when the
 * server sends one. Reading details goes to the cache first and fetches only on a miss.
 */
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Models;
using Renroren.Services;

namespace Renroren.Managers
{
    public class CustomerManager : BaseManager, ICustomerManager
    {
        private readonly ICustomerService customerService;
        private readonly IAuthenticationService authenticationService;
        private readonly IAuthenticationManager authenticationManager;

        public CustomerManager(ICustomerService customerService, IAuthenticationService authenticationService,
            IUserSettings userSettings, IAuthenticationManager authenticationManager)
            : base(userSettings)
        {
            this.customerService = customerService;
            this.authenticationService = authenticationService;
            this.authenticationManager = authenticationManager;
        }

        public async Task<CustomerResponse> RegisterAsync(RegisterCustomerRequest request)
        {
            CheckThrowNotConnectedException();

            // The temporary token is saved before registering, so if the service call throws,
            // settings still hold this temporary token and not the older one.
            LoginResponse response = await authenticationManager.GetTempToken().ConfigureAwait(false);
            UserSettings.UpdateAccessToken(response.AccessToken, response.ExpiresIn, response.RefreshToken);
            CustomerResponse customerResponse =
                await customerService.RegisterAsync(response.AccessToken, request).ConfigureAwait(false);
            // The registration response names its expiry differently, OAuthTokenExpiryDate rather
            // than ExpiresIn, but it fills the same slot in the settings.
            UserSettings.UpdateAccessToken(customerResponse.OAuthToken, customerResponse.OAuthTokenExpiryDate,
                customerResponse.RefreshOAuthToken);

            // Drops any details cached for an earlier session, so the next GetCustomerDetailsAsync
            // fetches the newly registered customer.
            await ClearCustomerDetailsCacheAsync();
            return customerResponse;
        }

        public async Task<CustomerResponse> UpdateCustomerAsync(UpdateCustomerRequest request)
        {
            CheckThrowNotConnectedException();
            // A null token means no one is logged in, and the update stops before any service
            // call.
            string accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);
            if (accessToken == null)
                throw new NotLoggedInException();
            CustomerResponse customerResponse =
                await customerService.UpdateCustomerAsync(accessToken, request).ConfigureAwait(false);
            if (customerResponse != null)
            {
                // A null Result, or a code such as "500", skips the cache insert, but the token
                // check below still runs.
                if (customerResponse.Result?.Code == "0" || customerResponse.Result?.Code == "200")
                {
                    // yes "0" or "200" are both success
                    await BlobCache.LocalMachine.InsertObject(CacheKey.CustomerDetails.ToString(), customerResponse,
                        DateTimeOffset.Now.AddHours(1));
                }
                
                // A token that only repeats the one just sent does not rewrite settings, and an
                // empty token never replaces a stored one.
                if (!string.IsNullOrEmpty(customerResponse.OAuthToken) && customerResponse.OAuthToken != accessToken)
                    UserSettings.UpdateAccessToken(customerResponse.OAuthToken,
                        customerResponse.OAuthTokenExpiryDate, customerResponse.RefreshOAuthToken);
            }

            // A null response is returned as is, with the cache and settings left unchanged.
            return customerResponse;
        }

        public async Task<CustomerResponse> GetCustomerDetailsAsync()
        {
            // GetOrFetchObject returns an unexpired cached entry without running the lambda. This
            // means the connectivity and login checks happen only on a miss, and cached details
            // are still returned while offline. A fetched result is stored for one hour.
            CustomerResponse customerDetails = await BlobCache.LocalMachine.GetOrFetchObject(
                CacheKey.CustomerDetails.ToString(),
                async () =>
                {
                    CheckThrowNotConnectedException();
                    string accessToken = await GetAccessTokenAsync(false).ConfigureAwait(false);
                    if (accessToken == null)
                        throw new NotLoggedInException();
                    CustomerResponse response = await customerService.GetCustomerDetailsAsync(accessToken)
                        .ConfigureAwait(false);

                    return response;
                }, DateTimeOffset.Now.AddHours(1));

            // On a miss the fetch stores whatever it gets, null included. Removing the null entry
            // makes the next call ask the service again.
            if (customerDetails == null)
            {
                await ClearCustomerDetailsCacheAsync();
            }

            return customerDetails;
        }

        public async Task ClearCustomerDetailsCacheAsync()
        {
            // The entry is invalidated and then flushed, so its removal is written to the store
            // before the call completes.
            await BlobCache.LocalMachine.InvalidateObject<CustomerResponse>(CacheKey.CustomerDetails.ToString());
            await BlobCache.LocalMachine.Flush();
        }
    }
}
