/*
 * Loads the signed-in user's bill payment history by email address, shows it in
 * BillPaymentHistoryList, and opens the transaction status page for a chosen order. Start clears
 * stored bill payment data and then starts the async void history load without waiting for it. A
 * null response or an exception clears the cached bill payment data and shows an error. A
 * successful response replaces the list and publishes a refresh message after a one-second delay.
 * HistoryDetailsCommand looks up the chosen order's details by its order code and passes them on.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Renroren.Constants;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.BillPayment;
using Renroren.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Xamarin.Essentials;

namespace Renroren.ViewModels.BillPayments
{
    public class PaymentHistoryViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserSettings _storedUserDetails;
        private readonly IBillPaymentsManager _billPaymentsManager;
        private IMvxMessenger _messenger;
        private ObservableCollection<OrderDataList> _BillPaymentHistoryList;
        private IMvxCommand _HistoryCommand;
        public IMvxAsyncCommand<int> _HistoryDetailsCommand;
        public PaymentHistoryViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, 
            IUserSettings userSettings, IPharmacyManager pharmacyManager,  IMvxMessenger messenger, IEventLogger eventLogger,
           IWishListManager wishListManager, IBillPaymentsManager billPaymentsManager, IPushNotificationManager pushNotificationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            _storedUserDetails = userSettings;
            _billPaymentsManager = billPaymentsManager;
            _messenger = messenger;
            Heading = "Bills & Prepaid Services";
        }
        public ObservableCollection<OrderDataList> BillPaymentHistoryList
        {
            // Created empty on first read, so the view and the index lookups never see null before
            // the history loads.
            get => _BillPaymentHistoryList ?? (_BillPaymentHistoryList = new ObservableCollection<OrderDataList>());
            set
            {
                _BillPaymentHistoryList = value;
                RaisePropertyChanged(nameof(BillPaymentHistoryList));
            }
        }
        /// <summary>
        /// Navigates to the pay bills page without awaiting the navigation task.
        /// </summary>
        public IMvxCommand HistoryCommand => _HistoryCommand ?? (_HistoryCommand = new MvxCommand(
            () => { _navigationService.Navigate<PayBillsViewModel>(); }));
        /// <summary>
        /// The command parameter is the index of the tapped row in BillPaymentHistoryList.
        /// </summary>
        public IMvxAsyncCommand<int> HistoryDetailsCommand => _HistoryDetailsCommand ?? (_HistoryDetailsCommand = new MvxAsyncCommand<int>(HistoryDetailsAsync));
        public override string AnalyticsPageTitle => "Pay Bills";
        public override void Prepare(object parameter)
        {
        }
        public override void Start()
        {
            base.Start();
            // Runs before the load starts, so data left from an earlier payment is cleared first.
            PushNotificationTempDatabase.ClearBillPaymentData();
            // GetBillPaymentHistoryAsync is async void, so Start returns while the request is
            // still running.
            GetBillPaymentHistoryAsync();
        }
        public async void GetBillPaymentHistoryAsync()
        {
            try
            {
                IsBusy = true;
                var request = new GetOrderRequest
                {
                    UserEmail = _storedUserDetails.EmailAddress,
                };

                var response = await _billPaymentsManager?.GetHistoryAsync(request);
                IsBusy = false;

                // A null response gets the same handling as an exception: the cache is cleared and
                // a generic error is shown.
                if (response != null)
                {
                    await LoadDataAsync(response);
                }
                else
                {
                    await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task LoadDataAsync(GetHistoryResponse response)
        {
            // Replaces the whole collection with the server's list. The setter raises
            // PropertyChanged for the binding.
            BillPaymentHistoryList = response.OrderDataList;
            await RefreshViewAsync();
        }
        /// <summary>
        /// Waits one second and then publishes RefreshPaymentHistoryView with this view model as
        /// the sender.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(1000);
            _messenger.Publish(new RefreshPaymentHistoryView(this));

        }
        /// <summary>
        /// An index outside BillPaymentHistoryList throws before any request is made, and the
        /// general catch shows the "try again later" error.
        /// </summary>
        private async Task HistoryDetailsAsync(int selectedItem)
        {
            try
            {
                IsBusy = true;
                var request = new UtilityOrderDetailsRequest
                {
                    RenrorenOrderCode = BillPaymentHistoryList[selectedItem].RenrorenOrderCode,
                    UserEmail = _storedUserDetails.EmailAddress,
                };

                var response = await _billPaymentsManager?.GetUtilityOrderDetailsAsync(request);
                IsBusy = false;
                if (response != null)
                {

                    // The order details are copied into a new response and paired with the fixed
                    // marker "historyPage" as the tuple's second item.
                    var responseObj = new Tuple<UtilityOrderDetailsResponse, string>(new UtilityOrderDetailsResponse
                    {
                        OrderData = response.OrderData,
                        DataResponse = response.DataResponse
                    }, "historyPage");
                    await _navigationService.Navigate<TransactionStatusViewModel, Tuple<UtilityOrderDetailsResponse, string>>(responseObj);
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
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
