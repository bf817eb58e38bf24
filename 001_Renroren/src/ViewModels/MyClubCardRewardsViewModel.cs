/*
 * Drives the loyalty rewards screen: cashback, per-category point balances, the points period and
 * a promotional banner. The constructor builds five list rows in a fixed order, and
 * AddPointsValueToList later writes balances into those rows by index 0 to 4. Start clears the
 * NavigateToClubCardScreen setting and shows the cached customer JSON. It then fetches fresh
 * details without a loading indicator and, for card holders only, downloads the banner. Row taps
 * are dispatched on the row's Title text to commands that either navigate to another view model or
 * open a link in the in-app web view.
 */
using MvvmCross.ViewModels;
using Renroren.Managers;
using Renroren.Models;
using MvvmCross.Commands;
using System.Reactive;
using System.Collections.Generic;
using Renroren.Exceptions;
using MvvmCross.Logging;
using Renroren.Models.AppOnlyDeals;
using System;
using System.Globalization;
using Renroren.Helpers;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Renroren.Models.ShoppingLists;
using MvvmCross.Plugin.Messenger;
using Renroren.Interfaces;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Essentials;
using Newtonsoft.Json;
using ModernHttpClient;
using System.Net.Http.Headers;
using System.Net.Http;
using Renroren.Enumerations;
using MvvmCross.Navigation;
using Renroren.Extensions;

namespace Renroren.ViewModels
{
    public class MyClubCardRewardsViewModel : BaseViewModel<object>
    {
        private readonly ICustomerManager _customerManager;
        readonly IWishListManager _wishListManager;
        IMvxMessenger _messenger;
        /// <summary>
        /// A plain public field with no change notification. DownloadPromotionalBannerImage sets
        /// it, and OpenPromotionalBannerCommand reads it when executed.
        /// </summary>
        public string PromotionalBannerWebViewUrl;
        /// <summary>
        /// Set to a fixed marker string each time customer data is applied; this class never reads
        /// it.
        /// </summary>
        public string CustomerDetailResponse;

        private readonly IMvxNavigationService _navigationService;
        
        MvxCommand<ClubcardRewardItems> _clubCardRewardsCommand;
        bool _pageAllowsClubCardInTopBar;
        IMvxCommand _partnerPointsCommand;
        IMvxCommand _clickPointsCommand;
        DateTime _pointsActivityFromDate;
        DateTime _pointsActivityToDate;
        int _pointsActivityTotal;
        decimal _amountSpentInAQuarter;
        decimal _cashback;
        string _cashbackValue;
        string _urlToBeOpened;
        int _renrorenPoints;
        int _partnerPoints;
        int _healthyPoints;
        int _doublePoints;
        int _pharmacyPoints;
        PromotionalBannerResponse _promotionalBannerResponse;
        ObservableCollection<ClubcardRewardItems> _clubCardRewardsList;
        bool _isDataLoaded;
        bool _isPointsActivityDataVisible;
        bool _isPromotionalBannerImageLoaded;
        IMvxCommand _renrorenPointsCommand;

        public MyClubCardRewardsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, ICustomerManager customerManager, IWishListManager wishListManager, IMvxMessenger messenger, IMvxNavigationService navigationService) 
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "My ClubCard Rewards";
            _customerManager = customerManager;
            _wishListManager = wishListManager;
            _messenger = messenger;

