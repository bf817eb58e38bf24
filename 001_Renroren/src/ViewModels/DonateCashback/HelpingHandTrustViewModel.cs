/*
 * Shows one charity's details and the user's cashback balances, and sends a cashback donation to
 * that charity. Prepare copies the incoming request's identifiers into private fields and starts
 * GetCharityDetailsAsync, whose SUCCESS response LoadDataAsync copies into bound properties before
 * a delayed refresh message. DonateCommand runs the rules from ConfigureValidation, sends a
 * donation built from the stored user settings plus the charity identifiers kept by Prepare, and
 * on SUCCESS flips the two visibility flags, updates both balances and drops two cached responses.
 * Other commands share a fixed text, open a link, or open the donation history filtered by a
 * charity name.
 */
using Akavache;
using Renroren.Constants;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.DonateCashback;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmValidation;
using System;
using System.Globalization;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace Renroren.ViewModels.DonateCashback
{
    public class HelpingHandTrustViewModel : BaseValidationViewModel<CharityDetailsRequest>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserSettings _storedUserDetails;
        private readonly IWishListManager _wishlistManager;
        private IMvxMessenger _messenger;
        private bool _IsTransactionSucessVisibility;
        private string _AmountToDonateEntry;
        private string _CharityName;
        private string _CharityImageUrl;
        private string _CharityDescription;
        private string _cashbackAvailableToDonate;
        private string _cashbackDonated;
        private string _CharityKeyFacts;
        private IMvxAsyncCommand<string> _DonationHistoryViewCommand;
        private IMvxAsyncCommand _DonateCommand;
        private MvxCommand<string> _charityWebViewLinkCommand;
        private IMvxCommand _shareCommand;
        /// <summary>
        /// Identifiers copied from the navigation parameter in Prepare; all six go into the details
        /// request, and the account, member account and reason code also go into the donation
        /// request.
        /// </summary>
        string clubCardID = string.Empty;
        string emailAddress = string.Empty;
        string charityAccountID = string.Empty;
        string charityMemberAccount = string.Empty;
        string charityReasonCode = string.Empty;
        string charityStoreID = string.Empty;

        /// <summary>
        /// Starts true so the donate form is shown; a successful donation sets it false while
        /// IsTransactionSucessVisibility becomes true.
        /// </summary>
        private bool _IsDonateVisibility = true;

        public HelpingHandTrustViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IPharmacyManager pharmacyManager, IMvxMessenger messenger,
            IEventLogger eventLogger, IWishListManager wishListManager, IPushNotificationManager pushNotificationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;

            _wishlistManager = wishListManager;
            _messenger = messenger;
            Heading = "Donate cashback";
        }

        public bool IsTransactionSucessVisibility
        {
            get
            {
                return _IsTransactionSucessVisibility;
            }
            set
            {
                // Setting the same value again raises no change notification.
                if (value == _IsTransactionSucessVisibility)
                    return;
                _IsTransactionSucessVisibility = value;
                RaisePropertyChanged(() => IsTransactionSucessVisibility);
            }
        }
        public bool IsDonateVisibility
        {
            get
            {
                return _IsDonateVisibility;
            }
            set
            {
                if (value == _IsDonateVisibility)
                    return;
                _IsDonateVisibility = value;
                RaisePropertyChanged(() => IsDonateVisibility);
            }
        }

        public string AmountToDonateEntry
        {
            get { return _AmountToDonateEntry; }
            set
            {
                _AmountToDonateEntry = value;
                RaisePropertyChanged(() => AmountToDonateEntry);
            }
        }
        public string CharityName
        {
            get { return _CharityName; }
            set
            {
                _CharityName = value;
                RaisePropertyChanged(() => CharityName);
            }
        }
        public string CharityImageUrl
        {
            get { return _CharityImageUrl; }
            set
            {
                _CharityImageUrl = value;
                RaisePropertyChanged(() => CharityImageUrl);
            }
        }
        public string CharityDescription
        {
            get { return _CharityDescription; }
            set
            {
                _CharityDescription = value;
                RaisePropertyChanged(() => CharityDescription);
            }
        }
        public string CashbackAvailableToDonate
        {
            get { return _cashbackAvailableToDonate; }
            set { SetProperty(ref _cashbackAvailableToDonate, value); }
        }
        public string CashbackDonated
        {
            get { return _cashbackDonated; }
            set { SetProperty(ref _cashbackDonated, value); }
        }
        public string CharityKeyFacts
        {
            get { return _CharityKeyFacts; }
            set { SetProperty(ref _CharityKeyFacts, value); }
        }

        /// <summary>
        /// The string parameter is passed to DonationHistoryViewModel, whose Prepare uses it to
        /// filter the history to the charity with that name.
        /// </summary>
        public IMvxAsyncCommand<string> DonationHistoryViewCommand => _DonationHistoryViewCommand ?? (_DonationHistoryViewCommand = new MvxAsyncCommand<string>(DonationHistoryAsync));

        public IMvxAsyncCommand DonateCommand => _DonateCommand ?? (_DonateCommand = new MvxAsyncCommand(DonateAsync));

        public MvxCommand<string> CharityWebViewLinkCommand => _charityWebViewLinkCommand ?? (_charityWebViewLinkCommand = new MvxCommand<string>(OpenWebView));

        /// <summary>
        /// Opens the platform share sheet through Xamarin.Essentials with a fixed title and body
        /// text.
        /// </summary>
        public IMvxCommand ShareCommand => _shareCommand ?? (_shareCommand = new MvxCommand(async () =>
        {
            string title = "Brightway";
            string bodyText = "Hi. I thought you’d like to know that there is now a way to lend a helping hand by donating your Brightway rewards card cashback to charity.";
            string sharefacebookUrl = " ";

            await Share.RequestAsync(new ShareTextRequest
            {
                Text = bodyText,
                Title = title,
                Uri = sharefacebookUrl
            });
        }));

        /// <summary>
        /// async void, so the command does not wait for navigation; a null or empty URL does
        /// nothing, otherwise ShopOnlineViewModel receives the URL paired with a true flag.
        /// </summary>
        private async void OpenWebView(string websiteUrl)
        {
            if (!string.IsNullOrEmpty(websiteUrl))
            {
                var isFAQ = true;
                var websiteData = new Tuple<string, bool>(websiteUrl, isFAQ);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(websiteData);
            }

        }

        private async Task DonationHistoryAsync(string charityName)
        {
            await _navigationService.Navigate<DonationHistoryViewModel, string>(charityName);
        }
        /// <summary>
        /// async void started from Prepare; exceptions are caught here, with NotConnectedException
        /// getting its own warning and any other a generic connection error.
        /// </summary>
        private async void GetCharityDetailsAsync()
        {
            try
            {
                IsBusy = true;
                int meanType = 1;
                // Built only from the values Prepare stored; meanType 1 is passed through
                // unchanged.
                var charityDetailsRequest = new CharityDetailsRequest { ClubCardID = clubCardID, EmailAddress = emailAddress, CharityAccountID = charityAccountID, CharityMemberAccount = charityMemberAccount, CharityReasonCode = charityReasonCode, CharityStoreID = charityStoreID };
                var response = await _wishlistManager?.GetCharityDetailsAsync(charityDetailsRequest, meanType);
                // A null response and a non-SUCCESS status both show the same technical error
                // without changing any bound property.
                if (response != null)
                {
                    if (response.Status == "SUCCESS")
                    {
                        await LoadDataAsync(response);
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

                IsBusy = false;
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception ex)
            {
                ShowError("Connection error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task DonateAsync()
        {
            // Nothing is sent unless every rule added in ConfigureValidation passes.
            if (Validate())
            {
                try
                {
                    IsBusy = true;
                    // Card number and email come from the base class's user settings, not from the
                    // values Prepare stored; the charity identifiers and the entry text make up
                    // the rest.
                    var charityDonatationRequest = new CharityDonatationRequest
                    {
                        EmailId = _userSettings.EmailAddress,
                        ClubCardNumber = _userSettings.ClubCardNumber,
                        CharityAccountNumber = charityAccountID,
                        CharityMemberAccounttNumber = charityMemberAccount,
                        CharityReasonCode = charityReasonCode,
                        Amount = AmountToDonateEntry
                    };

                    var response = await _wishlistManager.CharityDonatationAsync(charityDonatationRequest).ConfigureAwait(false);
                    IsBusy = false;
                    if (response != null)
                    {
                        // Only a StatusCode of SUCCESS updates the screen; the balances are
                        // replaced with the values returned by the donation call rather than
                        // worked out locally.
                        if (response.StatusCode == "SUCCESS")
                        {
                            IsTransactionSucessVisibility = true;
                            IsDonateVisibility = false;
                            CashbackAvailableToDonate = response.UserTotalCashbackValue;
                            CashbackDonated = response.UsertotalCashbackDonatedValue;
                            await RefreshViewAsync();
                            // The cached charity list and donation history entries are dropped
                            // after a donation so later reads of those keys do not return
                            // pre-donation data.
                            await RemoveCacheData();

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
                catch (NotConnectedException)
                {
                    ShowNotConnectedWarning();
                }
                catch (Exception ex)
                {
                    ShowError("Connection error", "Please try again later.");
                }
                finally
                {
                    IsBusy = false;
                }
            }
        }
        /// <summary>
        /// Validation helper: true only when both the available balance and the entry parse and the
        /// entry is no larger than the balance.
        /// </summary>
        bool AmountToDonateIsCoveredByCashback()
        {
            // The balance string is split on 'R' and the text between the first and second 'R' is
            // parsed with the invariant culture; e.g. "R150.50" splits into "" and "150.50",
            // giving 150.50. A string with no 'R' or an unparsable part fails the rule.
            string[] availableParts = CashbackAvailableToDonate?.Split('R');
            if (availableParts == null || availableParts.Length < 2 || !decimal.TryParse(availableParts[1], NumberStyles.Number, CultureInfo.InvariantCulture, out decimal cashbackAvailableToDonate))
                return false;
            // Side effect: the entry itself is rewritten with commas replaced by dots, raising a
            // property change, so "12,5" becomes "12.5" and parses as 12.5 under the invariant
            // culture's dot separator.
            AmountToDonateEntry = AmountToDonateEntry.Replace(",", ".");
            if (decimal.TryParse(AmountToDonateEntry, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amountToDonate) && amountToDonate <= cashbackAvailableToDonate)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Parses the entry as it stands with the invariant culture and fails on text that does not
        /// parse or on any value of zero or below, e.g. "0" or "-3".
        /// </summary>
        bool AmountToDonateIsNotZeroValid()
        {
            if (!decimal.TryParse(AmountToDonateEntry, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal amountToDonate) || amountToDonate <= 0)
            {
                return false;
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// Invalidates the cached CharityListResponse and CharityHistoryResponse in Akavache's
        /// LocalMachine cache, flushing after each invalidation.
        /// </summary>
        private static async Task RemoveCacheData()
        {
            await BlobCache.LocalMachine.InvalidateObject<CharityListResponse>(CacheKey.CharityList.ToString());
            await BlobCache.LocalMachine.Flush();
            await BlobCache.LocalMachine.InvalidateObject<CharityHistoryResponse>(CacheKey.DonationHistoryDetails.ToString());
            await BlobCache.LocalMachine.Flush();
        }

        /// <summary>
        /// When CharityList has several items each one overwrites the four charity properties, so
        /// the last item is what is shown; a null list leaves them unchanged. The balances are set
        /// from the response either way.
        /// </summary>
        private async Task LoadDataAsync(CharityDetailsResponse response)
        {
            if (response.CharityList != null)
            {
                foreach (var item in (response.CharityList))
                {
                    CharityImageUrl = item.CharityImage;
                    CharityDescription = item.CharityDescription;
                    CharityKeyFacts = item.CharityKeyfacts;
                    CharityName = item.CharityName;                    
                }
            }
            CashbackAvailableToDonate = response.UserTotalCashbackValue;
            CashbackDonated = response.UsertotalCashbackDonatedValue;            
            await RefreshViewAsync();
        }
        /// <summary>
        /// Waits one second and then publishes RefreshCharityDetailsView with this view model as
        /// sender; both the details load and a successful donation call it.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(1000);
            _messenger.Publish(new RefreshCharityDetailsView(this) { });
        }

        /// <summary>
        /// Three rules on the same property: a value is required, the amount may not exceed the
        /// available balance, and the amount must be above zero.
        /// </summary>
        protected override void ConfigureValidation()
        {
            try
            {
                Validator.AddRequiredRule(() => AmountToDonateEntry, "Please enter cashback value");
                // The Length check keeps an empty entry from reaching the balance comparison.
                Validator.AddRule(() => AmountToDonateEntry,
                 () =>
                 RuleResult.Assert((AmountToDonateEntry.Length > 0) && AmountToDonateIsCoveredByCashback(), "Insufficient cashback available"));
                Validator.AddRule(() => AmountToDonateEntry,
                 () =>
                 RuleResult.Assert(AmountToDonateIsNotZeroValid(), "Please enter valid cashback value"));                
            }
            catch (Exception ex)
            {
            }
        }
        public override string AnalyticsPageTitle => "Donate cashback";
        public override void Start() { base.Start(); }

        /// <summary>
        /// Expects a non-null request; its six identifiers are stored before the details load is
        /// started without awaiting, so Prepare returns before data arrives.
        /// </summary>
        public override void Prepare(CharityDetailsRequest parameter)
        {
            clubCardID = parameter.ClubCardID;
            emailAddress = parameter.EmailAddress;
            charityAccountID = parameter.CharityAccountID;
            charityMemberAccount = parameter.CharityMemberAccount;
            charityReasonCode = parameter.CharityReasonCode;
            charityStoreID = parameter.CharityStoreID;
            GetCharityDetailsAsync();


        }
    }
}
