/*
 * Shows one app-only promotion with its products, and lets the user load the deal onto their
 * ClubCard or add ticked products to the online basket. Prepare copies the promotion data from the
 * navigation model into bindable properties, downloads the campaign image, then asks for a view
 * refresh. Both commands set IsBusy around a wishlist manager call and report the outcome through
 * string status properties. A refresh waits briefly and then publishes
 * RefreshAppOnlyDealsDetailView through the messenger. A successful deal load also evicts the
 * cached app-only deals list, so the next read of that cache key has to fetch it again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.ShoppingLists;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System.Collections.ObjectModel;
using Akavache;
using MvvmCross.Plugin.Messenger;
using System.Reactive.Linq;

namespace Renroren.ViewModels
{
    public class AppOnlyDealsDetailViewModel : BaseViewModel<AppOnlyDealsDetailNavigateViewModel>
    {
        private readonly IWishListManager _wishlistManager;
        /// <summary>
        /// Used only to publish the refresh message in DelayActionAsync.
        /// </summary>
        IMvxMessenger _messenger;

        ObservableCollection<PromotionProductItem> _promotionItemsList;
        bool _isDataLoaded;
        bool _isPromotionLoaded;
        string _promotionName;
        string _promotionCode;
        string _promotionDescription;
        string _promotionId;
        string _promotionCorrelationId;
        string _promotionDisclaimerText;
        string _promotionImageUrl;
        string _productAddedToBasketStatus;
        byte[] _promotionCampaignImageData;
        IMvxAsyncCommand _loadDealToClubCardCommand;
        /// <summary>
        /// Set to SUCCESS or ERROR after a load attempt; it stays null until then.
        /// </summary>
        string _isDealLoadedToUserClubCard;
        public AppOnlyDealsDetailViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
                                  IEventLogger eventLogger, IAuthenticationManager authenticationManager
                                  , IWishListManager wishlistManager
                                  , IMvxMessenger messenger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _wishlistManager = wishlistManager;
            _messenger = messenger;
        }

        public override string AnalyticsPageTitle
        {
            get
            {
                return "App Only Deals View Products";
            }
        }

        public ObservableCollection<PromotionProductItem> PromotionItemsList
        {
            get { return _promotionItemsList; }
            set { SetProperty(ref _promotionItemsList, value); }
        }

        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            set { SetProperty(ref _isDataLoaded, value); }
        }
        public bool IsPromotionLoaded
        {
            get { return _isPromotionLoaded; }
            set { SetProperty(ref _isPromotionLoaded, value); }
        }
        public string PromotionName
        {
            get { return _promotionName; }
            set { SetProperty(ref _promotionName, value); }
        }
        public string PromotionCode
        {
            get { return _promotionCode; }
            set { SetProperty(ref _promotionCode, value); }
        }
        public string PromotionDescription
        {
            get { return _promotionDescription; }
            set { SetProperty(ref _promotionDescription, value); }
        }
        public string PromotionId
        {
            get { return _promotionId; }
            set { SetProperty(ref _promotionId, value); }
        }

        public string PromotionCorrelationId
        {
            get { return _promotionCorrelationId; }
            set { SetProperty(ref _promotionCorrelationId, value); }
        }
        public string PromotionDisclaimerText
        {
            get { return _promotionDisclaimerText; }
            set { SetProperty(ref _promotionDisclaimerText, value); }
        }
        public string PromotionImageUrl
        {
            get { return _promotionImageUrl; }
            set { SetProperty(ref _promotionImageUrl, value); }
        }

        public string ProductAddedToBasketStatus
        {
            get { return _productAddedToBasketStatus; }
            set { SetProperty(ref _productAddedToBasketStatus, value); }
        }
        public byte[] PromotionCampaignImageData
        {
            get
            {
                return _promotionCampaignImageData;
            }
            set
            {
                SetProperty(ref _promotionCampaignImageData, value);
            }
        }

        public IMvxAsyncCommand LoadDealToClubCardCommand
        {
            get
            {
                // Created lazily on first read and reused afterwards, so every binding sees the
                // same command instance.
                return _loadDealToClubCardCommand ?? (_loadDealToClubCardCommand = new MvxAsyncCommand(SendLoadedDealsDetailToServer));
            }
        }

        public string IsDealLoadedToUserClubCard
        {
            get { return _isDealLoadedToUserClubCard; }
            set { SetProperty(ref _isDealLoadedToUserClubCard, value); }
        }

        public IMvxCommand AddItemsToBasketCommand
        {
            get
            {
                // Unlike the load command, a new command object is returned on every read.
                return new MvxCommand(SendSelectedItemRequest);
            }
        }

        public override void Start()
        {
            base.Start();
            SetTitleForHeader();
        }


        /// <summary>
        /// The first name goes into the heading only when it is 1 to 9 characters long. A
        /// 9-character name gives "&lt;name&gt;'s Deals!", while a 10-character, null or empty name
        /// gives the generic heading.
        /// </summary>
        void SetTitleForHeader()
        {
            if (!string.IsNullOrEmpty(_userSettings.FirstName))
            {
                if (_userSettings.FirstName.Length > 9)
                {
                    Heading = "My ClubCard deals";
                }
                else
                {
                    Heading = _userSettings.FirstName + "'s Deals!";
                }
            }
            else
                Heading = "My ClubCard deals";
        }

        private async Task SendLoadedDealsDetailToServer()
        {
            IsBusy = true;
            // Alert is passed to the manager as its int value, together with the request.
            InAppNotificationType notificationType = InAppNotificationType.Alert;

            try
            {
                // Create LoadDealToClubCardRequest

                var request = new LoadDealToClubCardRequest();

                // Email and card number are copied only when non-empty; otherwise those request
                // fields keep their defaults.
                if (!string.IsNullOrEmpty(_userSettings.EmailAddress))
                {
                    request.EmailId = _userSettings.EmailAddress;
                }
                if (!string.IsNullOrEmpty(_userSettings.ClubCardNumber))
                {
                    request.ClubCardNumber = _userSettings.ClubCardNumber;
                }

                request.PromotionId = this.PromotionId;
                request.PromotionCorrelationId = this.PromotionCorrelationId;

                var response = await _wishlistManager?.LoadDealToClubCard(request, (int)notificationType);

                // Cleared before any refresh or error so the view stops showing busy; the finally
                // block clears it again on every path.
                IsBusy = false;

                if (response != null)
                {
                    // The deal counts as loaded only when both codes are SUCCESS.
                    if (response.ResponseCode == "SUCCESS" && response.IsPromoRegistered == "SUCCESS")
                    {
                        IsPromotionLoaded = true;
                        this.IsDealLoadedToUserClubCard = "SUCCESS";
                        // Drops the cached deals list under its cache key so it is fetched again
                        // on the next read.
                        await BlobCache.LocalMachine.InvalidateObject<AppOnlyDealsResponse>(CacheKey.AppOnlyDeals.ToString());
                        await RefreshViewAsync();
                    }
                    else if (response.IsPromoRegistered == "ERROR" || response.ResponseCode == "ERROR")
                    {
                        // Either code being ERROR marks the load as failed. Any other combination,
                        // or a null response, shows the generic technical error.
                        this.IsDealLoadedToUserClubCard = "ERROR";
                        await RefreshViewAsync();
                    }
                    else
                    {

                        ShowError("Technical error", "Please try again later.");

                    }
                }
                else
                {

                    ShowError("Technical error", "Please try again later.");

                }

            }
            catch (NotLoggedInException)
            {
                // A not-logged-in failure only clears busy and shows no error, unlike the general
                // catch below.
                IsBusy = false;

            }
            catch (Exception)
            {
                IsBusy = false;
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async void SendSelectedItemRequest()
        {
            // Codes of products ticked AddedToCart are joined, each followed by ^. For example,
            // codes A1 and B2 give "A1^B2^"; an empty string means nothing was ticked.
            var selectedCodes = "";
            foreach (var product in PromotionItemsList)
            {
                if (product.AddedToCart == true)
                {
                    selectedCodes += product.ProductCode + "^";
                }
            }



            if (!string.IsNullOrWhiteSpace(selectedCodes))
            {
                IsBusy = true;

                try
                {

                    var request = new AddToCartRequest();
                    request.user = _userSettings.EmailAddress;
                    // An empty wishlist id is sent alongside the caret-joined product codes.
                    request.wishListId = string.Empty;
                    request.productList = selectedCodes;

                    var response = await _wishlistManager?.GetAddToCartResponseAsync(request);
                    if (response != null)
                    {
                        if (response.AddToCartList != null)
                        {
                            // The per-item success codes are folded into the same caret-joined
                            // format for the view to read.
                            ProductAddedToBasketStatus = IsProductAddedToBasket(response.AddToCartList);
                            await RefreshViewAsync();
                        }
                        else
                        {
                            ShowError("Technical error", "Please try again later.");
                        }
                    }

                    // When the response is null nothing is shown to the user; busy is simply
                    // cleared.
                    IsBusy = false;

                }
                catch (Exception)
                {
                    // Any failure clears busy and returns without an error message.
                    IsBusy = false;
                    return;
                }

            }
            else
            {
                ShowInfoMessage("Info", "Please select at least one item");
            }

        }

        /// <summary>
        /// Concatenates each item's SuccessStatusCode followed by ^, so two items with codes X and
        /// Y give "X^Y^", and an empty collection gives "".
        /// </summary>
        private string IsProductAddedToBasket(ObservableCollection<AddToCartItem> cartListObject)
        {
            string statusFlag = "";
            foreach (var item in cartListObject)
            {
                statusFlag += (item.SuccessStatusCode + "^");
            }
            return statusFlag;
        }

        /// <summary>
        /// Declared async void, so its caller carries on at the first await; failures are handled
        /// only by the catch below.
        /// </summary>
        public override async void Prepare(AppOnlyDealsDetailNavigateViewModel navigationModel)
        {
            IsBusy = true;
            var promotionProductsListFromNavModel = navigationModel.PromotionProductsList;
            try
            {
                // Only the six listed fields are copied into new items; AddedToCart is not carried
                // over from the navigation model.
                var tempprodlist = promotionProductsListFromNavModel.Select(r => new PromotionProductItem()
                {
                    ProductBrand = r.ProductBrand,
                    ProductCode = r.ProductCode,
                    ProductDesc = r.ProductDesc,
                    ProductImageUrl = r.ProductImageUrl,
                    ProductName = r.ProductName,
                    ProductPrice = r.ProductPrice
                });
                PromotionItemsList = new ObservableCollection<PromotionProductItem>(tempprodlist);
                PromotionName = navigationModel.PromotionName;
                PromotionDescription = navigationModel.PromotionDescription;
                PromotionId = navigationModel.PromotionId;
                PromotionCorrelationId = navigationModel.PromotionCorrelationId;
                PromotionImageUrl = navigationModel.PromotionImageUrl;
                IsPromotionLoaded = navigationModel.IsPromotionLoaded;

                if (!string.IsNullOrEmpty(PromotionImageUrl))
                {
                    // Fetched only when a URL is present; otherwise the image data stays null.
                    PromotionCampaignImageData = await ImageDownloadHelper.DownloadImage(PromotionImageUrl, PromotionImageUrl, 1);
                }

                if (!string.IsNullOrEmpty(navigationModel.PromotionDisclaimerText))
                {
                    PromotionDisclaimerText = navigationModel.PromotionDisclaimerText;
                }
                else
                {
                    // Fixed fallback text used when the navigation model carries no disclaimer.
                    PromotionDisclaimerText = "This deal has been added to your ClubCard. Shop this deal in-store, or add to your online basket below.";
                }
                await RefreshViewAsync();

            }
            catch (Exception)
            {
                // Busy is cleared here because the refresh that would normally clear it was never
                // reached.
                IsBusy = false;
                ShowError("Technical error", "Please try again later.");
            }
        }

        public async Task RefreshViewAsync()
        {
            // A refresh is a 100 ms wait, the publish, then a further 1000 ms before busy is
            // cleared, so busy lasts at least 1.1 s after a refresh starts.
            await DelayActionAsync(100);
        }

        public async Task DelayActionAsync(int delay)
        {
            await Task.Delay(delay);
            // Subscribers receive this view model as the message sender.
            _messenger.Publish(new RefreshAppOnlyDealsDetailView(this));
            await Task.Delay(1000);
            IsBusy = false;
        }
    }
}
