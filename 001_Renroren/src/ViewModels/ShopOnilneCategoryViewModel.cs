/*
 * Backs a shop-online category page. The constructor fills a fixed list of four home-page tiles,
 * and Start fetches the category list from the wish-list manager and exposes it for binding.
 * Selecting a category runs CategoryWebViewPageCommand, which opens that category's link in
 * ShopOnlineViewModel together with a flag asking for the token to be sent as a header. IsBusy
 * drives the loading indicator around the fetch, and IsDataLoaded turns true only after a non-null
 * response.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.ShoppingLists;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    public class ShopOnilneCategoryViewModel : BaseViewModel<object>
    {
        private readonly IWishListManager _wishlistManager;
        private readonly IMvxNavigationService _navigationService;
        public ShopOnilneCategoryViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IWishListManager wishlistManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _wishlistManager = wishlistManager;
            PageAllowsClubCardInTopBar = false;
            Heading = "Shop Online";
            HomePageItemList = new ObservableCollection<HomePageItem>();
            // The four tiles carry only titles; nothing else in this class reads or changes them
            // after construction.
            HomePageItemList.Add(new HomePageItem()
            {
                Title = "My ClubCard rewards"
            });
            HomePageItemList.Add(new HomePageItem()
            {
                Title = "Earn ClubCard points"
            });
            HomePageItemList.Add(new HomePageItem()
            {
                Title = "Submit a new script"
            });
            HomePageItemList.Add(new HomePageItem()
            {
                Title = "Order a repeat script"
            });

            _navigationService = navigationService;
        }
        public override string AnalyticsPageTitle => "Shop Online";

        private bool _isDataLoaded;
        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            set { SetProperty(ref _isDataLoaded, value); }
        }

        private bool _pageAllowsClubCardInTopBar;
        public bool PageAllowsClubCardInTopBar
        {
            get { return _pageAllowsClubCardInTopBar; }
            set { SetProperty(ref _pageAllowsClubCardInTopBar, value); }
        }

        private ObservableCollection<HomePageItem> _homePageItemList;
        public ObservableCollection<HomePageItem> HomePageItemList
        {
            get { return _homePageItemList; }
            set { SetProperty(ref _homePageItemList, value); }
        }
        private MvxCommand<CategoryDetailsListItem> _categoryWebViewPageCommand;
        /// <summary>
        /// Created lazily on first read and then reused, so every binding gets the same command
        /// instance.
        /// </summary>
        public MvxCommand<CategoryDetailsListItem> CategoryWebViewPageCommand =>
           _categoryWebViewPageCommand ?? (_categoryWebViewPageCommand = new MvxCommand<CategoryDetailsListItem>(OpenWebView));

        private ObservableCollection<CategoryDetailsListItem> _categoryDetailsList;
        public ObservableCollection<CategoryDetailsListItem> CategoryDetailsList
        {
            get { return _categoryDetailsList; }
            set { SetProperty(ref _categoryDetailsList, value); }
        }

        /// <summary>
        /// Start is async void because it overrides a void method. The fetch catches every
        /// exception itself, so nothing escapes to the caller.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            await GetShopppingCategoryListAsync(true).ConfigureAwait(false);
        }

        public override void Prepare(object parameter)
        {

        }

        /// <summary>
        /// Start passes true, which sets IsBusy to true for the request; the finally block then
        /// sets it to the negated flag, which is false.
        /// </summary>
        private async Task GetShopppingCategoryListAsync(bool showLoadingIndicator)
        {
            int tokenGeneratedFromRefreshToken = 1;
            IsBusy = showLoadingIndicator;
            try
            {
                var response = await _wishlistManager?.GetShoppingCategoryResponseAsync(tokenGeneratedFromRefreshToken);
                // On a null response, CategoryDetailsList and IsDataLoaded keep their previous
                // values, and the finally block still resets IsBusy.
                if (response != null)
                {
                    CategoryDetailsList = response.CategoryDetailsList;
                    IsDataLoaded = true;
                    IsBusy = !showLoadingIndicator;
                }
            }
            catch (NotLoggedInException)
            {
                IsBusy = !showLoadingIndicator;
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception)
            {
                IsBusy = !showLoadingIndicator;
            }
            finally
            {
                // This runs for every outcome, including a NotConnectedException, which is caught
                // with no other handling.
                IsBusy = !showLoadingIndicator;
            }
        }

        private async void OpenWebView(CategoryDetailsListItem item)
        {
            // Items with a null or empty link do nothing. Otherwise the link and true are packed
            // into the Tuple<string, bool> that ShopOnlineViewModel takes as its navigation
            // parameter.
            if (!string.IsNullOrEmpty(item.CategoryWebViewLink))
            {
                var urlToBeOpened = item.CategoryWebViewLink;
                var isTokenAsHeaderRequired = true;
                var openWebViewDetails = new Tuple<string, bool>(urlToBeOpened, isTokenAsHeaderRequired);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(openWebViewDetails);
            }
        }
    }
}
