/*
 * Loads customer loyalty data and shows the cashback reward balance and history next to the
 * Renroren points balance and transaction list. Start runs GetCustomerDetailsAsync without a busy
 * indicator. A non-null response sets IsDataLoaded and stores the customer id, then
 * LoadDataFromCustomerResponseObject maps the cashback and points sections separately. The
 * resulting lists are shared with the two child view models built in the constructor. A
 * not-logged-in result logs out and returns to the start screen; other failures show a profile or
 * generic error, while lost connectivity stays silent. The club card button behaves as on the
 * partner points screen.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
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
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class PointsAndCashBackViewModel : BaseViewModel<object>
    {
        private readonly ICustomerManager _customerManager;
        private readonly IMvxNavigationService _navigationService;
       
        /// <summary>
        /// Public field set to a marker string when mapping starts; it raises no change
        /// notification.
        /// </summary>
        public string CustomerDetailResponse;
        private ObservableCollection<CashbackReward> _cashbackRewardsList;
        private bool _isDataLoaded;
        private int _pointsActivityTotal;
        private string _pointsActivityTotalValue;
        private bool _pageAllowsClubCardInTopBar;
        private decimal _cashback;
        private string _cashbackValue;
        /// <summary>
        /// Becomes true as soon as a points statement exists, even when it has no transactions.
        /// </summary>
        private bool _isPointsActivityDataVisible;
        private DateTime _pointsActivityFromDate;
        private DateTime _pointsActivityToDate;
        /// <summary>
        /// Transaction rows in the order they were received; the same collection instance is handed
        /// to RenrorenPointsActivity.
        /// </summary>
        private ObservableCollection<RenrorenPoints> _renrorenPointsList;

       

        public PointsAndCashBackViewModel(IMvxLogProvider logProvider,
            ICustomerManager customerManager,
            IAuthenticationManager authenticationManager,
            IUserSettings userSettings,
            IPharmacyManager pharmacyManager, IMvxMessenger messenger, IEventLogger eventLogger,IMvxNavigationService navigationService) :
            base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Renroren Points";
            _customerManager = customerManager;
          
            // Built once here; loading replaces the collections inside them, so bindings to
            // CashbackRewards and RenrorenPointsActivity keep pointing at the same objects.
            CashbackRewards = new CashbackRewardsViewModel();
            RenrorenPointsActivity = new RenrorenPointsViewModel();
            PageAllowsClubCardInTopBar = true;
            _navigationService = navigationService;
        }

        public ObservableCollection<CashbackReward> CashbackRewardsList
        {
            get { return _cashbackRewardsList; }
            set
            {
                SetProperty(ref _cashbackRewardsList, value);
            }
        }

        public bool IsDataLoaded
        {
            get { return _isDataLoaded; }
            set
            {
                SetProperty(ref _isDataLoaded, value);
            }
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

        public bool PageAllowsClubCardInTopBar
        {
            get { return _pageAllowsClubCardInTopBar; }
            set { SetProperty(ref _pageAllowsClubCardInTopBar, value); }
        }

        public bool ShowClubCardInTopBar
        {
            get { return PageAllowsClubCardInTopBar && HasClubCard; }
        }

        public override string AnalyticsPageTitle => "ClubCard Partners";

        public decimal Cashback
        {
            get { return _cashback; }
            set
            {
                SetProperty(ref _cashback, value);
            }
        }

        public string CashbackValue
        {
            get { return _cashbackValue; }
            set
            {
                SetProperty(ref _cashbackValue, value);
            }
        }

        public bool IsPointsActivityDataVisible
        {
            get { return _isPointsActivityDataVisible; }
            set { SetProperty(ref _isPointsActivityDataVisible, value); }
        }

        public DateTime PointsActivityFromDate
        {
            get { return _pointsActivityFromDate; }
            set
            {
                if (this.SetProperty(ref _pointsActivityFromDate, value))
                {
                    RaisePropertyChanged(() => PointsActivityPeriod);
                }
            }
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
            // Both dates go through ToLocalTime and are formatted with the invariant culture as
            // "dd MMM yyyy - dd MMM yyyy " with a trailing space.
            get { return PointsActivityFromDate.ToLocalTime().ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " - " + PointsActivityToDate.ToLocalTime().ToString("dd MMM yyyy", CultureInfo.InvariantCulture) + " "; }
        }

        public ObservableCollection<RenrorenPoints> RenrorenPointsList
        {
            get { return _renrorenPointsList; }
            set { SetProperty(ref _renrorenPointsList, value); }
        }

        public IMvxCommand ViewClubCardCommand
        {
            get
            {
                return new MvxCommand(ShowClubCardOrJoinClubCard);
            }
        }

        /// <summary>
        /// Card holders see their card through the base class command; everyone else is sent to the
        /// club card web page.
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

        /// <summary>
        /// Async void, so callers cannot await it; null or empty links are ignored.
        /// </summary>
        private async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                var urlView = new Tuple<string, bool>(webViewLink, true);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(urlView);
            }
        }

        public CashbackRewardsViewModel CashbackRewards { get; private set; }
        public RenrorenPointsViewModel RenrorenPointsActivity { get; private set; }

     
        public override async void Start()
        {
            base.Start();
            // Passing false keeps IsBusy false for this automatic load.
            await GetCustomerDetailsAsync(false);
        }

        public override void Prepare(object parameter)
        {
           
        }

        /// <summary>
        /// Maps the loyalty part of the response. The cashback and points sections each depend only
        /// on their own node, but an exception in the cashback section skips the points section,
        /// because one catch covers both.
        /// </summary>
        private void LoadDataFromCustomerResponseObject(CustomerResponse customerDetails)
        {
            try
            {
                CustomerDetailResponse = "Contains Data";

                var loyaltyDetails = customerDetails?.LoyaltyDetails;

                if (loyaltyDetails != null)
                {
                    // Null when either the CBR statement or its account is missing; in that case
                    // the cashback values stay as they were and CashbackValue shows "R0".
                    var cbrStatement = loyaltyDetails.CbrStatement?.AfricaCbrAccount;
                    int total = 0;
                    if (cbrStatement != null)
                    {
                        Cashback = cbrStatement.CbrBalance.ParseDecimal();
                        // The cast drops the fraction: a balance of 45.90 gives 45, so
                        // CashbackValue becomes "R45".
                        total = (int)Cashback;
                        // Sorted newest issue date first. The transaction list is read without a
                        // null check, so a missing list throws and the shared catch ends the whole
                        // mapping.
                        CashbackRewardsList = new ObservableCollection<CashbackReward>(cbrStatement.CbrTransactionList
                                            .OrderByDescending(r => r.IssueDate)
                                            .Select(r => new CashbackReward
                                            {
                                                Amount = r.AmountIssued.ParseDecimal(),
                                                IssueDate = r.IssueDate,
                                                ExpiryDate = r.ExpiryDate
                                            }));
                        // The child view model gets the same collection instance, not a copy,
                        // along with the balance.
                        CashbackRewards.CashbackRewards = CashbackRewardsList;
                        CashbackRewards.Cashback = Cashback;
                    }
                    CashbackValue = "R" + total;

                    int actTotal = 0;

                    var pointsStatement = loyaltyDetails.PointsStatement;

                    if (pointsStatement != null)
                    {
                        var transactionList = pointsStatement.AfricaAccount?.Transactions?.TransactionList;
                        // Set before the bucket and transaction checks, so the period panel shows
                        // even when both are missing.
                        IsPointsActivityDataVisible = true;
                        PointsActivityFromDate = pointsStatement.StartDate;
                        PointsActivityToDate = pointsStatement.EndDate;

                        var pointsBuckets = pointsStatement.AfricaAccount?.PointsBuckets?.PointList;
                        if (pointsBuckets != null)
                        {
                            foreach (var pointBucket in pointsBuckets)
                            {
                                // string.Equals is an ordinal, case-sensitive comparison; if
                                // several buckets match, the last one wins, and with no match
                                // PointsActivityTotal keeps its previous value, which is 0 on the
                                // first load.
                                if (pointBucket.Name.Equals("Renroren Points"))
                                {
                                    PointsActivityTotal = pointBucket.Value.ParseInt();
                                }
                            }
                        }
                        // Copied after the bucket loop, so it reflects whichever bucket matched
                        // last.
                        actTotal = PointsActivityTotal;

                        if (transactionList != null)
                        {
                            // Earned points are parsed as integers and spent amounts as decimals,
                            // one row per transaction.
                            RenrorenPointsList = new ObservableCollection<RenrorenPoints>(transactionList
                                .Select(c => new RenrorenPoints
                                {
                                    Location = c.Location,
                                    Date = c.Date,
                                    Points = c.Earned.ParseInt(),
                                    Spent = c.Spent.ParseDecimal()
                                }));

                            RenrorenPointsActivity.RenrorenPoints = RenrorenPointsList;
                        }
                    }

                    // "0" when there is no points statement; otherwise the matched bucket value,
                    // for example "320".
                    PointsActivityTotalValue = actTotal.ToString();
                }
            }
            catch (Exception ex)
            {
                // The exception is discarded without logging, and fields already set remain.
                ex.ToString();
            }
        }

        /// <summary>
        /// Fetches customer details, optionally showing the busy indicator while waiting, then maps
        /// the data or handles the failure.
        /// </summary>
        private async Task GetCustomerDetailsAsync(bool showLoadingIndicator)
        {
            IsBusy = showLoadingIndicator;
            try
            {
                int errorViewcontrol = 0;

                try
                {
                    var customerDetails = await _customerManager.GetCustomerDetailsAsync().ConfigureAwait(false);
                    // Cleared right after the response arrives, before mapping, so the indicator
                    // never covers the mapping work.
                    IsBusy = false;
                    if (customerDetails != null)
                    {
                        // Set before mapping, so the data counts as loaded even if the mapping
                        // stops partway.
                        IsDataLoaded = true;
                        _userSettings.HybrisId = customerDetails?.CustomerId;
                        LoadDataFromCustomerResponseObject(customerDetails);
                    }

                }
                catch (NotLoggedInException)
                {
                    // Logout and navigation are deferred to the switch below, after the exception
                    // handling is done.
                    errorViewcontrol = 1;
                }
                catch (NotConnectedException)
                {
                    IsBusy = false;
                    // not important enough to show message
                }
                catch (Exception ex)
                {
                    IsBusy = false;
                    // The profile dialog appears only when the message contains this text; any
                    // other failure opens the generic error screen.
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

                switch (errorViewcontrol)
                {
                    case 1:
                        IsBusy = false;
                        await _authenticationManager.Logout().ConfigureAwait(false);
                        // The "__CLEAR_STACK__" key is passed with an empty value so the start
                        // screen opens with the navigation stack cleared.
                        var bundle = new MvxBundle(new System.Collections.Generic.Dictionary<string, string>() { { "__CLEAR_STACK__", string.Empty } });
                        await _navigationService.Navigate<StartViewModel>(bundle);
                        break;
                }

            }
            finally
            {
                // Ensures IsBusy ends false on every path, including after logout.
                IsBusy = false;
            }
        }

        /// <summary>
        /// Sends six strings to the error screen as one tuple: title, message, call-us text, two
        /// contact numbers and an empty final item. The navigation call is not awaited.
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
