/*
 * Lists the signed-in user's shopping lists and opens one when it is tapped. Start asks the
 * wish-list manager for every list belonging to the stored email address and binds them when the
 * reply code is "Success". ShoppinglistCommand then requests that list's products and, on another
 * "Success" reply, serializes the products to JSON. It navigates to ShoppingListDetailViewModel
 * with a ShoppingListNavigationViewModel carrying them plus the list's name, date, share link and
 * promotional fields. IsBusy covers each request.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.ShoppingLists;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    public class ShoppingListsViewModel : BaseViewModel<object>
    {
        private readonly IWishListManager _wishlistManager;
        /// <summary>
        /// Holds the injected IUserSettings; only its EmailAddress is read in this class.
        /// </summary>
        private readonly IUserSettings _storedUserDetails;
        private ObservableCollection<UserShoppingListItem> _userShoppingLists;
        private readonly IMvxNavigationService _navigationService;

        public ShoppingListsViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IWishListManager wishlistManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "My Lists";
            _wishlistManager = wishlistManager;
            _storedUserDetails = userSettings;
            _navigationService = navigationService;
        }
        public override string AnalyticsPageTitle => "My Lists";

        public ObservableCollection<UserShoppingListItem> UserShoppingLists
        {
            get { return _userShoppingLists; }
            set { SetProperty(ref _userShoppingLists, value); }
        }

        private bool _isDataLoaded;
        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            set { SetProperty(ref _isDataLoaded, value); }
        }

        private MvxCommand<UserShoppingListItem> _shoppinglistCommand;
        /// <summary>
        /// Created on first read and reused afterwards, so bindings always get the same command.
        /// </summary>
        public MvxCommand<UserShoppingListItem> ShoppinglistCommand =>
           _shoppinglistCommand ?? (_shoppinglistCommand = new MvxCommand<UserShoppingListItem>(OnShoppingListItemClicked));

        /// <summary>
        /// An async void command handler whose exceptions are all caught inside. A reply whose Code
        /// is not "Success" shows an error. A null reply, a not-connected error or any other
        /// exception ends silently with IsBusy cleared.
        /// </summary>
        private async void OnShoppingListItemClicked(UserShoppingListItem userShoppingListItem)
        {
            IsBusy = true;
            int tokenGeneratedFromRefreshToken = 1;
            try
            {
                ShoppingListRequest shoppingListRequest = new ShoppingListRequest();
                shoppingListRequest.user = _storedUserDetails.EmailAddress;
                shoppingListRequest.wishListId = userShoppingListItem.ListId;
                shoppingListRequest.productList = string.Empty;
                shoppingListRequest.listType = userShoppingListItem.ListType;
                // The list id goes both inside the request and as a separate argument, and the
                // request also carries the tapped item's list type.
                var response = await _wishlistManager?.GetUserProductsListAsync(shoppingListRequest,shoppingListRequest.wishListId, tokenGeneratedFromRefreshToken);
                // Cleared before navigation so the indicator is off when the detail page opens;
                // the finally block clears it again on every path.
                IsBusy = false;
                if (response != null)
                {
                    if (response.Code == "Success")
                    {
                        navigateToShoppingListDetailView(response, userShoppingListItem);
                    }
                    else
                    {
                        ShowError("Technical error", "Please try again later.");
                    }
                   
                }
            }
            catch (NotLoggedInException)
            {
                IsBusy = false;
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Products cross the navigation boundary as a JSON string, which
        /// ShoppingListDetailViewModel.Prepare turns back into items. The Navigate task is not
        /// awaited.
        /// </summary>
        private void navigateToShoppingListDetailView(ShoppingListDetailResponse shoppingListDetailResponse, UserShoppingListItem userShoppingListItem)
        {
            var productList = JsonConvert.SerializeObject(shoppingListDetailResponse.ProductsList);
            ShoppingListNavigationViewModel shoppingLists = new ShoppingListNavigationViewModel()
            {
                ModifiedDate = userShoppingListItem.ModifiedDate,
                ProductsList = productList,
                WishName = userShoppingListItem.ListName,
                ListId = userShoppingListItem.ListId,
                SharingUrl = userShoppingListItem.ShareUrl,
                ShowPromotionalListIcon = userShoppingListItem.ShowListPromotionalIcon,
                ListPromotionalText = userShoppingListItem.ListPromotionalText

            };
            _navigationService.Navigate<ShoppingListDetailViewModel, ShoppingListNavigationViewModel>(shoppingLists);
        }


        /// <summary>
        /// Start calls this with true, so IsBusy is true during the request and false afterwards. A
        /// reply is used only when it is non-null and its Code equals "Success"; IsDataLoaded is
        /// then set before UserShoppingLists. On any other reply, both keep their previous values.
        /// </summary>
        private async Task GetUserWishlistAsync(bool showLoadingIndicator)
        {
            IsBusy = showLoadingIndicator;
            int tokenGeneratedFromRefreshToken = 1;
            try
            {
                ShoppingListRequest shoppingListRequest = new ShoppingListRequest();
                shoppingListRequest.user = _storedUserDetails.EmailAddress;
                // Unlike the request in OnShoppingListItemClicked, this one sets no listType and
                // leaves the list id empty.
                shoppingListRequest.wishListId = string.Empty;
                shoppingListRequest.productList = string.Empty;
                var response = await _wishlistManager?.GetUserShoppingListAsync(shoppingListRequest, tokenGeneratedFromRefreshToken);
                if (response != null && response.Code == "Success")
                {
                    IsDataLoaded = true;
                    UserShoppingLists = response.UserShoppingLists;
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
                IsBusy = !showLoadingIndicator;
            }
        }

        /// <summary>
        /// Each time the view model starts, the lists are reloaded with the busy indicator on; the
        /// fetch handles its own exceptions.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            await GetUserWishlistAsync(true).ConfigureAwait(false);
        }

        public override void Prepare(object parameter)
        {

        }
    }
}
