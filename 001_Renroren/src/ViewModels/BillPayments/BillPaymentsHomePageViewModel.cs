/*
 * Loads the signed-in user's bill and prepaid services and turns a tap on one of them into
 * navigation to the matching payment page. Start clears bill-payment data held in
 * PushNotificationTempDatabase, then starts GetBillPaymentInfoAsync without awaiting it. On a
 * SUCCESS response, LoadDataAsync copies the header texts and the service list into bindable
 * properties, and RefreshViewAsync publishes a refresh message one second later. When an item is
 * chosen, BillTypeAsync writes its Type and Uid to Xamarin.Essentials Preferences before
 * navigating, and that is how the next page learns which service it serves.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.BillPayment;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Xamarin.Essentials;

namespace Renroren.ViewModels.BillPayments
{
    public class BillPaymentsHomePageViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IBillPaymentsManager _billPaymentsManager;
        /// <summary>
        /// Read only for the EmailAddress sent with the services request.
        /// </summary>
        private readonly IUserSettings _storedUserDetails;
        /// <summary>
        /// Used only by RefreshViewAsync to publish RefreshBillPaymentHomeView.
        /// </summary>
        private IMvxMessenger _messenger;
        private string _LastUpdated;
        private string _PaymentHistoryText;
        private string _PaymentHistoryCount;
        private ObservableCollection<BillPaymentItem> _BillPaymentList;

        public BillPaymentsHomePageViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IPharmacyManager pharmacyManager, IMvxMessenger messenger, IEventLogger eventLogger, IBillPaymentsManager billPaymentsManager, IPushNotificationManager pushNotificationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            _storedUserDetails = userSettings;
            _billPaymentsManager = billPaymentsManager;
            _messenger = messenger;
            Heading = "Bills & Prepaid Services";
        }

        public string LastUpdated
        {
            get => _LastUpdated;
            set
            {
                _LastUpdated = value;
                RaisePropertyChanged(() => LastUpdated);
            }
        }

        public string PaymentHistoryText
        {
            get => _PaymentHistoryText;
            set
            {
                _PaymentHistoryText = value;
                RaisePropertyChanged(() => PaymentHistoryText);
            }
        }

        public string PaymentHistoryCount
        {
            get => _PaymentHistoryCount;
            set
            {
                _PaymentHistoryCount = value;
                RaisePropertyChanged(() => PaymentHistoryCount);
            }
        }

        public ObservableCollection<BillPaymentItem> BillPaymentList
        {
            // Creates an empty collection on first read, so bindings and BillTypeAsync never index
            // a null list before data arrives; the setter swaps the whole instance instead of
            // adding items.
            get => _BillPaymentList ?? (_BillPaymentList = new ObservableCollection<BillPaymentItem>());
            set
            {
                _BillPaymentList = value;
                RaisePropertyChanged(() => BillPaymentList);
            }
        }

        private IMvxAsyncCommand _HistoryCommand;
        /// <summary>
        /// Built on first access and cached, so the view binds to the same command instance every
        /// time.
        /// </summary>
        public IMvxAsyncCommand HistoryCommand => _HistoryCommand ?? (_HistoryCommand = new MvxAsyncCommand(PaynemtHistoryAsync));

        private async Task PaynemtHistoryAsync()
        {
            await _navigationService.Navigate<PaymentHistoryViewModel>();
        }

        private IMvxAsyncCommand<int> _BillTypeCommand;
        public IMvxAsyncCommand<int> BillTypeCommand => _BillTypeCommand ?? (_BillTypeCommand = new MvxAsyncCommand<int>(BillTypeAsync));

        /// <summary>
        /// selectedItem is an index into BillPaymentList; an index outside the list throws inside
        /// the try and ends in the "Connection error" dialog, and a Type matching none of the four
        /// strings leaves the page where it is.
        /// </summary>
        private async Task BillTypeAsync(int selectedItem)
        {
            try
            {
                if (BillPaymentList[selectedItem].Type == "BILLPAYMENT")
                {
                    // PayBillsViewModel reads both keys in its field initializers, so they must be
                    // written before Navigate constructs that page.
                    Preferences.Set("billpaymenttype", BillPaymentList[selectedItem].Type);
                    Preferences.Set("uid", BillPaymentList[selectedItem].Uid);
                    await _navigationService.Navigate<PayBillsViewModel>();
                }
                else if (BillPaymentList[selectedItem].Type == "PREPAIDELECTRICITY")
                {
                    Preferences.Set("billpaymenttype", BillPaymentList[selectedItem].Type);
                    Preferences.Set("uid", BillPaymentList[selectedItem].Uid);
                    await _navigationService.Navigate<PrepaidViewModel>();
                }
                else if (BillPaymentList[selectedItem].Type == "TRAFFICFINES")
                {
                    Preferences.Set("billpaymenttype", BillPaymentList[selectedItem].Type);
                    Preferences.Set("uid", BillPaymentList[selectedItem].Uid);
                    await _navigationService.Navigate<PayTrafficFineViewModel>();
                }
                else if (BillPaymentList[selectedItem].Type == "DSTV")
                {
                    Preferences.Set("billpaymenttype", BillPaymentList[selectedItem].Type);
                    Preferences.Set("uid", BillPaymentList[selectedItem].Uid);
                    await _navigationService.Navigate<PayDstvViewModel>();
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
                // Clears the busy flag on every exit path, including after a navigation completes
                // or fails.
                IsBusy = false;
            }
        }

        public override string AnalyticsPageTitle { get; } = "Pay Bills";

        /// <summary>
        /// Takes no parameter; all data for this page is fetched in Start.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }

        public override void Start()
        {
            base.Start();
            // Drops in-memory bill-payment data before the fresh fetch so stale values are not
            // shown alongside the new ones.
            PushNotificationTempDatabase.ClearBillPaymentData();
            // Not awaited, so Start returns while the request is still running; every error is
            // handled inside the called method.
            GetBillPaymentInfoAsync();
        }

        private IMvxCommand _FinishCommand;
        public IMvxCommand FinishCommand => _FinishCommand ?? (_FinishCommand = new MvxCommand(() => _navigationService.Navigate<GlobalNavigationViewModel>()));

        /// <summary>
        /// async void so Start can fire it; no exception can reach a caller, which is why every
        /// failure is caught and shown here.
        /// </summary>
        public async void GetBillPaymentInfoAsync()
        {

            try
            {

                IsBusy = true;

                var request = new GetBillPaymentsRequest
                {
                    EmailAddress = _storedUserDetails.EmailAddress
                };

                var response = await _billPaymentsManager?.FetchBillPayServicesAsync(request, 1);
                // Busy is cleared before the list is loaded, and the finally block clears it again
                // on the error paths.
                IsBusy = false;
                // Only a Status of exactly "SUCCESS" loads data; a null response or any other
                // status clears both the cached and the in-memory bill-payment data and shows a
                // technical error.
                if (response != null && response?.Status == "SUCCESS")
                {
                    await LoadDataAsync(response);
                }
                else
                {
                    await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                    PushNotificationTempDatabase.ClearBillPaymentData();
                    ShowError("Technical error", "Please try again later.");
                }
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception)
            {
                // An unexpected failure gets the same cleanup and message as a failed status.
                await PushNotificationTempDatabase.ClearBillPaymentCachedAsync();
                PushNotificationTempDatabase.ClearBillPaymentData();
                ShowError("Technical error", "Please try again later.");
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task LoadDataAsync(GetBillPaymentsResponse response)
        {

            // A null or empty PaymentHistory label falls back to "Payment History"; LastUpdate and
            // HistoryCount are copied with no fallback, so they may become null.
            if (!string.IsNullOrEmpty(response.PaymentHistory))
            {
                PaymentHistoryText = response.PaymentHistory;
            }
            else
            {
                PaymentHistoryText = "Payment History";
            }
            LastUpdated = response.LastUpdate;
            PaymentHistoryCount = response.HistoryCount;
            // Replacing the collection raises one BillPaymentList change, so the view rebinds the
            // whole list at once.
            BillPaymentList = response.BillPayServices;

            await RefreshViewAsync();
        }

        /// Activity Refresh
        public async Task RefreshViewAsync()
        {
            // Waits one second, then publishes RefreshBillPaymentHomeView carrying this view
            // model, after all the new property values have been set.
            await Task.Delay(1000);
            _messenger.Publish(new RefreshBillPaymentHomeView(this));
        }
    }
}
