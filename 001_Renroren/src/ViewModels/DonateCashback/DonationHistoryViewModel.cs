/*
 * Shows a user's cashback donation history and lets the list be narrowed to one charity. Prepare
 * stores an optional charity name and starts GetCharityDetailsAsync, which requests the history
 * for the stored card number and email address. On a SUCCESS status, LoadDataAsync fills a static
 * full list, shows it, and applies the filter for any map entry whose Value matches the stored
 * name. SelectedCharityAsync swaps the shown list for a filtered copy, and RefreshViewAsync
 * publishes a messenger message one second later.
 */
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.DonateCashback;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace Renroren.ViewModels.DonateCashback
{
    public class DonationHistoryViewModel : BaseViewModel<string>
    {
        private readonly IMvxNavigationService _navigationService;

        private readonly IWishListManager _wishlistManager;
        private readonly IUserSettings _storedUserDetails;
        private IMvxMessenger _messenger;

        /// <summary>
        /// Default filter label; Prepare overwrites it with a non-empty parameter, and
        /// LoadDataAsync compares it with each map entry's Value to pick the first filter.
        /// </summary>
        public string CharityName = "All donations";
        private ObservableCollection<CharityDetailsMap> _CharityDetailsMaps;


        /// <summary>
        /// Static, so the unfiltered history loaded by one instance is seen by every instance until
        /// the next successful load replaces it; filtering always starts from this list.
        /// </summary>
        public static ObservableCollection<CharityHistoryList> _CharityHistoryData = new ObservableCollection<CharityHistoryList>();
        private ObservableCollection<CharityHistoryList> _CharityHistoryList = new ObservableCollection<CharityHistoryList>();

        public DonationHistoryViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IMvxMessenger messenger,
            IEventLogger eventLogger, IWishListManager wishListManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;

            _wishlistManager = wishListManager;
            _storedUserDetails = userSettings;
            _messenger = messenger;
            Heading = "Donate cashback";
        }

        public ObservableCollection<CharityDetailsMap> CharityDetailsMaps
        {
            get { return _CharityDetailsMaps ?? (_CharityDetailsMaps= new ObservableCollection<CharityDetailsMap>()); }
            set
            {
                _CharityDetailsMaps = value;
                RaisePropertyChanged(() => CharityDetailsMaps);
            }
        }
        public ObservableCollection<CharityHistoryList> CharityHistoryList
        {
            get { return _CharityHistoryList?? (_CharityHistoryList = new ObservableCollection<CharityHistoryList>()); }
            set
            {
                _CharityHistoryList = value;
                RaisePropertyChanged(() => CharityHistoryList);
            }
        }
        public static ObservableCollection<CharityHistoryList> CharityHistoryData
        {
            get { return _CharityHistoryData; }
            set { _CharityHistoryData = value; }
        }

        public async void GetCharityDetailsAsync()
        {
            try
            {
                IsBusy = true;
                // Only the card number and email address are sent; every charity field is an empty
                // string.
                var req = new CharityHistoryRequest { ClubCardID = _storedUserDetails.ClubCardNumber, EmailID = _storedUserDetails.EmailAddress, CharityAccountID = "", CharityMemberAccount = "", CharityReasonCode = "", CharityStoreID = "" };
                var response = await _wishlistManager?.CharityHistoryAsync(req, 1);
                IsBusy = false;
                // Any status other than SUCCESS shows the technical error and leaves both lists as
                // they are.
                if (response.Status == "SUCCESS")
                {
                    await LoadDataAsync(response);
                }
                else
                {
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                ShowError("Connection error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }
        /// <summary>
        /// Runs synchronously: selectedItem indexes CharityDetailsMaps, and an out-of-range index
        /// throws inside the try, is caught and leaves the shown list unchanged.
        /// </summary>
        public void SelectedCharityAsync(int selectedItem)
        {
            try
            {
                var resoncode = CharityDetailsMaps[selectedItem].Key;
                // A Key of "all" shows the full list; any other key builds a new collection, e.g.
                // Key "X" keeps only entries whose ReasonCode is "X", so the static full list is
                // not modified.
                if (resoncode != "all")
                {
                    var SelectedCharity = new ObservableCollection<CharityHistoryList>();
                    if (CharityHistoryData != null)
                    {
                        foreach (var item in CharityHistoryData.Where(x => x.ReasonCode.Equals(resoncode)))
                        {
                            SelectedCharity.Add(item);
                        }
                        CharityHistoryList = SelectedCharity;

                    }
                    else
                    {
                        CharityHistoryList = CharityHistoryData;
                    }
                }
                else
                {
                    CharityHistoryList = CharityHistoryData;
                }
            }
            catch (Exception)
            {
            }
        }
        private async Task LoadDataAsync(CharityHistoryResponse response)
        {
            // The server's order is reversed before display.
            CharityHistoryData = new ObservableCollection<CharityHistoryList>(response.CharityHistoryList.Reverse());

            CharityHistoryList = CharityHistoryData;            
            CharityDetailsMaps = response.CharityDetailsMaps;
            // Each entry whose Value equals CharityName applies its filter, so with duplicates the
            // last match wins and with no match the full list stays shown. E.g. Prepare("Trust")
            // with "Trust" as the Value at index 2 calls SelectedCharityAsync(2).
            for (int i = 0; i < CharityDetailsMaps.Count; i++)
            {
                if(CharityName== CharityDetailsMaps[i].Value)
                {
                    SelectedCharityAsync(i);
                }
            }
            await RefreshViewAsync();
        }
        /// <summary>
        /// Waits one second, then publishes RefreshCharityHistoryView with this view model as
        /// sender.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(1000);
            _messenger.Publish(new RefreshCharityHistoryView(this) { });
        }
        public override string AnalyticsPageTitle => "Donate cashback";
        public override void Start() { base.Start(); }

        /// <summary>
        /// A null or empty parameter keeps the default CharityName; the load is started without
        /// awaiting, so Prepare returns before data arrives.
        /// </summary>
        public override void Prepare(string parameter)
        {
            if (!string.IsNullOrEmpty(parameter))
            {
                CharityName =parameter;
            }
            GetCharityDetailsAsync();
        }
    }
}
