/*
 * Shows a terms-and-conditions popup for app-only deals whose heading, description and terms text
 * come from the navigation parameter in Prepare. Accepting sends a request built from the stored
 * email address and card number through the wishlist manager. On a "SUCCESS" response code it
 * closes the popup, opens the app-only deals screen and invalidates the cached entry under the
 * AppOnlyDeals key. A NotLoggedInException logs the user out and returns to the start screen with
 * the clear-stack parameter. Other commands open a web page in the shop-online view or open the
 * terms screen.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using System;
using System.Threading.Tasks;



using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.AppOnlyDeals;
using Akavache;
using MvvmValidation;
using System.Collections.Generic;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Reactive.Linq;
using System.Web;
using Newtonsoft.Json;

namespace Renroren.ViewModels
{
    public class AppOnlyDetailsPopupViewModel : BaseViewModel<AppOnlyDetailsPopupNavigationModel>
    {
        
        /// <summary>
        /// Used only to send the terms acceptance request in SubmitTermsAndConditionsResponse.
        /// </summary>
        private readonly IWishListManager _wishlistManager;
        private readonly IMvxNavigationService _navigationService;
        private string _termAndConditionText;
        private string _bannerHeadingText;
        private string _bannerDescriptionText;
        private IMvxCommand _termsAndConditionsCommand;

        public AppOnlyDetailsPopupViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            IWishListManager wishlistManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            _wishlistManager = wishlistManager;
        }


        public override string AnalyticsPageTitle => "My ClubCard deal T&C Popup";

        /// <summary>
        /// Runs before Start and copies the three strings through the property setters, so
        /// SetProperty raises change notifications for bound views.
        /// </summary>
        public override void Prepare(AppOnlyDetailsPopupNavigationModel parameter)
        {
            TermAndConditionText = parameter.TermsAndConditionString;
            BannerHeadingText = parameter.BannerHeaderString;
            BannerDescriptionText = parameter.BannerDescriptionString;
        }

        public string TermAndConditionText
        {
            get => _termAndConditionText;
            set => SetProperty(ref _termAndConditionText, value);
        }

        public string BannerHeadingText
        {
            get => _bannerHeadingText;
            set => SetProperty(ref _bannerHeadingText, value);
        }

        public string BannerDescriptionText
        {
            get => _bannerDescriptionText;
            set => SetProperty(ref _bannerDescriptionText, value);
        }

       /// <summary>
       /// Each read of this property builds a new MvxCommand, while TermsAndConditionsCommand
       /// creates its instance once and reuses it.
       /// </summary>
       public IMvxCommand LinkToTermsAndConditionsCommand
        {
            get
            {
                return new MvxCommand(
                    () =>
                    {
                        OpenWebView("https://retailer.example/legalHelp?utm_medium=app&utm_source=app");
                    });
            }
        }

        /// <summary>
        /// Declared async void so the synchronous command lambda can call it. A null or empty link
        /// skips navigation; otherwise the link and a true flag go to the shop-online view model as
        /// a Tuple&lt;string, bool&gt;.
        /// </summary>
        private async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var tupleParameter = new Tuple<string, bool>(webViewLink, true);

                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(tupleParameter);
            }
        }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Both identifiers are optional: a null or empty email or card number leaves that request
        /// field unset rather than sending an empty string.
        /// </summary>
        public async Task SubmitTermsAndConditionsResponse()
        {
            try
            {
                IsBusy = true;
                int networkTimeout = 1;

                var request = new TermsAndConditionRequest();

                if (!string.IsNullOrEmpty(_userSettings.EmailAddress))
                {
                    request.EmailAddress = _userSettings.EmailAddress;
                }

                if (!string.IsNullOrEmpty(_userSettings.ClubCardNumber))
                {
                    request.ClubCardNumber = _userSettings.ClubCardNumber;
                }
                request.IsSubmittingTermsAndCondition = false;

                var submitTermsAndCondition = await _wishlistManager.GetTermsAndConditionResponseAsync(request,networkTimeout);
                // The busy flag is cleared as soon as the call returns, before navigation or an
                // error dialog; the catch blocks and finally clear it again on the other paths.
                IsBusy = false;

                // A null response ends the method without showing anything, and any code other
                // than "SUCCESS" shows a connection error.
                if (submitTermsAndCondition != null)
                {
                    if (submitTermsAndCondition.ResponseCode == "SUCCESS")
                    {
                        navigateToAppOnlyDealsView();


                       // Runs after navigation has been started, and removes the object stored
                       // under the AppOnlyDeals cache key name from the local-machine cache.
                       await Akavache.BlobCache.LocalMachine.InvalidateObject<TermsAndConditionResponse>(Enumerations.CacheKey.AppOnlyDeals.ToString());
                    }
                    else
                    {
                        ShowError(
                      "Connection error",
                      "Please try again");
                    }
                }
                 
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
                // The logout finishes before navigation starts, so the start screen opens after
                // the session has ended.
                await _authenticationManager.Logout().ConfigureAwait(false);

                var parameterDictionary = new Dictionary<string, string>
                {
                    { StartViewModel.ClearStackParameter, string.Empty }
                };
                // The bundle carries StartViewModel.ClearStackParameter with an empty value, so
                // only the key's presence is passed to the start screen.
                await _navigationService.Navigate<StartViewModel>(
                    new MvxBundle(parameterDictionary));
            }
            catch (NotConnectedException)
            {
                IsBusy = false;
            }
            catch (Exception)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Closes this popup and then opens the deals screen; neither call is awaited, so the
        /// caller continues straight on to the cache invalidation.
        /// </summary>
        private void navigateToAppOnlyDealsView()
        {
            _navigationService.Close(this);
            _navigationService.Navigate<AppOnlyDealsViewModel>();
        }

        /// <summary>
        /// Each read returns a new async command that runs SubmitTermsAndConditionsResponse.
        /// </summary>
        public IMvxAsyncCommand AcceptTermsAndConditions
        {
            get
            {
                return new MvxAsyncCommand(SubmitTermsAndConditionsResponse);
            }
        }
        /// <summary>
        /// Created on first read and cached in _termsAndConditionsCommand, so later reads return
        /// the same instance.
        /// </summary>
        public IMvxCommand TermsAndConditionsCommand =>
            _termsAndConditionsCommand ?? (_termsAndConditionsCommand =
                        new MvxCommand(() =>
                        {
                            _navigationService.Navigate<TermsAndConditionsViewModel>();
                        }));
    }
}
