/*
 * Loads the donate-cashback screen from the wish list manager and lets the user pick a charity to
 * donate to. Start calls GetDonateCashbackData, which awaits FetchCharityList. That method builds
 * a request from the stored email and club card number. A "SUCCESS" response goes to
 * LoadDataAsync, which fills the bindable header texts, cashback amounts and charity list, and
 * RefreshViewAsync then publishes a refresh message after a delay. Any other status, a null
 * response or a general exception shows a generic error dialog, while a NotLoggedInException shows
 * nothing. Picking a charity builds a CharityDetailsRequest from that row and navigates to the
 * helping-hand view model.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System.Collections.ObjectModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Models.DonateCashback;
using MvvmCross.Logging;

namespace Renroren.ViewModels.DonateCashback
{
    public class DonateCashbackHomePageViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserSettings _storedUserDetails;
        private readonly IWishListManager _wishlistManager;
        private IMvxMessenger _messenger;
        private string _donateCashbackTitleMessage;
        private string _donateCashbackDescriptionMessage;
        private string _donateCashbackImageUrl;
        private string _cashback;
        private string _cashbackDonated;
        /// <summary>
        /// Replaced only when a response carries a non-null list, so a response without one leaves
        /// the previous collection in place, or null before the first load; DonateToCharityAsync
        /// indexes straight into it.
        /// </summary>
        private ObservableCollection<CharityListItem> _charities;
        /// <summary>
        /// Set to true only after a "SUCCESS" response, and nothing here sets it back to false.
        /// </summary>
        private bool _isDataLoaded;

        public DonateCashbackHomePageViewModel(IMvxLogProvider logProvider,IAuthenticationManager authenticationManager, IUserSettings userSettings, IPharmacyManager pharmacyManager,
            IMvxMessenger messenger, IEventLogger eventLogger,
            IWishListManager wishListManager, IPushNotificationManager pushNotificationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger,  authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            _storedUserDetails = userSettings;

            _wishlistManager = wishListManager;

            _messenger = messenger;

            Heading = "Donate cashback";
           
        }

        public string DonateCashbackTitleMessage
        {
            get { return _donateCashbackTitleMessage; }
            set
            {
                SetProperty(ref _donateCashbackTitleMessage, value);
            }
        }
        public string DonateCashbackDescriptionMessage
        {
            get { return _donateCashbackDescriptionMessage; }
            set
            {
                SetProperty(ref _donateCashbackDescriptionMessage, value);
            }
        }

        public string DonateCashbackImageUrl
        {
            get { return _donateCashbackImageUrl; }
            set
            {
                SetProperty(ref _donateCashbackImageUrl, value);
            }
        }

        public string Cashback
        {
            get { return _cashback; }
            set
            {
                SetProperty(ref _cashback, value);
            }
        }

        public string CashbackDonated
        {
            get { return _cashbackDonated; }
            set
            {
                SetProperty(ref _cashbackDonated, value);
            }
        }

        public ObservableCollection<CharityListItem> Charities
        {
            get { return _charities; }
            set
            {
                SetProperty(ref _charities, value);
            }
        }

        public bool IsDataLoaded
        {
            get
            {
                return _isDataLoaded;
            }

            set
            {
                SetProperty(ref _isDataLoaded, value);
            }
        }

        public override string AnalyticsPageTitle => "Donate Cashback";

        private IMvxAsyncCommand<int> _HelpingHandTrustServiceCommand;
        /// <summary>
        /// The command parameter is the position of the chosen charity in Charities, not its id;
        /// the command is built on first read and reused after that.
        /// </summary>
        public IMvxAsyncCommand<int> HelpingHandTrustServiceCommand => _HelpingHandTrustServiceCommand ?? (_HelpingHandTrustServiceCommand = new MvxAsyncCommand<int>(DonateToCharityAsync));

        private IMvxCommand _TotalCashbackCommand;
        /// <summary>
        /// Opens the donation history screen with a null string parameter; the result of Navigate
        /// is not awaited.
        /// </summary>
        public IMvxCommand TotalCashbackCommand => _TotalCashbackCommand ?? (_TotalCashbackCommand = new MvxCommand(() =>
        {
            _navigationService.Navigate<DonationHistoryViewModel, string>(null);
        }));

        public override void Start()
        {
            base.Start();
            // GetDonateCashbackData is async void, so Start returns while the request is still in
            // flight and the properties fill in later.
            GetDonateCashbackData();
        }

        /// <summary>
        /// The navigation parameter is ignored; every value shown comes from the server call
        /// started in Start.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }

        public async void GetDonateCashbackData()
        {
            await FetchCharityList(true).ConfigureAwait(false);
        }

        private async Task FetchCharityList(bool showLoadingIndicator)
        {
            // Start passes true, so the busy indicator is on during the call, and the finally
            // block sets IsBusy to false on every path once it ends.
            IsBusy = showLoadingIndicator;

            // Passed as the timeout argument of GetCharityListAsync; the wish list manager decides
            // its unit.
            var timeout = 1;

            try
            {
                var request = new CharityListRequest();
                // Each identifier is copied only when non-empty, so a blank email or club card
                // number leaves that request property at its default.
                if (!string.IsNullOrEmpty(_storedUserDetails.EmailAddress))
                {
                    request.EmailAddress = _storedUserDetails?.EmailAddress;
                }
                if (!string.IsNullOrEmpty(_storedUserDetails.ClubCardNumber))
                {
                    request.ClubCardNumber = _storedUserDetails?.ClubCardNumber;
                }
                var response = await _wishlistManager?.GetCharityListAsync(request, timeout);

                if (response != null)
                {
                    // Only the exact, case-sensitive string "SUCCESS" counts as success; any other
                    // status falls to the error dialog.
                    if (response.Status == "SUCCESS")
                    {
                        IsDataLoaded = true;
                        // Awaited inside the try, so an exception while filling properties or
                        // publishing the refresh reaches the general catch and shows the error
                        // dialog too.
                        await LoadDataAsync(response);
                    }
                    else
                    {
                        ShowError(
                        "Technical error", "Please try again later.");
                    }
                }
                else
                {
                    ShowError(
                    "Technical error", "Please try again later.");
                }

                IsBusy = !showLoadingIndicator;
            }
            catch (NotLoggedInException)
            {
                IsBusy = !showLoadingIndicator;
            }
            catch (System.Exception)
            {
                IsBusy = !showLoadingIndicator;
                ShowError(
                    "Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = !showLoadingIndicator;
            }

        }


        /// <summary>
        /// Non-empty server texts win for the title and description, and fixed fallback strings are
        /// used otherwise. The image url and both cashback amounts are copied as they come, null
        /// included.
        /// </summary>
        private async Task LoadDataAsync(CharityListResponse response)
        {
           
            if (!string.IsNullOrEmpty(response.DonateCashbackHeaderTitle))
            {
                DonateCashbackTitleMessage = response.DonateCashbackHeaderTitle;
            }
            else
            {
                DonateCashbackTitleMessage = "Here’s how you can lend a helping hand";
            }

            if (!string.IsNullOrEmpty(response.DonateCashbackHeaderDescription))
            {
                DonateCashbackDescriptionMessage = response.DonateCashbackHeaderDescription;
            }
            else
            {
                DonateCashbackDescriptionMessage = "Donate your cashback to one of these charities and help us make a difference.";
            }

            DonateCashbackImageUrl = response.DonateCashbackImageUrl;
            Cashback = response.CashbackAvailableToDonate;
            CashbackDonated = response.CashbackDonated;

            if (response.CharityList != null)
                Charities = response.CharityList;

            // Runs after every property is set, so listeners of the refresh message read the
            // loaded values.
            await RefreshViewAsync();

        }

        public async Task RefreshViewAsync()
        {    
            // The delay is 1000 milliseconds, so the message goes out about one second after the
            // data is in place.
            await Task.Delay(1000);
            // Subscribers to RefreshDonateCashbackView receive this view model as the message
            // sender.
            _messenger.Publish(new RefreshDonateCashbackView(this));
        }


        /// <summary>
        /// selectedItem must be a valid index into a loaded Charities list. The donor's club card
        /// and email come from the base class's _userSettings, and the four charity fields come
        /// from the chosen row.
        /// </summary>
        private async Task DonateToCharityAsync(int selectedItem)
        {
            var donor = new CharityDetailsRequest();
            donor.ClubCardID = _userSettings.ClubCardNumber;
            donor.EmailAddress = _userSettings.EmailAddress;
            donor.CharityAccountID = Charities[selectedItem].CharityID;
            donor.CharityMemberAccount = Charities[selectedItem].CharityMemberAccount;
            donor.CharityReasonCode = Charities[selectedItem].CharityReasonCode;
            donor.CharityStoreID = Charities[selectedItem].CharityStoreID;

            // The null second argument passes no presentation bundle with the
            // CharityDetailsRequest.
            await _navigationService.Navigate<Renroren.ViewModels.DonateCashback.HelpingHandTrustViewModel,CharityDetailsRequest>(donor, null);
        }
    }
}
