/*
 * Shows one shopping list handed over by ShoppingListsViewModel. Prepare deserializes the JSON
 * product list carried in ShoppingListNavigationViewModel, rebuilds each item, and copies the
 * list's name, date, share link and promotional text into bindable properties. The user ticks
 * items through their AddedToCart flags, one at a time or with the select-all and deselect-all
 * commands. AddItemsToBasketCommand then sends the ticked product codes to the wish-list manager,
 * publishes a refresh message and closes the page. Other commands share the list link or open the
 * shop in ShopOnlineViewModel. Prepare must run before any command that walks ProductsList.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.ShoppingLists;
using Renroren.PresentationHints;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    public class ShoppingListDetailViewModel : BaseViewModel<ShoppingListNavigationViewModel>
    {
        private readonly IWishListManager _wishlistManager;
        private IMvxMessenger _messenger;
        private ShoppingListNavigationViewModel shoppingListNavigationViewModel;
        private readonly IMvxNavigationService _navigationService;

        public ShoppingListDetailViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IWishListManager wishlistManager,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "My Lists";
            _wishlistManager = wishlistManager;
            _messenger = messenger;
            _navigationService = navigationService;
        }
        public override string AnalyticsPageTitle => "My Lists Detail Page";

        private string _wishName;
        public string WishName
        {
            get { return _wishName; }
            set { SetProperty(ref _wishName, value); }
        }

        private string _modifiedDate;
        public string ModifiedDate
        {
            get { return _modifiedDate; }
            set { SetProperty(ref _modifiedDate, value); }
        }

        private string _shareUrl;
        public string ShareUrl
        {
            get { return _shareUrl; }
            set { SetProperty(ref _shareUrl, value); }
        }

        private string _listPromotionalText;
        public string ListPromotionalText
        {
            get { return _listPromotionalText; }
            set { SetProperty(ref _listPromotionalText, value); }
        }

        private ObservableCollection<RenrorenPoints> _renrorenPoints;
        public ObservableCollection<RenrorenPoints> RenrorenPoints
        {
            get { return _renrorenPoints; }
            set { SetProperty(ref _renrorenPoints, value); }
        }
        private ObservableCollection<ProductListItem> _productsList;
        public ObservableCollection<ProductListItem> ProductsList
        {
            get
            {
                return _productsList;
            }
            set
            {
                SetProperty(ref _productsList, value);
            }
        }

        /// <summary>
        /// A plain field rather than a property, set in Prepare to true only when
        /// ListPromotionalText is non-empty; it raises no change notification.
        /// </summary>
        public bool ShowPromotionalListText;

        /// <summary>
        /// Every read of this property builds a new MvxCommand, unlike the cached commands
        /// elsewhere in this class.
        /// </summary>
        public IMvxCommand ShopOnlineCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    OpenWebView("https://shop.example?utm_medium=app&utm_source=app");
                });
            }
        }

        /// <summary>
        /// Packs the link with true into the Tuple&lt;string, bool&gt; that ShopOnlineViewModel
        /// takes; a null or empty link is ignored.
        /// </summary>
        private async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var urlToBeOpened = webViewLink;
                var isTokenAsHeaderRequired = true;
                var openWebViewDetails = new Tuple<string, bool>(urlToBeOpened, isTokenAsHeaderRequired);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(openWebViewDetails);
            }
        }
        public IMvxCommand AddItemsToBasketCommand
        {
            get
            {
                return new MvxCommand(SendSelectedItemRequest);

            }
        }

        /// <summary>
        /// Joins the product codes of the ticked items into one string, with each code followed by
        /// a caret. For example, ticking A1 and B2 gives "A1^B2^". An empty result means nothing
        /// was ticked, so the user is prompted instead of the service being called.
        /// </summary>
        private async void SendSelectedItemRequest()
        {
            string productString = "";
            foreach (ProductListItem item in ProductsList)
            {
                if (item.AddedToCart)
                    productString += item.ProductCode + "^";
            }
            if (!string.IsNullOrWhiteSpace(productString))
            {
                IsBusy = true;
                try
                {
                    AddToCartRequest search = new AddToCartRequest();
                    search.user = _userSettings.EmailAddress;
                    search.wishListId = string.Empty;
                    search.productList = productString;
                    // The manager's result is not inspected, so only an exception counts as
                    // failure. The request's wishListId is empty and only the product string
                    // identifies the items.
                    await _wishlistManager?.GetAddToCartResponseAsync(search);

                    // The refresh message is published before Close, so subscribers hear of the
                    // change while this page still exists. An exception from the request, the
                    // refresh or the close lands in the catch block, which clears IsBusy and shows
                    // the retry message.
                    await RefreshViewAsync();
                    await _navigationService.Close(this);
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    ex.ToString();
                    ShowInfoMessage("Info", "Unable to add items to basket. Please try again.");
                }
            }
            else
            {
                ShowInfoMessage("Info", "Please select atleast one item");
            }
        }

        private void FinishViewModel()
        {
            _navigationService.ChangePresentation(new BackPresentationHint(BackNavigation.Back));

        }

        /// <summary>
        /// Publishes a RefreshShoppingListDetailView message, carrying this view model as its
        /// sender, to every messenger subscriber.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(0);
            _messenger.Publish(new RefreshShoppingListDetailView(this));
        }

        private void OpenWebView(string urlToBeOpened, bool isTokenAsHeaderRequired)
        {
            _ = DeviceInfo.Platform;
        }
        public IMvxCommand SelectAllCommand
        {
            get
            {
                return new MvxCommand(SelectAllItems);

            }
        }

        /// <summary>
        /// Marks every item for the basket. ProductsList is null until Prepare has run, so calling
        /// this earlier would throw.
        /// </summary>
        private void SelectAllItems()
        {
            foreach (ProductListItem item in ProductsList)
            {
                item.AddedToCart = true;
            }
        }

        private MvxCommand _shareCommand;
        public IMvxCommand ShareCommand
        {
            get
            {
                // Cached after the first read. The share request carries a fixed title and message
                // together with the ShareUrl copied in Prepare, and Share.RequestAsync shows the
                // platform share UI.
                return _shareCommand ?? (_shareCommand = new MvxCommand(async () =>
                {
                    var title = "Club Rewards";
                    var message = "You should check out ";
                    var url = ShareUrl;

                    var shareRequest = new ShareTextRequest
                    {
                        Text = message,
                        Title = title,
                        Uri = url
                    };

                    await Share.RequestAsync(shareRequest);
                }));
            }
        }

        public IMvxCommand DeSelectAllCommand
        {
            get
            {
                return new MvxCommand(DeSelectAllItems);

            }
        }

        private void DeSelectAllItems()
        {
            foreach (ProductListItem item in ProductsList)
            {
                item.AddedToCart = false;
            }
        }

        public override void Start()
        {
            base.Start();

        }

        public override void Prepare(ShoppingListNavigationViewModel parameter)
        {

            shoppingListNavigationViewModel = parameter;
            // parameter.ProductsList is the JSON text that ShoppingListsViewModel produced with
            // JsonConvert.SerializeObject; deserializing it restores the item list.
            var localProductList = JsonConvert.DeserializeObject<ObservableCollection<ProductListItem>>(parameter.ProductsList);
            // Each item is copied into a new ProductListItem, and Price is filled by ParseDecimal
            // on the ProductPrice text. Members not listed here, such as AddedToCart, are not
            // copied from the deserialized item.
            ProductsList = new ObservableCollection<ProductListItem>(localProductList.Select(r => new ProductListItem()
            {
                ProductPrice = r.ProductPrice,
                Price = r.ProductPrice.ParseDecimal(),
                ProductBrand = r.ProductBrand,
                ProductCode = r.ProductCode,
                ProductDesc = r.ProductDesc,
                ProductImageUrl = r.ProductImageUrl,
                Quantity = r.Quantity,
                ProductName = r.ProductName,
                ProductSponsoredIndicator = r.ProductSponsoredIndicator
            }));
            WishName = shoppingListNavigationViewModel.WishName;
            // The stored date text is shown with a prefix, so "yesterday" would be shown as
            // "Updated yesterday".
            ModifiedDate = "Updated " + shoppingListNavigationViewModel.ModifiedDate;
            ShareUrl = shoppingListNavigationViewModel.SharingUrl;
            ListPromotionalText = shoppingListNavigationViewModel.ListPromotionalText;
            ShowPromotionalListText = !string.IsNullOrEmpty(ListPromotionalText);


            Task.FromResult(true);
        }
    }
}
