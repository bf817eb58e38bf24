/*
 * Drives the home screen: it exposes commands that open the app's feature pages, and it loads the
 * signed-in customer's profile, pharmacy registration status and push-notification inbox. On Start
 * it first shows customer data from a JSON copy kept in user settings, then refreshes that data
 * from the customer manager, saves it back to settings and copies the values into bindable
 * properties. The pharmacy commands branch on the registration status stored in settings; when it
 * is unknown they fetch it first and then run themselves again. Loading customer data also
 * registers the device for push messages when no subscription ID is stored yet, and it merges the
 * fetched notification history into a local message store to count unread items. The
 * customerResponse field and the settings object are the state these paths share; a
 * NotLoggedInException in the customer, patient or terms calls logs the user out and restarts at
 * StartViewModel with the navigation stack cleared.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Localization;
using MvvmCross.ViewModels;
using Renroren.Helpers;
using Renroren.Enumerations;
using Renroren.Models;
using Renroren.Managers;
using Renroren.Interfaces;
using Renroren.Exceptions;
using Renroren.ViewModels.BabyClub;
using Renroren.ViewModels.DonateCashback;
using Renroren.ViewModels.BillPayments;
using Plugin.Settings;
using Newtonsoft.Json;
using Akavache;
using Xamarin.Essentials;
using Renroren.Models.Authentication;
using Renroren.Models.PushNotifications;
using Renroren.Models.AppOnlyDeals;
using Renroren.Models.ShoppingLists;
namespace Renroren.ViewModels
{
    /// <summary>
    /// The type argument is object, but Prepare ignores its parameter, so this view model receives
    /// no navigation input. Its work starts in Start.
    /// </summary>
    public class HomeViewModel : BaseViewModel<object>
    {

        private readonly ICustomerManager _customerManager;
        private readonly IPharmacyManager _pharmacyManager;
        private readonly IMvxMessenger _messenger;
        private readonly IWishListManager _wishListManager;
        /// <summary>
        /// This is the latest customer profile. It is set either by deserializing the cached JSON
        /// in user settings or by the server call in GetCustomerDetailAsync.
        /// LoadViewWithCustomerResponseDataFromServer, StoreDataInUserSettings and
        /// CheckApplicationVersion read it, and each assumes it is already set.
        /// </summary>
        private CustomerResponse customerResponse;
        private readonly IPushNotificationManager _pushNotificationManager;
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// The navigation service goes to the base class and is also kept in a local field, which
        /// the commands below use.
        /// </summary>
        public HomeViewModel(
            IMvxLogProvider logProvider,
            ICustomerManager customerManager,
            IAuthenticationManager authenticationManager,
            IUserSettings userSettings,
            IPharmacyManager pharmacyManager,
            IMvxMessenger messenger,
            IEventLogger eventLogger,
            IWishListManager wishListManager,
            IPushNotificationManager pushNotificationManager,
            IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _customerManager = customerManager;
            _pharmacyManager = pharmacyManager;
            _messenger = messenger;
            _wishListManager = wishListManager;
            _pushNotificationManager = pushNotificationManager;
            _navigationService = navigationService;
            // This is set at construction, so the club card top-bar flag is already true before
            // the view binds to it.
            PageAllowsClubCardInTopBar = true;
        }

        private IMvxCommand _clubCardRewardsCommand;

        public IMvxCommand ClubCardRewardsCommand
        {
            get
            {
                // The command is created on first read and cached in the backing field, so the
                // view always binds to the same instance. The command commands that follow use the
                // same pattern.
                return _clubCardRewardsCommand ?? (_clubCardRewardsCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<MyClubCardRewardsViewModel>();
                }));
            }
        }

        private IMvxCommand _earnClubCardPointsCommand;

        public IMvxCommand EarnClubCardPointsCommand
        {
            get
            {
                return _earnClubCardPointsCommand ?? (_earnClubCardPointsCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<PartnerPointsViewModel>();
                }));
            }
        }

        private IMvxCommand _appOnlyDealsCommand;

        public IMvxCommand AppOnlyDealsCommand
        {
            get
            {
                return _appOnlyDealsCommand ?? (_appOnlyDealsCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<AppOnlyDealsViewModel>();
                }));
            }
        }

        private IMvxCommand _billAndPrepaidServiceCommand;

        public IMvxCommand BillAndPrepaidServiceCommand
        {
            get
            {
                return _billAndPrepaidServiceCommand ?? (_billAndPrepaidServiceCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<BillPaymentsHomePageViewModel>();
                }));
            }
        }

        private IMvxCommand _donateCashbackServiceCommand;

        public IMvxCommand DonateCashbackServiceCommand
        {
            get
            {
                return _donateCashbackServiceCommand ?? (_donateCashbackServiceCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<DonateCashbackHomePageViewModel>();
                }));
            }
        }

        private IMvxCommand _babyClubServiceCommand;

        public IMvxCommand BabyClubServiceCommand
        {
            get
            {
                return _babyClubServiceCommand ?? (_babyClubServiceCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<OptInHomePageViewModel>();
                }));
            }
        }

        private IMvxCommand _messageInboxCommand;

        public IMvxCommand MessageInboxCommand
        {
            get
            {
                return _messageInboxCommand ?? (_messageInboxCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<MessageInboxViewModel>();
                }));
            }
        }

        private IMvxCommand _submitScriptCommand;

        public IMvxCommand SubmitScriptCommand
        {
            get
            {
                // This lambda is async but runs as a fire-and-forget handler, because MvxCommand
                // takes an Action. Callers therefore cannot await the navigation it starts.
                return _submitScriptCommand ?? (_submitScriptCommand = new MvxCommand(async () =>
                {
                    // The status read here is the value that GetPatientDetailsAsync last stored.
                    // Until that call succeeds, the status stays Unknown and this first case is
                    // taken.
                    switch (_userSettings.PharmacyRegistrationStatus)
                    {
                        case PharmacyRegistrationStatus.Unknown:
                            // The command passes itself as the callback. Once the status is
                            // fetched and stored, it runs again and takes one of the other
                            // branches. If the fetch still yields Unknown, GetPatientDetailsAsync
                            // shows the pharmacy error page instead of calling back, so the
                            // command does not loop.
                            await GetPatientDetailsAsync(SubmitScriptCommand, false);
                            break;
                        case PharmacyRegistrationStatus.NotRegistered:
                            // The tuple's second flag is true here and false in
                            // OrderRepeatCommand. That flag is the only thing that tells the
                            // registration page which of the two commands sent the user.
                            await _navigationService.Navigate<RegisterMedicalProfileViewModel, Tuple<bool, bool>>(
                                new Tuple<bool, bool>(false, true));
                            break;
                        case PharmacyRegistrationStatus.RegisteredButNotValidated:
                        case PharmacyRegistrationStatus.RegisteredAndValidated:
                            // Unlike OrderRepeatCommand, this command lets an unvalidated
                            // registration submit a script; it does not show the
                            // validation-pending page.
                            await _navigationService.Navigate<SubmitScriptViewModel, bool>(false);
                            break;
                    }
                }));
            }
        }

        private IMvxCommand _orderRepeatCommand;

        public IMvxCommand OrderRepeatCommand
        {
            get
            {
                // This follows the same status switch as SubmitScriptCommand. The difference is
                // that an unvalidated registration is blocked here and gets the pending-validation
                // message.
                return _orderRepeatCommand ?? (_orderRepeatCommand = new MvxCommand(async () =>
                {
                    switch (_userSettings.PharmacyRegistrationStatus)
                    {
                        case PharmacyRegistrationStatus.Unknown:
                            // This is the same self-callback as in SubmitScriptCommand: once
                            // GetPatientDetailsAsync stores a known status, the command runs again
                            // and follows the new branch.
                            await GetPatientDetailsAsync(OrderRepeatCommand, false);
                            break;
                        case PharmacyRegistrationStatus.NotRegistered:
                            await _navigationService.Navigate<RegisterMedicalProfileViewModel, Tuple<bool, bool>>(
                                new Tuple<bool, bool>(false, false));
                            break;
                        case PharmacyRegistrationStatus.RegisteredButNotValidated:
                            // This branch opens a modal page built from fixed strings.
                            // YourScriptsViewModel is reached only when the registration is
                            // validated.
                            showValidationPendingAlertMessage();
                            break;
                        case PharmacyRegistrationStatus.RegisteredAndValidated:
                            await _navigationService.Navigate<YourScriptsViewModel>();
                            break;
                    }
                }));
            }
        }


        public IMvxCommand ShopOnlineCommand
        {
            get
            {
                // Unlike the cached commands above, this one is built again on every property
                // read.
                return new MvxCommand(() =>
                {
                    OnShoppingCategoryClicked();
                });
            }
        }
        private async void ShopOnline()
        {
            var url = "https://shop.example?utm_medium=app&utm_source=app";
            await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(new Tuple<string, bool>(url, true));
        }

        /// <summary>
        /// This loads one shopping category, stores it as JSON in user settings, and only then
        /// opens the category page. A null response clears the busy flag and leaves the user on the
        /// home page.
        /// </summary>
        private async void OnShoppingCategoryClicked()
        {
            var catID = 1;
            IsBusy = true;
            try
            {
                // A null-conditional manager turns the awaited expression into null. Awaiting null
                // throws, which lands in the general catch below.
                ShoppingCategoryResponse shoppingCategoryResponse = await _wishListManager?.GetShoppingCategoryResponseAsync(catID);

                if (shoppingCategoryResponse != null)
                {
                    // The response is serialized into settings before navigating. The category
                    // page is opened only after that write has happened.
                    _userSettings.ShoppingCategoryResponseString = JsonConvert.SerializeObject(shoppingCategoryResponse);
                    // The busy flag is cleared before navigating, so the indicator is gone while
                    // the next page loads. The finally block then clears it a second time.
                    IsBusy = false;

                    await _navigationService.Navigate<ShopOnilneCategoryViewModel>();
                }
            }
            catch (NotLoggedInException exception)
            {
                IsBusy = false;
            }
            catch (NotConnectedException exception)
            {
            }
            catch (Exception exception)
            {
                IsBusy = false;
                // This is a plain substring match on the exception text. Any message containing
                // that phrase gets the profile error; every other message gets the generic
                // connection error.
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
                IsBusy = false;
            }
        }

        public IMvxAsyncCommand AppOnlyPromoCommand
        {
            get
            {
                // The async command is rebuilt on each read. It awaits the terms check, which runs
                // only for customers with a club card.
                return new MvxAsyncCommand(NavigateToAppOnlyDealsPageAsync);
            }
        }

        public IMvxCommand DigitalVoucherCommand
        {
            get
            {
                return new MvxCommand(ShowDigitalVouchers);
            }
        }

        public IMvxCommand ViewClubCardCommand
        {
            get
            {
                return new MvxCommand(ShowClubCardOrJoinClubCard);
            }
        }

        public IMvxCommand TrackMyOrderCommand
        {
            get
            {
                return new MvxCommand(() =>
                {
                    OpenWebView("https://shop.example/orderTracking?utm_medium=app&utm_source=app");
                });
            }
        }

        /// <summary>
        /// A customer without a club card gets no navigation and no message from this method.
        /// </summary>
        private async Task NavigateToAppOnlyDealsPageAsync()
        {
            if (HasClubCard)
            {
                // ConfigureAwait(false) means the rest of this method may resume on a pool thread.
                // Nothing runs after the await here.
                await GetTermsAndConditionsAcceptConsentAsync(false).ConfigureAwait(false);
            }
        }

        private async void OpenWebView(string webViewLink)
        {
            // A null or empty link is ignored, so nothing opens. Any other link opens in
            // ShopOnlineViewModel with the flag set to true.
            if (!string.IsNullOrEmpty(webViewLink))
            {
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(new Tuple<string, bool>(webViewLink, true));
            }
        }

        private async void OpenGameInWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                await _navigationService.Navigate<OnlineBillPaymentViewModel, Tuple<string, bool>>(new Tuple<string, bool>(webViewLink, false));
            }
        }

        /// <summary>
        /// This checks whether the customer has accepted the app-only deals terms. If so, it opens
        /// the deals page; if not, it shows the consent popup. Errors other than
        /// NotLoggedInException only clear the busy flag, so the user stays on the home page
        /// without a message.
        /// </summary>
        public async Task GetTermsAndConditionsAcceptConsentAsync(bool showLoadingIndicator)
        {
            IsBusy = true;
            bool isTermsAndConditionConsentGivenFlag = false;
            try
            {
                TermsAndConditionRequest request = new TermsAndConditionRequest();

                // Email and club card number are copied only when they are non-empty. Otherwise
                // the request keeps the defaults from its constructor.
                if (!string.IsNullOrEmpty(_userSettings.EmailAddress))
                {
                    request.EmailAddress = _userSettings.EmailAddress;
                }
                if (!string.IsNullOrEmpty(_userSettings.ClubCardNumber))
                {
                    request.ClubCardNumber = _userSettings.ClubCardNumber;
                }
                // This marks the request as a terms submission and not just a lookup.
                request.IsSubmittingTermsAndCondition = true;

                // The bool is passed to the manager as an int: 1 when showLoadingIndicator is
                // true, 0 otherwise.
                TermsAndConditionResponse termsAndConditionResponse = await _wishListManager.GetTermsAndConditionResponseAsync(request, showLoadingIndicator ? 1 : 0);

                IsBusy = false;
                if (termsAndConditionResponse != null)
                {
                    // A response arriving counts as data loaded, even when its code is not
                    // SUCCESS.
                    IsDataLoaded = true;
                    // This is an exact, case-sensitive comparison; any other code shows a
                    // connection error. A null response skips both branches and shows nothing.
                    if (termsAndConditionResponse.ResponseCode == "SUCCESS")
                    {
                        if (termsAndConditionResponse.IsTermsAndConditionConsentGivenFlag)
                        {
                            // Executing the cached command opens AppOnlyDealsViewModel, exactly as
                            // a tap on that button would.
                            AppOnlyDealsCommand.Execute();
                        }
                        else
                        {
                            navigateToAppOnlyDetailsPopupView(termsAndConditionResponse);
                        }
                        // The cached terms entry under the AppOnlyDeals key is removed from
                        // Akavache's LocalMachine cache after every SUCCESS reply. A later read
                        // then has to fetch it again.
                        await Akavache.JsonSerializationMixin.InvalidateObject<TermsAndConditionResponse>(Akavache.BlobCache.LocalMachine, CacheKey.AppOnlyDeals.ToString());
                    }
                    else
                    {
                        ShowError("Connection error", "Please try again");
                    }
                }
            }
            catch (NotLoggedInException exception)
            {
                // The __CLEAR_STACK__ key in the bundle is the presentation hint that makes
                // StartViewModel replace the navigation stack, not push onto it.
                var bundle = new MvxBundle(new Dictionary<string, string>
                {
                    { "__CLEAR_STACK__", string.Empty }
                });
                IsBusy = false;
                // The logout is awaited before navigating, so StartViewModel opens with the
                // session already cleared.
                await _authenticationManager.Logout().ConfigureAwait(false);

                await _navigationService.Navigate<StartViewModel>(bundle);
            }
            catch (NotConnectedException ex)
            {
                IsBusy = false;
            }
            catch (Exception ex)
            {
                IsBusy = false;
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This builds the consent popup model from the response. Each missing piece of server text
        /// is replaced by fixed fallback copy, and the popup opens without being awaited.
        /// </summary>
        private void navigateToAppOnlyDetailsPopupView(TermsAndConditionResponse response)
        {
            AppOnlyDetailsPopupNavigationModel modal = new AppOnlyDetailsPopupNavigationModel();
            // The split has a limit of two, so only the first '|' separates heading from
            // description. For example, "Deals|Save now" gives "Deals" and "Save now", while
            // "A|B|C" gives "A" and "B|C".
            string[] bannerHeadingStringSplitted = response.BannerHeadingText.Split(new Char[] { '|' }, 2);
            // Text without any '|' produces a single element. That case falls to the else branch,
            // which uses the fallback heading and description.
            if (bannerHeadingStringSplitted.Count() > 1)
            {
                // Each half is checked on its own. "|Save now" keeps "Save now" as the description
                // but uses the fallback heading.
                if (!string.IsNullOrEmpty(bannerHeadingStringSplitted[0]))
                {
                    modal.BannerHeaderString = bannerHeadingStringSplitted[0];
                }
                else
                {
                    modal.BannerHeaderString = "Personalised deals selected JUST FOR YOU.";
                }

                if (!string.IsNullOrEmpty(bannerHeadingStringSplitted[1]))
                {
                    modal.BannerDescriptionString = bannerHeadingStringSplitted[1];
                }
                else
                {
                    modal.BannerDescriptionString = "Load these deals to your ClubCard and the savings will be applied when you shop in-store or online.";
                }
            }
            else
            {
                modal.BannerHeaderString = "Personalised deals selected JUST FOR YOU.";
                modal.BannerDescriptionString = "Load these deals to your ClubCard and the savings will be applied when you shop in-store or online.";
            }
            // The terms text falls back to fixed copy when the server sends null or an empty
            // string.
            if (!string.IsNullOrEmpty(response.TermsAndConditionText))
            {
                modal.TermsAndConditionString = response.TermsAndConditionText;
            }
            else
            {
                modal.TermsAndConditionString = "I accept the T&Cs applicable to these deals, incl. the use of my information to create my personalised experience.I consent to receiving communication from Northwind Pharmacy.";
            }

            // The navigation task is not awaited, so this method returns before the popup is
            // shown.
            _navigationService.Navigate<AppOnlyDetailsPopupViewModel, AppOnlyDetailsPopupNavigationModel>(modal);

        }

        /// <summary>
        /// HasClubCard is the flag LoadViewWithCustomerResponseDataFromServer sets. Card holders
        /// see their card; anyone else is sent to the club card web page in the in-app browser.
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

        private void ShowDigitalVouchers()
        {
            OpenWebView("https://shop.example/giftVoucherCheckoutPage/?giftVoucherApp=true&utm_medium=app&utm_source=app");
        }

        /// <summary>
        /// This fixed title is what the base class reports to analytics for this page.
        /// </summary>
        public override string AnalyticsPageTitle
        {
            get
            {
                return "Home Page";
            }
        }

        private bool _pageAllowsClubCardInTopBar;

        /// <summary>
        /// The constructor sets this to true; nothing else in this class changes it.
        /// </summary>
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
        private string _firstName;

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // Greeting is computed from FirstName, so a real change to the name also raises a
                // change notification for Greeting.
                if (SetProperty(ref _firstName, value))
                {
                    RaisePropertyChanged(() => Greeting);
                }
            }
        }


        private bool _hideBiometricEnablePopup;

        /// <summary>
        /// Both getter and setter go to the biometric-login setting and skip the backing field. The
        /// setter writes only while that setting is false, so this property can turn it on but
        /// never turn it off.
        /// </summary>
        public bool HideBiometricEnablePopup
        {
            get
            {
                return _userSettings.EnableBiometricLoginForUser;
            }
            set
            {
                if (!_userSettings.EnableBiometricLoginForUser)
                {
                    _userSettings.EnableBiometricLoginForUser = value;
                }
            }
        }

        /// <summary>
        /// This is worked out on every read. With a first name it is "Hi {FirstName}!". Without
        /// one, it is "Good morning!" before 12:00, "Good afternoon!" from 12:00 until 18:00, and
        /// "Good evening!" after that. For example, 14:30 with no name gives "Good afternoon!", and
        /// the name "Sam" gives "Hi Sam!" at any hour.
        /// </summary>
        public string Greeting
        {
            get
            {
                string timeOfDay;
                if (!string.IsNullOrEmpty(FirstName))
                {
                    timeOfDay = "Hi";
                }
                else
                {
                    // SystemTime.Now provides the current time, so tests can substitute a fixed
                    // clock. The bounds are exclusive: exactly 12:00:00 already counts as
                    // afternoon.
                    var currentTime = SystemTime.Now().TimeOfDay;
                    if (currentTime < new TimeSpan(12, 0, 0))
                    {
                        timeOfDay = "Morning";
                    }
                    else if (currentTime < new TimeSpan(18, 0, 0))
                    {
                        timeOfDay = "Afternoon";
                    }
                    else
                    {
                        timeOfDay = "Evening";
                    }
                }
                if (!string.IsNullOrEmpty(FirstName))
                {
                    return $"{timeOfDay} {FirstName}!";
                }

                // The part of day is lower-cased before it goes in, so "Morning" appears as "Good
                // morning!".
                return $"Good {timeOfDay.ToLowerInvariant()}!";
            }
        }

        private bool _useShortGreeting;

        public bool UseShortGreeting
        {
            get { return _useShortGreeting; }
            set
            {
                if (SetProperty(ref _useShortGreeting, value))
                {
                    RaisePropertyChanged(() => Greeting);
                }
            }
        }


        private string _fullName;

        public string FullName
        {
            get { return _fullName; }
            set { SetProperty(ref _fullName, value); }
        }

        private int _messageCount;

        public int MessageCount
        {
            get { return _messageCount; }
            set { SetProperty(ref _messageCount, value); }
        }

        private byte[] _barCodeImage;

        public byte[] BarcodeImage
        {
            get { return _barCodeImage; }
            set { SetProperty(ref _barCodeImage, value); }
        }

        private string _clubCardNumber;

        public string ClubCardNumber
        {
            get { return _clubCardNumber; }
            set { SetProperty(ref _clubCardNumber, value); }
        }

        private string _firebaseToken;

        public string FirebaseToken
        {
            get
            {
                return _firebaseToken;
            }
            set
            {
                SetProperty(ref _firebaseToken, value);
            }
        }

        private string _userLoginId;

        public string UserLoginId
        {
            get
            {
                return _userSettings.Username;
            }
        }

        private ClubCardAttribute _clubCardAttribute;

        public ClubCardAttribute ClubCardAttribute
        {
            get { return _clubCardAttribute; }
            set
            {
                // HasClubCardAttribute is computed from this value, so the view is told to re-read
                // it whenever the attribute changes.
                if (SetProperty(ref _clubCardAttribute, value))
                {
                    RaisePropertyChanged(() => HasClubCardAttribute);
                }
            }
        }

        private bool _navigateToClubCardScreen;

        /// <summary>
        /// GetDataFromServer sets this from the stored "Club Card" setting. The shop-online flag
        /// below is set the same way from "Shop Online".
        /// </summary>
        public bool NavigateToClubCardScreen
        {
            get { return _navigateToClubCardScreen; }
            set { SetProperty(ref _navigateToClubCardScreen, value); }
        }

        private bool _navigateToShopOnlineScreen;

        public bool NavigateToShopOnlineScreen
        {
            get { return _navigateToShopOnlineScreen; }
            set { SetProperty(ref _navigateToShopOnlineScreen, value); }
        }

        private bool _isDataLoaded;

        /// <summary>
        /// This is set to true once customer data is shown from cache or server, or once a terms
        /// response arrives. The inbox path instead assigns it the result of the local database
        /// insert.
        /// </summary>
        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            set { SetProperty(ref _isDataLoaded, value); }
        }

        private bool _showScrollToRefresh;

        public bool ShowScrollToRefresh
        {
            get { return _showScrollToRefresh; }
            set { SetProperty(ref _showScrollToRefresh, value); }
        }

        private IMvxCommand _scrollToRefreshCommand;
        // ReSharper disable once UnusedMember.Global
        public IMvxCommand ScrollToRefreshCommand
        {
            get
            {
                // The pull-to-refresh flag is raised while cached customer details are cleared and
                // the profile is fetched again. It is lowered only after GetCustomerDetailAsync
                // returns, and that method catches its own exceptions.
                return _scrollToRefreshCommand ?? (_scrollToRefreshCommand = new MvxCommand(async () =>
                {
                    ShowScrollToRefresh = true;
                    // The clear comes before the fetch, so the cached customer details are gone
                    // before the new copy is requested.
                    await PushNotificationTempDatabase.ClearCachedCustomerDetailsAsync();
                    await GetCustomerDetailAsync(false);
                    ShowScrollToRefresh = false;
                }));
            }
        }

        /// <summary>
        /// This is true for any attribute except None, including when the attribute has not been
        /// set at all.
        /// </summary>
        public bool HasClubCardAttribute => ClubCardAttribute != ClubCardAttribute.None;

        public override void Start()
        {
            base.Start();
            // GetDataFromServer is async void, so Start returns as soon as the first await begins.
            // The loading then carries on without the navigation lifecycle waiting for it.
            GetDataFromServer();
        }
        public override void Prepare(object parameter)
        {
        }
        /// <summary>
        /// The startup sequence is: read the navigation hint, show cached customer data, refresh it
        /// from the server, refresh the pharmacy status, check the app version, and finally clear
        /// any stored password. Each step after the first await may resume off the UI context,
        /// because ConfigureAwait(false) is used.
        /// </summary>
        private async void GetDataFromServer()
        {
            // The stored hint is compared exactly against two fixed strings. Any other non-blank
            // value sets neither flag.
            if (!string.IsNullOrWhiteSpace(_userSettings.NavigateToClubCardScreen))
            {
                if (_userSettings.NavigateToClubCardScreen.Equals("Club Card"))
                {
                    NavigateToClubCardScreen = true;
                }
                else if (_userSettings.NavigateToClubCardScreen.Equals("Shop Online"))
                {
                    NavigateToShopOnlineScreen = true;
                }
            }
            // Cached JSON is shown at once, so the screen has content before the server replies.
            // GetCustomerDetailAsync then replaces it.
            if (!string.IsNullOrWhiteSpace(_userSettings.CustomerDetailsResponseString))
            {
                customerResponse = JsonConvert.DeserializeObject<CustomerResponse>(_userSettings.CustomerDetailsResponseString);
                LoadViewWithCustomerResponseDataFromServer();
                IsDataLoaded = true;
            }
            await GetCustomerDetailAsync(false).ConfigureAwait(false);
            // With a null callback, this call only refreshes the stored registration status. The
            // pharmacy commands read that status later.
            await GetPatientDetailsAsync(null, false).ConfigureAwait(false);
            // CheckApplicationVersion reads customerResponse.EmailAddress. This guard skips the
            // version check when neither the cache nor the server produced a customer.
            if (customerResponse != null)
            {
                await CheckApplicationVersion().ConfigureAwait(false);
            }
            // Any stored password is cleared only after every load step above has finished.
            if (!String.IsNullOrWhiteSpace(_userSettings.Password))
            {
                _userSettings.Password = "";
            }
        }

        /// <summary>
        /// This sends app and device details to the authentication manager. A server message is
        /// shown only when the result code equals "101". Errors are ignored, except the
        /// profile-mismatch text, which shows the profile error.
        /// </summary>
        public async Task CheckApplicationVersion()
        {
            try
            {
                CheckApplicationVersionRequest checkApplicationVersionRequest = new CheckApplicationVersionRequest();
                // The device token comes from the plugin settings key "deviceToken" and stays null
                // when that key is absent.
                checkApplicationVersionRequest.DeviceToken = CrossSettings.Current.GetValueOrDefault("deviceToken", null);

                checkApplicationVersionRequest.AppVersion = AppInfo.VersionString;
                var deviceModel = DeviceInfo.Model;
                var deviceOsVersion = DeviceInfo.VersionString;
                // This joins platform, model and OS version into one string, for example
                // "osPlatform: Android deviceModel: Pixel 5 deviceVersion: 12".
                checkApplicationVersionRequest.OsVersion = "osPlatform: " + DeviceInfo.Platform + " deviceModel: " + deviceModel + " deviceVersion: " + deviceOsVersion;
                if (!String.IsNullOrWhiteSpace(customerResponse.EmailAddress))
                {
                    checkApplicationVersionRequest.UserId = customerResponse.EmailAddress;
                }
                CheckApplicationVersionResponse checkApplicationVersionResponse = await _authenticationManager.CheckApplicationVersion(checkApplicationVersionRequest);
                // The null-conditional on Result means that a missing result object skips the
                // message instead of throwing.
                if (checkApplicationVersionResponse.Result?.Code == "101")
                {
                    ShowInfoMessage("Info", checkApplicationVersionResponse.Result.Message);
                }
            }
            catch (NotConnectedException ex)
            {
            }
            catch (Exception exception)
            {
                if (exception.Message.Contains("Cannot find user with uid"))
                {
                    ShowError("Profile Error", "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        public async Task ClearCustomerDetailsCacheAsync()
        {
            await PushNotificationTempDatabase.ClearCachedCustomerDetailsAsync();
        }

        /// <summary>
        /// This fetches the customer profile, caches it as JSON in settings, and updates the bound
        /// properties. When offline it falls back to the cached copy. The showLoadingIndicator
        /// parameter does not change anything in this method.
        /// </summary>
        public async Task GetCustomerDetailAsync(bool showLoadingIndicator)
        {
            // The busy indicator is shown only when nothing is cached. A screen already filled
            // from cache refreshes silently.
            if (string.IsNullOrWhiteSpace(_userSettings.CustomerDetailsResponseString))
            {
                IsBusy = true;
            }
            try
            {
                // The flag records a NotLoggedInException, so the logout and navigation run after
                // the inner try/catch has finished and not inside the catch block.
                int NotLoggedInExceptionStatements = 0;
                try
                {
                    customerResponse = await _customerManager.GetCustomerDetailsAsync();
                    IsBusy = false;
                    if (customerResponse != null)
                    {
                        // The new JSON overwrites the cached copy before the view is updated. The
                        // next Start therefore shows this version first.
                        _userSettings.CustomerDetailsResponseString = JsonConvert.SerializeObject(customerResponse);
                        LoadViewWithCustomerResponseDataFromServer();
                        IsDataLoaded = true;
                    }
                }
                catch (NotLoggedInException exception)
                {
                    NotLoggedInExceptionStatements = 1;
                }
                catch (NotConnectedException exception)
                {
                    // When offline, the cached JSON is loaded again so the screen still has data.
                    // If there is no cache, the screen stays empty and no error is shown.
                    IsBusy = false;
                    if (!string.IsNullOrWhiteSpace(_userSettings.CustomerDetailsResponseString))
                    {
                        customerResponse = JsonConvert.DeserializeObject<CustomerResponse>(_userSettings.CustomerDetailsResponseString);
                        LoadViewWithCustomerResponseDataFromServer();
                        IsDataLoaded = true;
                    }
                }
                catch (Exception exception)
                {
                    IsBusy = false;
                    if (exception.Message.Contains("Cannot find user with uid"))
                    {
                        ShowError("Profile Error", "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
                    }
                    else
                    {
                        ShowError("Connection error", "Please refresh the screen or try again later.");
                    }
                }
                // Only case 1, which the NotLoggedInException catch sets, does anything. Every
                // other outcome has already been handled above.
                switch (NotLoggedInExceptionStatements)
                {
                    case 1:
                        IsBusy = false;
                        // As in the terms check, logout finishes before StartViewModel opens with
                        // a cleared stack.
                        await _authenticationManager.Logout().ConfigureAwait(false);

                        var bundle = new MvxBundle(new Dictionary<string, string>
                        {
                            { "__CLEAR_STACK__", string.Empty }
                        });

                        await _navigationService.Navigate<StartViewModel>(bundle);
                        break;
                    default:
                        break;

                }

            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// This fetches the patient record, derives the registration status from it, and stores
        /// that status in settings. It then runs the callback command, or shows the pharmacy error
        /// page when the status is still Unknown. With a null callback, only the status is
        /// refreshed.
        /// </summary>
        private async Task GetPatientDetailsAsync(IMvxCommand callbackOnSuccessCommand, bool showBusyIndicator)
        {
            try
            {
                var patientDetails = await _pharmacyManager.GetPatientDetailsAsync().ConfigureAwait(false);
                PharmacyRegistrationStatus status = _pharmacyManager.GetRegistrationStatus(patientDetails);
                // The status is saved before the callback runs. The callback command's switch
                // therefore reads the new value and does not fall into the Unknown case again.
                _userSettings.PharmacyRegistrationStatus = status;
                if (callbackOnSuccessCommand != null)
                {
                    if (status == PharmacyRegistrationStatus.Unknown)
                    {
                        // This tuple of six fixed strings fills the pharmacy error page; the last
                        // item is empty.
                        var (titleString, messageString, messageString2, website, website2, website3) = ("Pharmacy Error", "Please try again later \n", "or call us on \n\n", "0800 000 001", "+27 21 555 0100 (outside SA)", string.Empty);
                        await _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(
                            new Tuple<string, string, string, string, string, string>(titleString, messageString,
                                messageString2, website, website2, website3));
                    }
                    else {
                        // This callback is the same pharmacy command that started the fetch, so it
                        // now runs again and follows the branch for the known status.
                        callbackOnSuccessCommand.Execute();
                    }
                }
            }
            catch (NotLoggedInException exception)
            {
                // The stack-clearing bundle is built before the logout, but it is only used after
                // the logout completes.
                var bundle = new MvxBundle(new Dictionary<string, string>
                {
                    { "__CLEAR_STACK__", string.Empty }
                });

                IsBusy = false;
                await _authenticationManager.Logout().ConfigureAwait(false);
                await _navigationService.Navigate<StartViewModel>(bundle);
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception exception)
            {
                // Only the profile-mismatch text shows a message. Any other failure leaves the
                // stored status unchanged.
                if (exception.Message.Contains("Cannot find user with uid"))
                {
                    ShowError("Profile Error", "Account details have been updated. Please sign out of the app and sign back in with your new email address to update your app profile.");
                }
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task Dispatch(MvxMessage message)
        {
            int maxDispatchCount = 10;
            for (int i = 0; i < maxDispatchCount; i++)
            {
                _messenger.Publish(message);
                await Task.Delay(1000);
            }
        }

        /// <summary>
        /// This copies customerResponse into the bound properties and into settings. It also starts
        /// the push subscription and inbox refresh. If anything fails, cached customer details are
        /// cleared, and StoreDataInUserSettings still runs afterwards.
        /// </summary>
        private async void LoadViewWithCustomerResponseDataFromServer()
        {
            try
            {
                // This call starts the push registration and the notification history fetch. Both
                // are async void and run alongside the property updates below.
                SubscribeContact(customerResponse.EmailAddress);
                FirstName = customerResponse.FirstName;

                // A customer counts as a card holder only when the loyalty club card number is
                // non-empty. A null LoyaltyDetails counts as no card.
                HasClubCard = !string.IsNullOrEmpty(customerResponse.LoyaltyDetails?.ClubCardNumber);

                HideJoinClubcard = HasClubCard;

                // Card type and attribute both come from ClubCardHelper and the segment details.
                // The type also depends on HasClubCard, so it is set after that flag.
                ClubCardType = ClubCardHelper.GetCardType(HasClubCard, customerResponse.SegmentDetails);

                ClubCardAttribute = ClubCardHelper.GetCardAttribute(customerResponse.SegmentDetails);

                FullName = $"{customerResponse.FirstName} {customerResponse.LastName}";
                _userSettings.HasClubCard = HasClubCard;
                if (!string.IsNullOrWhiteSpace(customerResponse.BarCodeClubCardImage))
                {
                    // The barcode is decoded from base64 only for card holders; everyone else gets
                    // null. The raw string and the card number are still saved to settings in both
                    // cases.
                    BarcodeImage = HasClubCard ? Convert.FromBase64String(customerResponse.BarCodeClubCardImage) : null;
                    _userSettings.ClubCardBarcode = customerResponse.BarCodeClubCardImage;
                    _userSettings.ClubCardNumber = customerResponse.LoyaltyDetails?.ClubCardNumber;
                }
            }
            catch
            {
                // Any failure while mapping the profile clears the cached customer details through
                // PushNotificationTempDatabase.
                await PushNotificationTempDatabase.ClearCachedCustomerDetailsAsync();
            }

            StoreDataInUserSettings();
        }

        /// <summary>
        /// This saves the derived card attribute, card type, full name and customer ID to settings.
        /// These are the same values the properties just received.
        /// </summary>
        private void StoreDataInUserSettings()
        {
            _userSettings.ClubCardAttributeType = ClubCardAttribute;
            _userSettings.FullName = $"{customerResponse.FirstName} {customerResponse.LastName}";
            _userSettings.ClubCardType = ClubCardType;
            _userSettings.HybrisId = customerResponse?.CustomerId;
        }

        /// <summary>
        /// This registers for push messages only when a device token exists and no subscription ID
        /// is stored. It fetches the notification history on every call.
        /// </summary>
        public void SubscribeContact(string email)
        {

            // The token stored in plugin settings is used first. FirebaseToken is the fallback
            // when that setting is empty.
            string token = CrossSettings.Current.GetValueOrDefault("deviceToken", null);
            if (string.IsNullOrEmpty(token))
            {
                token = FirebaseToken;
            }
            // Once SubscribeContactForPushNotifications stores a subscription ID, this check
            // fails, so later profile loads do not subscribe again.
            if (string.IsNullOrEmpty(_userSettings.PushSubscriptionIdiOS) && !string.IsNullOrEmpty(token))
            {
                SubscribeContactForPushNotifications(email, token);
            }
            GetNotificationHistory();
        }



        /// <summary>
        /// This builds a subscription request from the device's name, model, maker, platform and OS
        /// version together with the given token. It then stores the device and subscription IDs
        /// that come back. Exceptions are caught and their message is discarded.
        /// </summary>
        public async void SubscribeContactForPushNotifications(string email, string deviceToken)
        {
            try
            {
                // Each call makes a new device ID through
                // PushNotificationTempDatabase.GenerateUUID.
                string deviceId = PushNotificationTempDatabase.GenerateUUID();
                string deviceName = DeviceInfo.Name;
                string deviceModel = DeviceInfo.Model;
                string deviceVendor = DeviceInfo.Manufacturer;
                string platformName = DeviceInfo.Platform.ToString();
                string osVersion = DeviceInfo.VersionString;
                DateTime currentDate = DateTime.Now;
                SubscribeRequest subscribeRequest = new SubscribeRequest
                {
                    Push_Project_Uuid = "YOUR_PUSH_PROJECT_UUID",
                    Contact = new SubscribeRequest.ContactsInfo
                    {
                        Email = _userSettings.EverlyticEmailAddress,
                        Push_Token = deviceToken
                    },
                    Platform = new SubscribeRequest.PlatformInfo
                    {
                        Type = platformName,
                        Version = osVersion
                    },
                    Device = new SubscribeRequest.DeviceInfo
                    {
                        ID = deviceId,
                        Manufacturer = deviceVendor,
                        Model = deviceModel,
                        Type = deviceName
                    },
                    Metadata = new SubscribeRequest.MetaDataSubscribe(),
                    DateTime = currentDate
                };

                SubscribeResponse response = await _pushNotificationManager.SubscribeUserForPushAsync(subscribeRequest);

                // Each ID from the reply is stored only when it is non-empty. The subscription ID
                // stored here is what makes SubscribeContact skip later subscriptions.
                if (response.Data.Subscription != null)
                {
                    if (!string.IsNullOrEmpty(response.Data.Subscription.PNS_Device_ID))
                    {
                        _userSettings.PushDeviceIdiOS = response.Data.Subscription.PNS_Device_ID;
                    }
                    if (!string.IsNullOrEmpty(response.Data.Subscription.PNS_ID))
                    {
                        _userSettings.PushSubscriptionIdiOS = response.Data.Subscription.PNS_ID;
                    }
                    var messages = response.Data.Messages;
                }
                else
                {
                    var messages = response.Data.Messages;
                }
            }
            catch (Exception exception)
            {
                var error = exception.Message;
            }
        }

        // Gets push notification history from everlytic
        public async void GetNotificationHistory()
        {
            try
            {
                // The history request asks for messages no more than 14 days old, counted back
                // from the device's local time.
                DateTime expiryDate = DateTime.Now - TimeSpan.FromDays(14);

                var historyRequest = new HistoryRequest
                {
                    ExperingDate = expiryDate.ToString("yyyy-MM-dd hh:mm"),
                    Contact = new Contact()
                    {
                        Email = _userSettings.EverlyticEmailAddress
                    }
                };
                // The manager receives the request together with the fixed argument 10.
                HistoryResponse notificationHistory = await _pushNotificationManager.NotificationHistoryAsync(historyRequest, 10);

                // Only a status of exactly "success" updates the inbox. Any other status leaves
                // the count and the local store as they were.
                if (notificationHistory.Status == "success")
                {
                    // This first sets the count to the number of fetched messages.
                    // SaveNotificationMessagesLocallyAsync then replaces it with the unread count
                    // of the merged list.
                    MessageCount = notificationHistory.Data.Messages.Count;
                    await SaveNotificationMessagesLocallyAsync(notificationHistory.Data.Messages);
                    // After the merge, the cached HistoryResponse under the NotificationHistory
                    // key is removed and the LocalMachine cache is flushed to disk.
                    await Akavache.JsonSerializationMixin.InvalidateObject<HistoryResponse>(Akavache.BlobCache.LocalMachine, CacheKey.NotificationHistory.ToString());
                    await Akavache.BlobCache.LocalMachine.Flush();
                }
                else
                {
                    var messages = notificationHistory.Data.Messages;
                }
            }
            catch (Exception exception)
            {
                var error = exception.Message;
            }
        }


        /// <summary>
        /// This turns fetched messages into MessageListItem entries and merges them into the list
        /// stored for the push email. New items are added and existing stored items are kept as
        /// they are. It then recounts unread messages and saves the list back.
        /// </summary>
        private async Task SaveNotificationMessagesLocallyAsync(List<MessageListItem> result)
        {
            List<MessageListItem> messageList = await PushNotificationTempDatabase.GetMessageListFromDatabase(_userSettings.EverlyticEmailAddress);
            // Both branches map messages the same way. The first merges them into an existing
            // stored list; the second builds a new list when nothing is stored yet or the stored
            // list is empty.
            if (messageList != null && messageList.Count > 0)
            {
                List<MessageListItem> tempList = new List<MessageListItem>();
                foreach (var item in result)
                {
                    // Received dates are converted to UTC, so they match the stored items in the
                    // duplicate check below.
                    var messageListItemObj = new MessageListItem
                    {
                        Title = item.Title,
                        Body = item.Body,
                        ReceivedDate = item.Date.ToUniversalTime(),
                    };
                    if (item.Additional_Data.Count > 0)
                    {
                        foreach (var messageObj in item.Additional_Data)
                        {
                            // Each name/value pair is passed to the helpers as a one-entry
                            // dictionary. A link field takes the first non-empty value any pair
                            // yields and keeps it after that.
                            var messageDictObj = new Dictionary<string, string>();
                            messageDictObj.Add(messageObj.Name, messageObj.Value);
                            if (string.IsNullOrEmpty(messageListItemObj.ExternalWeblink))
                            {
                                messageListItemObj.ExternalWeblink = PushNotificationTempDatabase.SetExternalWebLinkValue(messageDictObj);
                            }
                            if (string.IsNullOrEmpty(messageListItemObj.InternalScreenLink))
                            {
                                messageListItemObj.InternalScreenLink = PushNotificationTempDatabase.SetInternalScreenLinkValue(messageDictObj);
                            }
                            if (string.IsNullOrEmpty(messageListItemObj.CategoryTitle))
                            {
                                // When the helper finds no category in a pair, the item's category
                                // becomes "General".
                                messageListItemObj.CategoryTitle = string.IsNullOrEmpty(PushNotificationTempDatabase.SetCategoryValues(messageDictObj)) ? "General" : PushNotificationTempDatabase.SetCategoryValues(messageDictObj);
                            }
                        }
                    }
                    tempList.Add(messageListItemObj);
                }

                // A fetched message is added only when no stored item has the same UTC received
                // time. For example, with stored times 09:00 and 10:00, fetched items at 10:00 and
                // 11:00 add only the 11:00 one. Existing items keep their read state.
                for (int i = 0; i < tempList.Count; i++)
                {
                    // if message not avialable in prefrence then only save it
                    if (!messageList.Any(itemObj => itemObj.ReceivedDate == tempList[i].ReceivedDate))
                    {
                        messageList.Add(tempList[i]);
                    }
                }
            }
            else
            {
                // With no stored messages, the fetched list as mapped becomes the whole store.
                List<MessageListItem> newMessageList = new List<MessageListItem>();
                foreach (var item in result)
                {
                    var messageListItemObj = new MessageListItem
                    {
                        Title = item.Title,
                        Body = item.Body,
                        ReceivedDate = item.Date.ToUniversalTime(),
                    };
                    if (item.Additional_Data.Count > 0)
                    {
                        foreach (var messageObj in item.Additional_Data)
                        {
                            var messageDictObj = new Dictionary<string, string>();
                            messageDictObj.Add(messageObj.Name, messageObj.Value);
                            if (string.IsNullOrEmpty(messageListItemObj.ExternalWeblink))
                            {
                                messageListItemObj.ExternalWeblink = PushNotificationTempDatabase.SetExternalWebLinkValue(messageDictObj);
                            }
                            if (string.IsNullOrEmpty(messageListItemObj.InternalScreenLink))
                            {
                                messageListItemObj.InternalScreenLink = PushNotificationTempDatabase.SetInternalScreenLinkValue(messageDictObj);
                            }
                            if (string.IsNullOrEmpty(messageListItemObj.CategoryTitle))
                            {
                                messageListItemObj.CategoryTitle = string.IsNullOrEmpty(PushNotificationTempDatabase.SetCategoryValues(messageDictObj)) ? "General" : PushNotificationTempDatabase.SetCategoryValues(messageDictObj);
                            }
                        }
                    }
                    newMessageList.Add(messageListItemObj);
                }
                messageList = newMessageList;
            }


            InboxNotificationCount(messageList);
        }

        /// <summary>
        /// This counts items whose MessageReadAt is false and publishes that number as
        /// MessageCount. For example, five items with two read give 3. It then writes the whole
        /// list back for the push email.
        /// </summary>
        public void InboxNotificationCount(List<MessageListItem> messageList)
        {
            var count = 0;
            for (var i = 0; i < messageList.Count; i++)
            {
                if (messageList[i].MessageReadAt == false)
                {
                    count += 1;
                }
            }
            MessageCount = count;

            // The list is saved through PushNotificationTempDatabase with the fixed argument 1.
            // IsDataLoaded takes the boolean that the insert returns.
            IsDataLoaded = PushNotificationTempDatabase.InsertMessageListInDatabase(_userSettings.EverlyticEmailAddress, messageList, 1);
        }

        /// <summary>
        /// This opens the validation-pending page with five fixed strings, without awaiting it.
        /// Only OrderRepeatCommand uses it, for registrations that are not yet validated.
        /// </summary>
        private void showValidationPendingAlertMessage()
        {
            (string titleString, string messageString, string messageString2, string messageString3, string messageString4) = ("Validation pending", "Thank you for registering for Script Management.  \n", "We will call you to validate your profile. \n", "Can't wait? Call us on", "0800 000 001");
            _navigationService.Navigate<ValidationPendingErrorViewModel, Tuple<string, string, string, string, string>>(
                    new Tuple<string, string, string, string, string>(titleString, messageString,
                        messageString2, messageString3, messageString4));
        }

        private void showGenericError()
        {
            var (titleString, messageString, messageString2, website, website2, website3) = ("Error", "Please try again later \n", "or call us on \n\n", "0800 000 002", "+27 21 555 0100 (outside SA)", string.Empty);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(
                new Tuple<string, string, string, string, string, string>(titleString, messageString,
                    messageString2, website, website2,website3));
        }
    }
}
