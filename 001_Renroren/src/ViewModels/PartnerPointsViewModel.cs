/*
 * Loads and shows a customer's partner loyalty points, their statement period and balance, and an
 * optional promotional banner. Start first awaits the customer-details load and then the banner
 * request, one after the other. Each load catches its own errors, so the view learns of success
 * only through flags such as IsCustomerDataLoaded, IsPointsActivityDataVisible and
 * IsPromotionalBannerImageLoaded. A not-logged-in result logs the user out and opens the start
 * screen with the navigation stack cleared. Banner, partner and club-card links all go through
 * OpenWebView, which opens the in-app shop web view.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.ShoppingLists;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
   
    public class PartnerPointsViewModel : BaseViewModel<object>
    {
        private readonly ICustomerManager _customerManager;
        private readonly IWishListManager _wishListManager;
        /// <summary>
        /// Public field, not a property, so setting it raises no change notification; it is set to
        /// a fixed marker string once customer details reach the mapping method.
        /// </summary>
        public string CustomerDetailResponse;
        /// <summary>
        /// Filled only when a banner with a non-blank image URL loads; until then the banner
        /// command does nothing because OpenWebView ignores null or empty links.
        /// </summary>
        public string PromotionalBannerWebViewUrl;
        private bool _pageAllowsClubCardInTopBar;
        private ObservableCollection<PartnerPoints> _partnerPoints;
        private readonly IMvxNavigationService _navigationService;
        private PromotionalBannerResponse _promotionalBannerResponse;
        private bool _isPromotionalBannerImageLoaded;
        private bool _isCustomerDataLoaded;
        private DateTime _pointsActivityFromDate;
        /// <summary>
        /// Stays false until a partner point list is present in the customer response.
        /// </summary>
        private bool _isPointsActivityDataVisible = false;
        private DateTime _pointsActivityToDate;
        private int _pointsActivityTotal;
        /// <summary>
        /// Text form of the balance for binding; it becomes "0" when the response has no partner
        /// list.
        /// </summary>
        private string _pointsActivityTotalValue;
        /// <summary>
        /// Backing field for the lazily built PartnerWebPageCommand, so the command is created only
        /// once.
        /// </summary>
        private MvxCommand<string> _partnerWebPageCommand;

        public PartnerPointsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
            ICustomerManager customerManager,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager, IWishListManager wishListManager,IMvxNavigationService navigationService) :
            base(logProvider, userSettings,  eventLogger, authenticationManager, navigationService) 
        {
            Heading = "Partner points";
            _customerManager = customerManager;
     
            _wishListManager = wishListManager;

            // Set in the constructor; ShowClubCardInTopBar combines it with HasClubCard from the
            // base class.
            PageAllowsClubCardInTopBar = true;

            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Partner Points";

        public bool PageAllowsClubCardInTopBar
        {
            get { return _pageAllowsClubCardInTopBar; }
            set { SetProperty(ref _pageAllowsClubCardInTopBar, value); }
        }

        public IMvxCommand OpenPromotionalBannerCommand
        {
            get
            {
                // A new command is built on every read, and the banner URL is read when the
                // command runs, not when it is built, so a banner that loads later is still
                // opened.
                return new MvxCommand(() =>
                {
                    OpenWebView(PromotionalBannerWebViewUrl);
                });
            }
        }

        public IMvxCommand ViewClubCardCommand
        {
            get
            {
                return new MvxCommand(ShowClubCardOrJoinClubCard);
            }
        }

        /// <summary>
        /// Card holders see their card through the base class's ShowClubCardNoShakeCommand;
        /// everyone else is sent to the club card web page in the in-app web view.
        /// </summary>
        private void ShowClubCardOrJoinClubCard()
        {
            if (HasClubCard)
            {
                ShowClubCardNoShakeCommand.Execute();
            }
            else
            {
                OpenWebView("https://shop.example/clubCardPage?utm_medium=app&utm_source=app");
            }
        }

        public override void Prepare(object parameter)
        {
          
        }


        /// <summary>
        /// Being async void, callers cannot await it or catch its errors. A null or empty link is
        /// ignored; otherwise the link and true are passed as a tuple to the shop web view model.
        /// </summary>
        private async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var urlView = new Tuple<string, bool>(webViewLink, true);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(urlView);
            }
        }

        /// <summary>
        /// Computed on each read from the page flag and HasClubCard, so it holds no state of its
        /// own.
        /// </summary>
        public bool ShowClubCardInTopBar
        {
            get { return PageAllowsClubCardInTopBar && HasClubCard; }
        }

        public ObservableCollection<PartnerPoints> PartnerPoints
        {
            get { return _partnerPoints; }
            set
            {
                SetProperty(ref _partnerPoints, value);
            }
        }

        public PromotionalBannerResponse PromotionalBannerResponse
        {
            get
            {
                return _promotionalBannerResponse;
            }
            set
            {
                SetProperty(ref _promotionalBannerResponse, value);
            }
        }

        public bool IsPromotionalBannerImageLoaded
        {
            get { return _isPromotionalBannerImageLoaded; }
            set
            {
                SetProperty(ref _isPromotionalBannerImageLoaded, value);
            }
        }

        public bool IsCustomerDataLoaded
        {
            get { return _isCustomerDataLoaded; }
            set
            {
                SetProperty(ref _isCustomerDataLoaded, value);
            }
        }

        public DateTime PointsActivityFromDate
        {
            get { return _pointsActivityFromDate; }
            set
            {
                // SetProperty returns true only when the value really changed, so the derived
                // period text is re-raised only then.
                if (this.SetProperty(ref _pointsActivityFromDate, value))
                {
                    RaisePropertyChanged(() => PointsActivityPeriod);
                }
            }
        }

        public bool IsPointsActivityDataVisible
        {
            get { return _isPointsActivityDataVisible; }
            set { SetProperty(ref _isPointsActivityDataVisible, value); }
        }

        public DateTime PointsActivityToDate
        {
            get { return _pointsActivityToDate; }
            set
            {
                if (this.SetProperty(ref _pointsActivityToDate, value))
                {

                    RaisePropertyChanged(() => PointsActivityPeriod);
                }
            }
        }

        public string PointsActivityPeriod
        {
            // Each date goes through ToLocalTime, which treats a DateTime of Unspecified kind as
            // UTC, and is then formatted with the invariant culture, giving text in the form "dd
            // MMM yyyy - dd MMM yyyy " with English month abbreviations and a trailing space.
            get { return PointsActivityFromDate.ToLocalTime().ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " - " + PointsActivityToDate.ToLocalTime().ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " "; }
        }

        public int PointsActivityTotal
        {
            get { return _pointsActivityTotal; }
            set
            {
                SetProperty(ref _pointsActivityTotal, value);
            }
        }
        public string PointsActivityTotalValue
        {
            get { return _pointsActivityTotalValue; }
            set
            {
                SetProperty(ref _pointsActivityTotalValue, value);
            }
        }

        /// <summary>
        /// Built once on first read and then reused; the bound partner web page URL arrives as the
        /// command parameter and goes to OpenWebView.
        /// </summary>
        public MvxCommand<string> PartnerWebPageCommand => _partnerWebPageCommand ?? (_partnerWebPageCommand = new MvxCommand<string>(OpenWebView));

        /// <summary>
        /// Async void override: the banner request starts only after the points load finishes.
        /// Because of ConfigureAwait(false), the code after each await may run off the UI thread,
        /// including the property setters in the banner load.
        /// </summary>
        public override async void Start()
        {
            base.Start();
            await GetPartnerPointsAsync().ConfigureAwait(false);
            await DownloadPromotionalBannerImage().ConfigureAwait(false);
        }

        /// <summary>
        /// Maps a customer response into the bindable properties. Any exception stops the mapping,
        /// and properties set before the failing step keep their new values.
        /// </summary>
        private void LoadViewWithCustomerResponseDataFromServer(CustomerResponse customerDetails)
        {
            try
            {
                CustomerDetailResponse = "Contains Data";
                // Stores the customer id in user settings for the rest of the app; a null response
                // stores null.
                _userSettings.HybrisId = customerDetails?.CustomerId;

                // The null-conditional chain gives null if any link is missing; then only the "0"
                // total is set below.
                var partnerList = customerDetails?.LoyaltyDetails?.PointsStatement?.AfricaAccount?.PartnerPoints?.PointList;
                // Only the first access is null-conditional: a response with a null LoyaltyDetails
                // throws here, and the catch below ends the mapping.
                var customerPointsStatement = customerDetails?.LoyaltyDetails.PointsStatement;
                var actPointstotal = 0;

                if (partnerList != null)
                {
                    // Replaces the whole collection rather than editing it, so SetProperty raises
                    // a single change for the list binding.
                    this.PartnerPoints = new ObservableCollection<Models.PartnerPoints>(partnerList.Select(p => new Models.PartnerPoints
                    {
                        Name = p.Name,
                        Value = p.Value.ParseInt(),
                        PartnerWebPageUrl = p.PartnerWebPageUrl,
                        PartnerLogoImageUrl = p.PartnerLogoImageUrl,
                    }));

                    // A non-null partner list implies that PointsStatement and AfricaAccount are
                    // non-null, so these reads are guarded by the check above.
                    PointsActivityFromDate = customerPointsStatement.StartDate;
                    PointsActivityToDate = customerPointsStatement.EndDate;
                    // The balance comes from the same partner-points node as the list, parsed with
                    // the ParseInt extension.
                    PointsActivityTotal = customerPointsStatement.AfricaAccount.PartnerPoints.Balance.ParseInt();
                    actPointstotal = PointsActivityTotal;

                    // Both flags are raised only on this success path and are never reset here.
                    IsCustomerDataLoaded = true;
                    IsPointsActivityDataVisible = true;
                }

                // With no partner list this gives "0"; with a parsed balance of 1250 it gives
                // "1250".
                PointsActivityTotalValue = actPointstotal.ToString();

            }
            catch (Exception ex)
            {
                // The exception is only written to the console; nothing is shown to the user.
                Console.WriteLine(ex.Message);
            }

        }


        /// <summary>
        /// Fetches customer details and chooses the outcome: map the data, stay silent when
        /// offline, show an error dialog, or log out.
        /// </summary>
        private async Task GetPartnerPointsAsync()
        {
            // Set to false, not true, so this load shows no busy indicator.
            IsBusy = false;

            try
            {
                // 0 means no action after the inner try; 1 means the user is not logged in, and
                // logout and navigation happen after the exception handling is done.
                int errorViewcontrol = 0;

                try
                {
                    var customerDetails = await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);
                    if (customerDetails != null)
                    {
                        LoadViewWithCustomerResponseDataFromServer(customerDetails);

                    }

                }
                catch (NotLoggedInException)
                {
                    errorViewcontrol = 1;
                }
                catch (NotConnectedException)
                {
                    // not important enough to show message
                }
                catch (Exception ex)
                {
                    // An exception whose message contains this text gets the profile dialog
                    // telling the user to sign in again; any other unexpected failure opens the
                    // generic error screen.
                    if (ex.Message.Contains("Cannot find user with uid"))
                    {
                        ShowError(
                            "Profile Error",
                            "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
                    }
                    else
                    {
                        showGenericError();
                    }
                }

                // Only value 1 leads to any action; 0 falls through to the finally block.
                switch (errorViewcontrol)
                {
                    case 1:
                        IsBusy = false;
                        await _authenticationManager.Logout().ConfigureAwait(false);
                        // The bundle carries the "__CLEAR_STACK__" key with an empty value, passed
                        // to the start view model as presentation data.
                        var bundle = new MvxBundle(new Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                        await _navigationService.Navigate<StartViewModel>(bundle);
                        break;
                }

            }
            finally
            {
                // Runs on every path, including after logout navigation, so IsBusy always ends
                // false.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Requests the club card banner. The response is used only if it has a non-blank image
        /// URL; every exception is swallowed without a message.
        /// </summary>
        public async Task DownloadPromotionalBannerImage()
        {
            try
            {
                var bannerId = 1;
                var promotionalBanner = new PromotionalBannerRequest
                {
                    BannerId = "clubCard"
                };

                // The request, its BannerId and bannerId are all passed to the wish-list manager;
                // with no ConfigureAwait here, the code after this await follows the context of
                // the caller.
                var promotionalBannerResponse = await _wishListManager.GetPromotionalBannerResponseAsync(promotionalBanner, promotionalBanner.BannerId, bannerId);

                // A null response or a blank image URL leaves the banner fields and the loaded
                // flag unchanged.
                if (promotionalBannerResponse != null && !string.IsNullOrWhiteSpace(promotionalBannerResponse.BannerImageUrl))
                {
                    PromotionalBannerResponse = promotionalBannerResponse;
                    // Stored alongside the response so OpenPromotionalBannerCommand can open it
                    // later.
                    PromotionalBannerWebViewUrl = promotionalBannerResponse.BannerWebViewLink;
                    IsPromotionalBannerImageLoaded = true;
                }
            }
            catch (NotConnectedException)
            {
                //not show err msg
            }
            catch (Exception)
            { }
            finally
            {
                // Clears IsBusy whether the banner loaded, failed or was skipped.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Opens the generic error screen, passing six strings as one tuple: title, message,
        /// call-us text, two contact numbers, and an empty sixth item. The navigation call is not
        /// awaited.
        /// </summary>
        private void showGenericError()
        {
            const string title = "Error", errorText = "Please try again later \n",
                   errorCallUsForAssistance = "or call us on \n\n", tollFreeNumber = "0800 000 000",
                   outSideSaContactNumber = "+27 00 000 0000 (outside SA)",
            blankNumber = "";
            var errorTextMessage = new Tuple<string, string, string, string, string, string>(title, errorText, errorCallUsForAssistance, tollFreeNumber, outSideSaContactNumber, blankNumber);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(errorTextMessage);
        }

    }
}
