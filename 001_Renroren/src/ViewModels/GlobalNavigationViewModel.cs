/*
 * Backs the app's tabbed shell and loads the signed-in customer's profile into user settings when
 * the shell starts. Prepare receives a tuple holding the starting-tab flag and a presentation
 * bundle. Start copies the stored credentials into bindable properties, then starts the
 * customer-details request without awaiting it. When a refresh token exists, the response is
 * cached as JSON, and club card, points and cashback values are derived from it into settings. A
 * not-logged-in failure logs out, closes this view model and returns to the start screen. The
 * lazily built tab commands each navigate to one tab's view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Extensions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Item1 of the tuple parameter is the start-tab flag and Item2 is the presentation bundle,
    /// both read in Prepare.
    /// </summary>
    public class GlobalNavigationViewModel : BaseViewModel<Tuple<bool,MvxBundle>>
    {
        private readonly ICustomerManager _customerManager;
        private readonly IPharmacyManager _pharmacyManager;
        private readonly IMvxMessenger _messenger;
        private readonly IWishListManager _wishListManager;
        private readonly IPushNotificationManager _pushNotificationManager;
        private readonly IMvxLogProvider _logProvider;
        /// <summary>
        /// Set to true only on the not-logged-in path of GetCustomerDetailsAsync.
        /// </summary>
        public bool LoadError = false;
        /// <summary>
        /// Holds the bundle from Prepare until a not-logged-in failure replaces it with the
        /// clear-stack bundle used to navigate to the start screen.
        /// </summary>
        public MvxBundle presentationBundle;
        private readonly IMvxNavigationService _navigationService;

        public GlobalNavigationViewModel(IMvxLogProvider logProvider, ICustomerManager customerManager,
            IEventLogger eventLogger, IAuthenticationManager authenticationManager, IPharmacyManager pharmacyManager,
            IMvxMessenger messenger, IUserSettings userSettings, IWishListManager wishListManager,IPushNotificationManager pushNotificationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            // Building the command before the fields are assigned works because
            // SetupViewModelsForTabs reads _navigationService only when the command runs, after
            // construction.
            ShowInitialViewModelCommand = new MvxAsyncCommand(SetupViewModelsForTabs);
            _logProvider = logProvider;
            _customerManager = customerManager;
           
            _pharmacyManager = pharmacyManager;
            _messenger = messenger;           
            _wishListManager = wishListManager;
            _pushNotificationManager = pushNotificationManager;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Global Navigation";

        public MvxAsyncCommand ShowInitialViewModelCommand { get; }

        public HomeViewModel HomeViewModel { get; private set; }
        public MyClubCardRewardsViewModel MyClubCardRewardsViewModel { get; private set; }
        public PharmacyMenuViewModel PharmacyMenuViewModel { get; private set; }
        public ShopMenuViewModel ShopMenuViewModel { get; private set; }
        public MoreMenuViewModel MoreMenuViewModel { get; private set; }

        /// <summary>
        /// All five navigations are started before any is awaited, so they run concurrently. The
        /// task completes once every navigation has finished, and if one faults the await rethrows
        /// its exception.
        /// </summary>
        private async Task SetupViewModelsForTabs()
        {
            var tasks = new List<Task>
            {
                 _navigationService.Navigate<HomeViewModel>(),
                 _navigationService.Navigate<MyClubCardRewardsViewModel>(),
                 _navigationService.Navigate<PharmacyMenuViewModel>(),
                 _navigationService.Navigate<ShopMenuViewModel>(),
                 _navigationService.Navigate<MoreMenuViewModel>()
            };

            await Task.WhenAll(tasks);
        }

        private bool _isDataLoaded = false;
        private string _userLoginId;
        private string _password;
        private bool _startOnMyRenrorenTab;
        /// <summary>
        /// Runs before Start. A null parameter throws on the Item1 access.
        /// </summary>
        public override void Prepare(Tuple<bool,MvxBundle> parameter)
        {
            StartOnMyRenrorenTab = parameter.Item1;
            presentationBundle = parameter.Item2;
        }

        /// <summary>
        /// GetCustomerDetailsAsync is not awaited, so Start returns while the request is in flight.
        /// The join-card prompt stays hidden until the response sets it from HasClubCard.
        /// </summary>
        public override void Start()
        {
            UserLoginId = _userSettings.Username;
            Password = _userSettings.Password;

            base.Start();
            HideJoinClubcard = true;
            GetCustomerDetailsAsync().ConfigureAwait(false);
        }
        private async Task GetCustomerDetailsAsync()
        {
            // With no refresh token, the request is skipped and IsBusy is left untouched.
            if (!string.IsNullOrEmpty(_userSettings.RefreshTokenSecure))
            {
                IsBusy = true;
                try
                {
                    var customerDetails = await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);
                    // Assigned before the null check, so a null response clears the stored
                    // customer id.
                    _userSettings.HybrisId = customerDetails?.CustomerId;
                    if (customerDetails != null)
                    {
                        _userSettings.CustomerDetailsResponseString = JsonConvert.SerializeObject(customerDetails);
                        LoadViewWithCustomerResponseDataFromServer(customerDetails);
                    }
                }
                catch (NotConnectedException)
                {
                    ShowNotConnectedWarning();
                }
                catch (NotLoggedInException)
                {
                    // The order matters: log out, close this view model, then navigate to the
                    // start screen with a bundle that is also kept in presentationBundle.
                    await _authenticationManager.Logout().ConfigureAwait(false);
                    await _navigationService.Close(this);
                    LoadError = true;
                    presentationBundle = new MvxBundle(new Dictionary<string, string> { { "__CLEAR_STACK__", string.Empty } });
                    await _navigationService.Navigate<StartViewModel>(presentationBundle);
                }
                catch (Exception)
                {
                }
                finally
                {
                    // Runs on every exit from the try, including the catch paths, so the busy
                    // indicator is always cleared.
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Copies names and email, then derives club card state, card type, points, cashback and
        /// the double-points message, writing each into user settings.
        /// </summary>
        private void LoadViewWithCustomerResponseDataFromServer(CustomerResponse customerDetails)
        {
            _userSettings.FirstName = customerDetails.FirstName;
            _userSettings.LastName = customerDetails.LastName;
            _userSettings.EverlyticEmailAddress = customerDetails.EmailAddress;
            _userSettings.EmailAddress = customerDetails.EmailAddress;

            // True only when loyalty details exist and carry a non-empty card number. A missing
            // LoyaltyDetails gives false.
            HasClubCard = !string.IsNullOrEmpty(customerDetails.LoyaltyDetails?.ClubCardNumber);
            HideJoinClubcard = HasClubCard;

            _userSettings.HasClubCard = HasClubCard;
            // The barcode is cleared when there is no card, so a stale image is not kept.
            _userSettings.ClubCardBarcode = HasClubCard ? customerDetails.BarCodeClubCardImage : null;
            _userSettings.FullName = customerDetails.FirstName + " " + customerDetails.LastName;
            // The same derived card type is written to both the real and virtual card-type
            // settings.
            ClubCardType = ClubCardHelper.GetCardType(HasClubCard, customerDetails.SegmentDetails);
            _userSettings.ClubCardType = ClubCardType;
            _userSettings.VirtualClubCardType = ClubCardType;

            var customerLoyaltyDetails = customerDetails.LoyaltyDetails;
            if (customerLoyaltyDetails != null)
            {
                var psStatement = customerLoyaltyDetails.PointsStatement?.AfricaAccount;
                // Falls back to "0" when the statement or its account is missing.
                var points = psStatement?.PointsBalance ?? "0";
                _userSettings.ClubCardPoints = points.ParseInt();
                var equivalentCashback = customerLoyaltyDetails.CbrStatement?.AfricaCbrAccount?.CbrBalance ?? "0";
                _userSettings.CashbackRewardsCashback = equivalentCashback.ParseDecimal();
                // Cashback equals points divided by 10 in decimal. For example, 250 points give
                // 25.0 and 7 points give 0.7.
                var cashbackValueAsPerPointBalance = (decimal)_userSettings.ClubCardPoints / 10m;
                // The date is null when PointsStatement is null; otherwise it is the day after the
                // statement end. Both settings are written only when the date exists, so otherwise
                // they keep their earlier values.
                var endDate = customerLoyaltyDetails.PointsStatement?.EndDate.AddDays(1);
                if (endDate.HasValue)
                {
                    _userSettings.EquivalentCashbackAvailableOn = endDate;
                    _userSettings.CashbackRewardsEquivalentCashback = cashbackValueAsPerPointBalance;
                }

                if (HasClubCard)
                {
                    // Takes the value of the first bucket with the matching name. Any missing link
                    // in the chain gives 0.
                    var pointsDoublingBonus = psStatement?.PointsBuckets?.PointList?.FirstOrDefault(p => p.Name == "Renroren Points")?.Value.ParseInt() ?? 0;
                    // The threshold is 200. A bonus of 150 gives "Only 50 points to go…", 199
                    // gives the singular "1 point", and 200 or more gives the achieved message.
                    var pointsToGo = 200 - pointsDoublingBonus;
                    string doublePointsMessage;
                    if (pointsToGo <= 0)
                    {
                        doublePointsMessage = "Double Points bonus achieved";
                    }
                    else
                    {
                        var plural = pointsToGo == 1 ? string.Empty : "s";
                        doublePointsMessage = $"Only {pointsToGo} point{plural} to go before you can start earning double points";
                    }

                    _userSettings.DoublePointsMessage = doublePointsMessage;
                }
                else
                {
                    // HasClubCard is false here, so the join prompt is shown. DoublePointsMessage
                    // is not written, so it keeps its earlier value.
                    HideJoinClubcard = HasClubCard;
                }
            }
        }

        public bool IsDataLoaded
        {
            get => _isDataLoaded;
            set => SetProperty(ref _isDataLoaded, value);
        }

        public string UserLoginId
        {
            get => _userLoginId;
            set => SetProperty(ref _userLoginId, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        /// <summary>
        /// Set from Item1 of the Prepare parameter.
        /// </summary>
        public bool StartOnMyRenrorenTab
        {
            get => _startOnMyRenrorenTab;
            set => SetProperty(ref _startOnMyRenrorenTab, value);
        }

        private IMvxCommand _showHomeCommand;
        /// <summary>
        /// Each tab command is created on first read and reused after that. The navigation task it
        /// starts is not awaited.
        /// </summary>
        public IMvxCommand ShowHomeCommand => _showHomeCommand ?? (_showHomeCommand = new MvxCommand(() => _navigationService.Navigate<HomeViewModel>()));

        private IMvxCommand _myClubCardRewardsViewCommand;
        public IMvxCommand MyClubCardRewardsViewCommand => _myClubCardRewardsViewCommand ?? (_myClubCardRewardsViewCommand = new MvxCommand(() => _navigationService.Navigate<MyClubCardRewardsViewModel>()));

        private IMvxCommand _showMoreMenuCommand;
        public IMvxCommand ShowMoreMenuCommand => _showMoreMenuCommand ?? (_showMoreMenuCommand = new MvxCommand(() => _navigationService.Navigate<MoreMenuViewModel>()));

        private IMvxCommand _showShopMenuCommand;
        public IMvxCommand ShowShopMenuCommand => _showShopMenuCommand ?? (_showShopMenuCommand = new MvxCommand(() => _navigationService.Navigate<ShopMenuViewModel>()));

        private IMvxCommand _showPharmacyMenuCommand;
        public IMvxCommand ShowPharmacyMenuCommand => _showPharmacyMenuCommand ?? (_showPharmacyMenuCommand = new MvxCommand(() => _navigationService.Navigate<PharmacyMenuViewModel>()));
    }
}
