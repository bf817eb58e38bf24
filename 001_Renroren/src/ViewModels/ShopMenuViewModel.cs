/*
 * Backs the shop menu screen. Its commands open the shopping lists, a shopping category screen, or
 * web pages through ShopOnlineViewModel. On Start it loads a promotional banner and, when the
 * banner has an image URL, exposes it for binding and marks it as loaded. The category command
 * fetches the first page of categories and stores it in user settings as JSON before it navigates.
 */
using System;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.ShoppingLists;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json;

namespace Renroren.ViewModels
{
    public class ShopMenuViewModel : BaseViewModel<object>
    {
        readonly IWishListManager _wishListManager;
        readonly IMvxNavigationService _navigationService;

        public ShopMenuViewModel(IMvxLogProvider logProvider,
                              IUserSettings userSettings,
                              IEventLogger eventLogger,
                              IAuthenticationManager authenticationManager,
                              IWishListManager wishListManager,
                              IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            // The club card may show in the top bar on this page; ShowClubCardInTopBar also needs
            // HasClubCard from the base class.
            PageAllowsClubCardInTopBar = true;
            _wishListManager = wishListManager;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Shop Menu";

        bool _pageAllowsClubCardInTopBar;
        public bool PageAllowsClubCardInTopBar
        {
            get => _pageAllowsClubCardInTopBar;
            set => SetProperty(ref _pageAllowsClubCardInTopBar, value);
        }

        public bool ShowClubCardInTopBar => PageAllowsClubCardInTopBar && HasClubCard;

        MvxCommand _showShoppinglistCommand;
        public IMvxCommand ShowShoppinglistCommand
        {
            get
            {
                // Built once on first read and cached, like the other commands that keep a field.
                _showShoppinglistCommand = _showShoppinglistCommand ?? new MvxCommand(() =>
                {
                    _navigationService.Navigate<ShoppingListsViewModel>();
                });
                return _showShoppinglistCommand;
            }
        }

        /// <summary>
        /// Creates a new command on every read; the handler is async void, so the command cannot
        /// await it.
        /// </summary>
        public IMvxCommand ShowShoppingCategoryCommand => new MvxCommand(OnShoppingCategoryClicked);
        async void OnShoppingCategoryClicked()
        {
            int pageNumber = 1;

            IsBusy = true;

            try
            {
                // Always asks for page 1. A null response leaves the user on this screen with no
                // message shown.
                ShoppingCategoryResponse shoppingCategoryResponse = await _wishListManager?.GetShoppingCategoryResponseAsync(pageNumber);

                if (shoppingCategoryResponse != null)
                {
                    // The response is saved as JSON in user settings before the busy flag drops
                    // and the category screen opens.
                    _userSettings.ShoppingCategoryResponseString = JsonConvert.SerializeObject(shoppingCategoryResponse);
                    IsBusy = false;
                    await _navigationService.Navigate<ShopOnilneCategoryViewModel>();
                }
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception exception)
            {
                IsBusy = false;

                // An error message naming a missing uid gets a profile message asking the user to
                // sign in again; every other error gets a generic retry message.
                if (exception.Message.Contains("Cannot find user with uid"))
                {
                    ShowError("Profile Error", "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
                }
                else
                {
                    ShowError("Connection error", "Please try again");
                }
            }
            finally
            {
                // Runs on every path, including the NotConnectedException catch, which otherwise
                // does nothing.
                IsBusy = false;
            }
        }

        bool _isPromotionalBannerImageLoaded;
        public bool IsPromotionalBannerImageLoaded
        {
            get => _isPromotionalBannerImageLoaded;
            set => SetProperty(ref _isPromotionalBannerImageLoaded, value);
        }

        PromotionalBannerResponse _promotionalBannerResponse;
        public PromotionalBannerResponse PromotionalBannerResponse
        {
            get => _promotionalBannerResponse;
            set => SetProperty(ref _promotionalBannerResponse, value);
        }

        public override async void Start()
        {
            base.Start();
            // Start is async void, so the framework goes on before the banner download ends; the
            // settings value is cleared only after that download returns.
            await DownloadPromotionalBannerImage();
            _userSettings.NavigateToClubCardScreen = "";
        }

        public override void Prepare(object parameter)
        {

        }

        public async Task DownloadPromotionalBannerImage()
        {
            try
            {
                int pageNumber = 1;
                PromotionalBannerRequest request = new PromotionalBannerRequest();
                // Asks for the banner with id "shopPromotions", first page.
                request.BannerId = "shopPromotions";

                PromotionalBannerResponse promotionalBannerResponse = await _wishListManager.GetPromotionalBannerResponseAsync(request, request.BannerId, pageNumber);

                // A banner counts as loaded only with a non-blank image URL; any other result, and
                // every exception below, leaves IsPromotionalBannerImageLoaded false.
                if (promotionalBannerResponse != null && !string.IsNullOrWhiteSpace(promotionalBannerResponse.BannerImageUrl))
                {
                    PromotionalBannerResponse = promotionalBannerResponse;
                    PromotionalBannerResponse.BannerWebViewLink = promotionalBannerResponse.BannerWebViewLink;
                    IsPromotionalBannerImageLoaded = true;
                }
    
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                // Clears the busy flag even though this method never raises it.
                IsBusy = false;
            }

        }

        public IMvxCommand OrderOTCCommand => new MvxCommand(() => OpenWebView("https://shop.example/health-and-pharmacy/-otc-medication-/c/OH20223?clppage=sc&utm_medium=app&utm_source=app"));

        public IMvxCommand ShowShopPromotionsCommand => new MvxCommand(() => OpenWebView("https://shop.example/mobileAppContent/shopPromotions?utm_medium=app&utm_source=app"));

        /// <summary>
        /// Reads the link from the most recently loaded banner when the command runs.
        /// </summary>
        public IMvxCommand OpenPromotionalBannerCommand => new MvxCommand(() => OpenWebView(PromotionalBannerResponse.BannerWebViewLink));

        public IMvxCommand TrackMyOrderCommand => new MvxCommand(() => OpenWebView("https://shop.example/orderTracking?utm_medium=app&utm_source=app"));

        async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                // Opens the page with true as the second tuple item; a null or empty link does
                // nothing.
                var vmParameter = Tuple.Create(webViewLink, true);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(vmParameter);
            }
        }
    }
}
