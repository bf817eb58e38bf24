/*
 * Lets the user pick one of three payment methods for a bill, then asks the bill payments manager
 * to start a payment and opens the returned payment page. The amount arrives through Prepare,
 * while biller, bill and customer details are read from Preferences when the view model is built.
 * The three radio commands share one handler that keeps a single method checked and records its
 * payment type code. PayNowCommand then builds an InitiatePaymentRequest from that code, the
 * amount and the user settings. On a "Success" status the response guid is saved to Preferences,
 * and the page address is passed with a bill flag to OnlineBillPaymentViewModel.
 */
using System;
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
    public class SelectPaymentViewModel : BaseViewModel<string>
    {
        private readonly IMvxNavigationService _navigationService;
        private readonly IUserSettings _storedUserDetails;
        private readonly IBillPaymentsManager _billPaymentsManager;
        private IMvxMessenger _messenger;
        private string amountToPay = string.Empty;
        /// <summary>
        /// Field initializers run once per instance, so these values are read from Preferences at
        /// construction and later changes to Preferences are not seen here. Each falls back to an
        /// empty string when its key is absent.
        /// </summary>
        private string billPaymentType = Preferences.Get("billpaymenttype", string.Empty);
        private string billerName = Preferences.Get("billername", string.Empty);
        private string billNumber = Preferences.Get("billnumber", string.Empty);
        private string uiReferenceNumber = Preferences.Get("uireferencenumber", string.Empty);
        private string noticeNumber = Preferences.Get("noticeNumber", string.Empty);
        private string meterNumber = Preferences.Get("meternumber", string.Empty);
        private string receiverID = Preferences.Get("receiverID", string.Empty);
        private string customerNumber = Preferences.Get("customerNumber", string.Empty);
        private bool _IsCreditCardChecked;
        private bool _IsEftChecked;
        private bool _IsVisaChecked;
        /// <summary>
        /// Stays empty until the radio handler runs with a box checked, and InitiatePaymentAsync
        /// refuses to send a request while it is blank.
        /// </summary>
        private string paymentType = string.Empty;
        private IMvxAsyncCommand _PayNowCommand;
        private IMvxCommand _CreditCardCommand;
        private IMvxCommand _EftCommand;
        private IMvxCommand _VisaCommand;

        public SelectPaymentViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
            IAuthenticationManager authenticationManager, IBillPaymentsManager billPaymentsManager,IEventLogger eventLogger,
            IMvxNavigationService navigationService) : base(logProvider, userSettings,eventLogger, authenticationManager,navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _billPaymentsManager = billPaymentsManager;
            _storedUserDetails = userSettings;

        }

        public bool IsCreditCardChecked
        {
            get => _IsCreditCardChecked;
            set
            {
                if (value == _IsCreditCardChecked)
                    return;
                _IsCreditCardChecked = value;

                RaisePropertyChanged(() => IsCreditCardChecked);
            }
        }

        public bool IsEftChecked
        {
            get => _IsEftChecked;
            set
            {
                if (value == _IsEftChecked)
                    return;
                _IsEftChecked = value;

                RaisePropertyChanged(() => IsEftChecked);
            }
        }

        public bool IsVisaChecked
        {
            get => _IsVisaChecked;
            set
            {
                if (value == _IsVisaChecked)
                    return;
                _IsVisaChecked = value;

                RaisePropertyChanged(() => IsVisaChecked);
            }
        }

        /// <summary>
        /// Each command is created on first access and cached, so bindings get the same instance
        /// every time.
        /// </summary>
        public IMvxAsyncCommand PayNowCommand => _PayNowCommand ?? (_PayNowCommand = new MvxAsyncCommand(InitiatePaymentAsync));

        /// <summary>
        /// All three radio commands run RadioButtonAsync, which looks at the checked flags rather
        /// than at which command fired.
        /// </summary>
        public IMvxCommand CreditCardCommand => _CreditCardCommand ?? (_CreditCardCommand = new MvxCommand(RadioButtonAsync));

        public IMvxCommand EftCommand => _EftCommand ?? (_EftCommand = new MvxCommand(RadioButtonAsync));

        public IMvxCommand VisaCommand => _VisaCommand ?? (_VisaCommand = new MvxCommand(RadioButtonAsync));

        public override string AnalyticsPageTitle { get { return "Pay Bills"; } }

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// The navigation parameter is the amount to pay, kept as text and sent unchanged as
        /// TenderAmount.
        /// </summary>
        public override void Prepare(string parameter)
        {
            amountToPay = parameter;
        }

        /// <summary>
        /// Checks the flags in a fixed order: credit card, then EFT, then Visa. The first flag
        /// found true wins, its code is stored, and the other two flags are cleared. For example,
        /// if credit card and Visa are both true, credit card is kept and Visa is unchecked. If no
        /// flag is true, paymentType keeps whatever value it had before.
        /// </summary>
        private void RadioButtonAsync()
        {
            if (IsCreditCardChecked)
            {
                IsCreditCardChecked = true;
                paymentType = "CREDITCARD";
                IsEftChecked = false;
                IsVisaChecked = false;
            }
            else if (IsEftChecked)
            {
                IsEftChecked = true;
                paymentType = "EFT_PRO";
                IsCreditCardChecked = false;
                IsVisaChecked = false;
            }
            else if(IsVisaChecked)
            {
                IsVisaChecked = true;
                paymentType = "CREDITCARD_VCO";
                IsCreditCardChecked = false;
                IsEftChecked = false;
            }

        }

        private async Task InitiatePaymentAsync()
        {
            // When no payment type has been chosen, no request is sent and the user is asked to
            // select a method.
            if (!string.IsNullOrWhiteSpace(paymentType))
            {
                try
                {
                    IsBusy = true;

                    var initPaymentBillRequest = new InitiatePaymentRequest
                    {
                        UserEmail = _userSettings.EmailAddress,
                        PayType = paymentType,
                        TenderAmount = amountToPay,
                        CustomerEmailId = _userSettings.EmailAddress,
                        CustomerFirstName = _userSettings.FirstName,
                        CustomerLastName = _userSettings.LastName,
                        DataRequest = new PaymentDataRequest
                        {
                            BillerName = billerName,
                            EasypayNumber = billNumber,
                            UtilityType = billPaymentType,
                            UIReferenceNumber = uiReferenceNumber,
                            NoticeNumber = noticeNumber,
                            MeterNumber = meterNumber,
                            ReceiverID = receiverID,
                            CustomerNumber = customerNumber

                        }
                    };


                    var response = await _billPaymentsManager?.InitiatePaymentAsync(initPaymentBillRequest);
                    IsBusy = false;


                    // Status is compared exactly with "Success", so any other value, including
                    // different casing, shows the technical error.
                    if (response.Status == "Success")
                    {
                        // Saves the guid under the "guid" key, replacing any earlier value.
                        Preferences.Set("guid", response.Guid);

                        var payUReference = response.PayuReference;

                        // The reference is appended directly to the returned URL with no
                        // separator, so a base ending in "ref=" and a reference "123" give an
                        // address ending in "ref=123".
                        var url = response.PayuURL + payUReference;

                        var link = url;

                        bool isBill = true;

                        // The tuple carries the address together with true, which marks the
                        // payment as a bill for OnlineBillPaymentViewModel.
                        var tuple = new Tuple<string, bool>(link, isBill);

                        // Because concatenating null strings yields an empty string, navigation is
                        // skipped only when both the URL and the reference are null or empty.
                        if (!string.IsNullOrEmpty(url))
                        {
                            await _navigationService.Navigate<OnlineBillPaymentViewModel, Tuple<string, bool>>(tuple);
                        }
                    }
                    else
                    {
                        ShowError("Technical error", "Please try again later.");
                    }

                }
                catch (NotConnectedException)
                {
                    // A missing connection gets its own warning, and every other exception falls
                    // through to the generic technical error.
                    ShowNotConnectedWarning();
                }
                catch (Exception)
                {
                    ShowError("Technical error", "Please try again later.");
                }
                finally
                {
                    // Resets IsBusy on every path, including exceptions thrown before the earlier
                    // reset after the await.
                    IsBusy = false;
                }
            }
            else
            {
                ShowError("Error", "Select payment method");
            }
        }
    }
}