            PageAllowsClubCardInTopBar = true;
            ClubCardRewardsList = new ObservableCollection<ClubcardRewardItems>();
            // The point properties are still 0 when the constructor runs, so every row starts
            // showing "0" until AddPointsValueToList fills it in.
            ClubCardRewardsList.Add(new ClubcardRewardItems { Title = "Renroren points", SubText = "Points earned shopping at Renroren", Points = RenrorenPoints.ToString(), ArrowVisible = true});
            ClubCardRewardsList.Add(new ClubcardRewardItems { Title = "Partner points", SubText = "Earn more of our partners", Points = PartnerPoints.ToString(), ArrowVisible = true});
            ClubCardRewardsList.Add(new ClubcardRewardItems { Title = "Discovery Vitality", SubText = "Points earned on HealthyCare products", Points = HealthyPoints.ToString(), ArrowVisible = true });
            ClubCardRewardsList.Add(new ClubcardRewardItems { Title = "Double points", SubText = "Earn Double points after you spend R1000", Points = DoublePoints.ToString(), ArrowVisible = true });
            // The last row has no arrow and no matching case in OnClubCardRewardsListItemClick, so
            // tapping it does nothing.
            ClubCardRewardsList.Add(new ClubcardRewardItems { Title = "Pharmacy points", SubText = "Points earned at Renroren Pharmacies", Points = PharmacyPoints.ToString(), ArrowVisible = false});
            _navigationService = navigationService;
        }
        
        /// <summary>
        /// Built once and cached; each execution passes the tapped row to
        /// OnClubCardRewardsListItemClick.
        /// </summary>
        public MvxCommand<ClubcardRewardItems> ClubCardRewardsCommand => _clubCardRewardsCommand ?? (_clubCardRewardsCommand = new MvxCommand<ClubcardRewardItems>(OnClubCardRewardsListItemClick));
        
        public bool PageAllowsClubCardInTopBar
        {
            get => _pageAllowsClubCardInTopBar;
            set => SetProperty(ref _pageAllowsClubCardInTopBar, value);
        }

        /// <summary>
        /// Computed on every read from PageAllowsClubCardInTopBar and the base class's HasClubCard.
        /// </summary>
        public bool ShowClubCardInTopBar => PageAllowsClubCardInTopBar && HasClubCard;

        /// <summary>
        /// Matches the tapped row by exact Title text, so renaming a row in the constructor means
        /// changing the matching case here. The "Pharmacy points" row and any other title fall
        /// through with no action.
        /// </summary>
        async void OnClubCardRewardsListItemClick(ClubcardRewardItems clubcardRewardItem)
        {
            switch (clubcardRewardItem.Title)
            {
                case "Partner points":
                    PartnerPointsCommand.Execute();
                    break;
                case "Renroren points":
                    ClickPointsCommand.Execute();
                    break;
                case "Discovery Vitality":
                    // HealthyCarePointsCommand and DoubleCarePointsCommand create a new command on
                    // every access, so each tap builds one and executes it immediately.
                    HealthyCarePointsCommand.Execute();
                    break;
                case "Double points":
                    DoubleCarePointsCommand.Execute();
                    break;
            }
        }

        /// <summary>
        /// Cached on first use, like ClickPointsCommand and RenrorenPointsCommand;
        /// ClickPointsCommand and RenrorenPointsCommand open the same screen.
        /// </summary>
        public IMvxCommand PartnerPointsCommand => _partnerPointsCommand ?? (_partnerPointsCommand = new MvxCommand(() =>
        {
            _navigationService.Navigate<ViewModels.PartnerPointsViewModel>(); 
        }));

        public IMvxCommand ClickPointsCommand => _clickPointsCommand ?? (_clickPointsCommand = new MvxCommand(() =>
        {
            _navigationService.Navigate<ViewModels.PointsAndCashBackViewModel>();
        }));

        public DateTime PointsActivityFromDate
        {
            get => _pointsActivityFromDate;
            set
            {
                // PointsActivityPeriod depends on both dates, so each date setter raises its
                // change whenever that date changes.
                if (SetProperty(ref _pointsActivityFromDate, value))
                    RaisePropertyChanged(() => PointsActivityPeriod);
            }
        }

        public DateTime PointsActivityToDate
        {
            get => _pointsActivityToDate;
            set
            {
                if (SetProperty(ref _pointsActivityToDate, value))
                    RaisePropertyChanged(() => PointsActivityPeriod);
            }
        }

        /// <summary>
        /// Each date is converted with ToLocalTime, which treats a DateTime of Unspecified kind as
        /// UTC. It is formatted as "dd MMM yyyy" with the invariant culture so month names stay
        /// English. The two dates are joined by " - ", and the result ends with a trailing space.
        /// </summary>
        public string PointsActivityPeriod => $"{PointsActivityFromDate.ToLocalTime().ToString("dd MMM yyyy", CultureInfo.InvariantCulture)} - {PointsActivityToDate.ToLocalTime().ToString("dd MMM yyyy", CultureInfo.InvariantCulture)} ";

        public int PointsActivityTotal
        {
            get => _pointsActivityTotal;
            set => SetProperty(ref _pointsActivityTotal, value);
        }

        public decimal AmountSpentInAQuarter
        {
            get => _amountSpentInAQuarter;
            set => SetProperty(ref _amountSpentInAQuarter, value);
        }

        public override string AnalyticsPageTitle => "My ClubCard Rewards";
        public decimal Cashback
        {
            get => _cashback;
            set => SetProperty(ref _cashback, value);
        }

        public string CashbackValue
        {
            get => _cashbackValue;
            set => SetProperty(ref _cashbackValue, value);
        }

        public string UrlToBeOpened
        {
            get => _urlToBeOpened;
            set => SetProperty(ref _urlToBeOpened, value);
        }

        public int RenrorenPoints {
            get => _renrorenPoints;
            set => SetProperty(ref _renrorenPoints, value);
        }

        public int PartnerPoints {
            get => _partnerPoints;
            set => SetProperty(ref _partnerPoints, value);
        }

        public int HealthyPoints {
            get => _healthyPoints;
            set => SetProperty(ref _healthyPoints, value);
        }

        public int DoublePoints {
            get => _doublePoints;
            set => SetProperty(ref _doublePoints, value);
        }

        public int PharmacyPoints {
            get => _pharmacyPoints;
            set => SetProperty(ref _pharmacyPoints, value);
        }

        public PromotionalBannerResponse PromotionalBannerResponse
        {
            get => _promotionalBannerResponse;
            set => SetProperty(ref _promotionalBannerResponse, value);
        }

        public ObservableCollection<ClubcardRewardItems> ClubCardRewardsList
        {
            get => _clubCardRewardsList;
            set => SetProperty(ref _clubCardRewardsList, value);
        }

        public bool IsDataLoaded
        {
            get => _isDataLoaded;
            set => SetProperty(ref _isDataLoaded, value);
        }

        public bool IsPointsActivityDataVisible
        {
            get => _isPointsActivityDataVisible;
            set => SetProperty(ref _isPointsActivityDataVisible, value);
        }

        public bool IsPromotionalBannerImageLoaded
        {
            get => _isPromotionalBannerImageLoaded;
            set => SetProperty(ref _isPromotionalBannerImageLoaded, value);
        }

        public IMvxCommand RenrorenPointsCommand => _renrorenPointsCommand ?? (_renrorenPointsCommand = new MvxCommand(() =>
        {
            _navigationService.Navigate<ViewModels.PointsAndCashBackViewModel>();
        }));

        /// <summary>
        /// A new command is created on every read of this property.
        /// </summary>
        public IMvxCommand ViewClubCardCommand => new MvxCommand(ShowClubCardOrJoinClubCard);

        /// <summary>
        /// Card holders get the card screen without the shake flag; everyone else gets the join
        /// page in the web view.
        /// </summary>
        void ShowClubCardOrJoinClubCard()
        {
            if (HasClubCard)
                ShowClubCardNoShakeCommand.Execute();
            else
                OpenWebView("https://shop.example/clubCardPage?utm_medium=app&utm_source=app");
        }

        public override async void Start()
        {
            base.Start();
            // Cleared to an empty string every time the screen starts.
            _userSettings.NavigateToClubCardScreen = "";
            DisplayStoredData();
            // Passing false keeps the busy indicator off, so the cached data stays visible while
            // the fetch runs.
            await GetCustomerDetailsAsync(false);
            // HasClubCard is checked after the fetch, so it reflects whatever state that fetch
            // left behind.
            if (HasClubCard)
                await DownloadPromotionalBannerImage();
        }

        public override void Prepare(object parameter)
        {
        }

        /// <summary>
        /// Shows the last saved response immediately; nothing happens if the cached string is null,
        /// empty or whitespace.
        /// </summary>
        void DisplayStoredData()
        {
            if (!string.IsNullOrWhiteSpace(_userSettings.CustomerDetailsResponseString))
            {
                var customerDetails = JsonConvert.DeserializeObject<CustomerResponse>(_userSettings.CustomerDetailsResponseString);
                LoadViewWithCustomerResponseDataFromServer(customerDetails);
            }
        }

        /// <summary>
        /// Publishes a RefreshMyClubCardView message with this view model as the sender.
        /// Task.Delay(0) returns an already completed task, so the method finishes as soon as the
        /// publish returns.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            _messenger.Publish(new RefreshMyClubCardView(this));
            await Task.Delay(0);
        }

        async System.Threading.Tasks.Task GetCustomerDetailsAsync(bool showLoadingIndicator)
        {
            IsBusy = showLoadingIndicator;

            try
            {
                // The NotLoggedInException handler only sets x to 1; the logout and navigation run
                // afterwards in the switch, outside the inner try-catch.
                int x = 0;
                CustomerResponse customerResponse;
                try
                {
                    customerResponse = await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);
                    // The busy flag is cleared as soon as the response arrives, before the view is
                    // populated.
                    IsBusy = false;
                    // A null response leaves the cached values on screen.
                    if (customerResponse != null)
                        LoadViewWithCustomerResponseDataFromServer(customerResponse);
                }
                catch (NotLoggedInException)
                {
                    x = 1;
                }
                catch (NotConnectedException)
                {
                    IsBusy = false;
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    // An exception whose message contains this exact text gets the profile dialog
                    // via ShowError; every other unexpected exception opens the generic error
                    // screen.
                    if (ex.Message.Contains("Cannot find user with uid"))
                        ShowError("Profile Error", "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
                    else
                        showGenericError();
                }

                switch (x)
                {
                    case 1:
                        IsBusy = false;
                        await _authenticationManager.Logout().ConfigureAwait(false);
                        // The start screen is opened with a bundle holding the __CLEAR_STACK__ key
                        // with an empty value, after the logout has completed.
                        var bundle = new MvxBundle(new Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
                        await _navigationService.Navigate<ViewModels.StartViewModel>(bundle);
                        break;
                }
            }
            finally
            {
                // Runs on every path, so the busy flag always ends false whatever
                // showLoadingIndicator was.
                IsBusy = false;
            }
        }

        public async Task DownloadPromotionalBannerImage()
        {
            try
            {
                // Requests the first page of the banner whose id is "clubCard"; the id is passed
                // both inside the request and as a separate argument.
                int page = 1;
                var promotionalBannerRequest = new PromotionalBannerRequest();
                promotionalBannerRequest.BannerId = "clubCard";
                var promotionalBannerResponse = await _wishListManager.GetPromotionalBannerResponseAsync(promotionalBannerRequest, promotionalBannerRequest.BannerId, page);
                // A banner is accepted only when it has a non-blank image URL. Otherwise
                // IsPromotionalBannerImageLoaded is left as it was and PromotionalBannerWebViewUrl
                // keeps its previous value, possibly null.
                if (promotionalBannerResponse != null && !string.IsNullOrWhiteSpace(promotionalBannerResponse.BannerImageUrl))
                {
                    PromotionalBannerResponse = promotionalBannerResponse;
                    PromotionalBannerWebViewUrl = PromotionalBannerResponse.BannerWebViewLink;
                    IsPromotionalBannerImageLoaded = true;
                }

            }
            catch (NotConnectedException)
            {
                // Every failure just leaves the banner unshown; no error is displayed.
                return;
            }
            catch (Exception)
            {
                return;
            }
            finally
            {
                // Clears the busy flag even though this method never sets it.
                IsBusy = false;
            }
        }

        void LoadViewWithCustomerResponseDataFromServer(CustomerResponse customerDetails)
        {
            try
            {
                // IsDataLoaded becomes true before any parsing, so it stays true even if the
                // parsing below throws. Any exception here is swallowed by the empty catch, and
                // properties already assigned keep their new values.
                CustomerDetailResponse = "Contains Data";
                IsDataLoaded = true;
                CustomerResponse.CustomerAfricaCbrAccount cbrAccount = customerDetails?.LoyaltyDetails.CbrStatement?.AfricaCbrAccount;
                CustomerResponse.CustomerPointsStatement pointsStatement = customerDetails?.LoyaltyDetails.PointsStatement;
                // Starts at 0, so CashbackValue reads "R0" when the response has no cashback
                // account.
                int cashBackBalance=0;

                if (cbrAccount!=null)
                {
                    Cashback = cbrAccount.CbrBalance.ParseDecimal();
                    // The cast truncates toward zero: a balance of 123.75 becomes 123 and
                    // CashbackValue reads "R123", while Cashback keeps the full decimal.
                    cashBackBalance = (int)Cashback;
                }
                CashbackValue = "R" + cashBackBalance.ToString();
                if (pointsStatement!=null)
                {
                    PartnerPoints = pointsStatement.AfricaAccount.PartnerPoints.Balance.ParseInt();
                    CustomerResponse.PsPointList[] customerPoints  = pointsStatement.AfricaAccount?.PointsBuckets?.PointList;
                    if (customerPoints!=null)
                    {
                        // Buckets are matched by exact, case-sensitive name, and unmatched names
                        // are ignored. With duplicate names, the last one wins. The "Bonus Points"
                        // bucket feeds DoublePoints, which backs the "Double points" row.
                        foreach (var point in customerPoints)
                        {
                            if (point.Name.Equals("Renroren Points"))
                            {
                                RenrorenPoints = point.Value.ParseInt();
                            }
                            else if (point.Name.Equals("Healthy Care"))
                            {
                                HealthyPoints = point.Value.ParseInt();
                            }
                            else if (point.Name.Equals("Pharmacy Points"))
                            {
                                PharmacyPoints = point.Value.ParseInt();
                            }
                            else if (point.Name.Equals("Bonus Points"))
                            {
                                DoublePoints = point.Value.ParseInt();
                            }
                        }
                        // The rows are refreshed only when a bucket list exists. Without one, the
                        // rows keep their old strings even though PartnerPoints was updated above.
                        AddPointsValueToList();
                    }

                    IsPointsActivityDataVisible = true;
                    PointsActivityFromDate = pointsStatement.StartDate;
                    PointsActivityToDate = pointsStatement.EndDate;
                    // The total comes from the account's PointsBalance, not from summing the
                    // buckets.
                    PointsActivityTotal = pointsStatement.AfricaAccount.PointsBalance.ParseInt();
                    AmountSpentInAQuarter = pointsStatement.AfricaAccount.TotalSpent.ParseDecimal();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Reads the field when executed; if no banner has loaded, the link is null and OpenWebView
        /// does nothing.
        /// </summary>
        public IMvxCommand OpenPromotionalBannerCommand => new MvxCommand(() => OpenWebView(PromotionalBannerWebViewUrl));

        public IMvxCommand HealthyCarePointsCommand => new MvxCommand(() => OpenWebView("https://shop.example/mobileAppContent/partnerdiscoverypage?utm_medium=app&utm_source=app"));

        public IMvxCommand DoubleCarePointsCommand => new MvxCommand(() => OpenWebView("https://shop.example/mobileAppContent/partnerdoublepointpage?utm_medium=app&utm_source=app"));

        /// <summary>
        /// Ignores null or empty links. Otherwise it opens ShopOnlineViewModel with a tuple of the
        /// link and true.
        /// </summary>
        async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var bundle = new Tuple<string,bool>(webViewLink, true);
                await _navigationService.Navigate<ViewModels.ShopOnlineViewModel, Tuple<string,bool>>(bundle);
            }
        }
        

        /// <summary>
        /// The indexes must match the row order built in the constructor. Points raises change
        /// notification, so the bound rows update without replacing the collection.
        /// </summary>
        void AddPointsValueToList()
        {
            ClubCardRewardsList[0].Points = RenrorenPoints.ToString();
            ClubCardRewardsList[1].Points = PartnerPoints.ToString();
            ClubCardRewardsList[2].Points = HealthyPoints.ToString();
            ClubCardRewardsList[3].Points = DoublePoints.ToString();
            ClubCardRewardsList[4].Points = PharmacyPoints.ToString();
        }

        /// <summary>
        /// Passes six strings in this order to the error screen: title, two body lines, two phone
        /// lines and an empty final item.
        /// </summary>
        void showGenericError()
        {
            var title = "Error";
            var body = "Please try again later \n";
            var body1 = "or call us on \n\n";
            var phone = "0800 000 000";
            var phone2 = "+27 00 000 0000 (outside SA)";
            var prescriptionID = string.Empty;
            var bundle = new Tuple<string, string, string, string, string, string>(title, body, body1, phone, phone2, prescriptionID);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(bundle);
        }

    }
    /// <summary>
    /// One row of the rewards list. Title, SubText and ArrowVisible are plain auto-properties with
    /// no change notification, so after binding only a change to Points updates the row.
    /// </summary>
    public class ClubcardRewardItems : MvxNotifyPropertyChanged
    {
        public string Title { get; set; }

        public string SubText { get; set; }

        public bool ArrowVisible { get; set; }

        string _points;
        public string Points
        {
            get => _points;
            set => SetProperty(ref _points, value);
        }

    }
}
