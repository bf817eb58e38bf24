using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using System;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Models;
using Xamarin.Essentials;

namespace Renroren.Managers
{
    /// <summary>
    /// Base Manager
    /// </summary>
    public abstract class BaseManager : MvxViewModel
    {
        /// <summary>
        /// Constructor 
        /// </summary>
        /// <param name="userSettings"></param>
        protected BaseManager(IUserSettings userSettings)
        {
            UserSettings = userSettings;
        }

        #region Properties

        /// <summary>
        /// User Settings
        /// </summary>
        [MvxInject]
        protected IUserSettings UserSettings { get; }

        #endregion

        #region Methods

        /// <summary>
        /// Check Network Connectivity throwing an Exception if there is no connection.
        /// </summary>
        protected void CheckThrowNotConnectedException()
        {
            if (!CheckNetworkConnectivity()) throw new NotConnectedException();
        }

        /// <summary>
        /// Check Network Connectivity and returns true of false if there is no connection.
        /// </summary>
        /// <returns></returns>
        protected bool CheckNetworkConnectivity()
        {
            var currentConnectivity = Connectivity.NetworkAccess;
            // Only full Internet access counts. Local or constrained access is treated as not
            // connected.
            return currentConnectivity == NetworkAccess.Internet;
        }

        /// <summary>
        /// Get a valid Access Token refreshing if required and returns it.
        /// </summary>
        /// <returns></returns>
        protected async Task<string> GetAccessTokenAsync(bool throwNotLoggedIn = false)
        {
            try
            {
                // If we have a token and it is not expired then return it.
                if (UserSettings.AccessTokenExpiry != null)
                {
                    // The cached token is used only while its expiry is still in the future and it
                    // is non-empty. Otherwise the code falls through to a refresh.
                    if (UserSettings.AccessTokenExpiry.Value > SystemTime.UtcNow() &&
                        !string.IsNullOrEmpty(UserSettings.AccessTokenSecure))
                        return UserSettings.AccessTokenSecure;
                }

                // With no refresh token this returns null even when throwNotLoggedIn is true, so
                // callers must handle null either way.
                if (!string.IsNullOrEmpty(UserSettings.RefreshTokenSecure))
                {
                    // Retrieve a new token setup.
                    var response = await Mvx.IoCProvider.Resolve<IAuthenticationManager>()
                        .RefreshAccessTokenAsync(UserSettings.RefreshTokenSecure).ConfigureAwait(false);
                    // A refresh that reports any error gives null, or NotLoggedInException when
                    // throwNotLoggedIn is set. The stored tokens are left as they were.
                    if (response.Errors != null && response.Errors.Any())
                    {
                        if (throwNotLoggedIn)
                            throw new NotLoggedInException();
                        return null;
                    }

                    // The new tokens are stored before returning, so later calls reuse them until
                    // they expire.
                    UserSettings.UpdateAccessToken(response.AccessToken, response.ExpiresIn, response.RefreshToken);
                    return response.AccessToken;
                }

                return null;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
