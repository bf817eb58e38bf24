/*
 * Shows the details of a verified account as label|value strings and collects the amount to pay
 * before moving on to SelectPaymentViewModel. Prepare receives the VerifyResponseData, appends one
 * entry to DSTVDetailsList for each non-blank field, and keeps MinAmount in finalAmount for
 * validation. ConfigureValidation ties three rules to AddAmountEntry: it must be present, above
 * zero, and not below finalAmount. ProceedAsync runs those rules and passes the amount on with
 * commas turned into dots.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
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
using MvvmValidation;

namespace Renroren.ViewModels.BillPayments
{
    public class PayDstvAndBoxofficeDetailViewModel : BaseValidationViewModel<VerifyResponseData>
    {
        private readonly IMvxNavigationService _navigationService;
        private IMvxMessenger _messenger;
        /// <summary>
        /// Bare MinAmount from the parameter (no "R" prefix), parsed by
        /// AmountToPayIsAtLeastMinAmount; it stays null when the parameter carried no minimum.
        /// </summary>
        private string finalAmount;
        /// <summary>
        /// Each Text/Value pair below is set only in Prepare and joined into one list entry there.
        /// </summary>
        private string BillNoText = string.Empty;
        private string BillNoValue = string.Empty;
        private string ReceiverNameText = string.Empty;
        private string ReceiverNameValue = string.Empty;
        private string InitialText = string.Empty;
        private string InitialValue = string.Empty;
        private string SurnameText = string.Empty;
        private string SurnameValue = string.Empty;
        private string AccountNumberText = string.Empty;
        private string AccountNumberValue = string.Empty;
        private string CustomerNumberText = string.Empty;
        private string CustomerNumberValue = string.Empty;
        private string AccountStatusText = string.Empty;
        private string AccountStatusValue = string.Empty;
        private string MinimumAmountText = string.Empty;
        private string MinimumAmountValue = string.Empty;
        private string _AddAmountEntry;
        private ObservableCollection<string> _DSTVDetailsList;

        public PayDstvAndBoxofficeDetailViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IAuthenticationManager authenticationManager, IEventLogger eventLogger, IMvxMessenger messenger, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _messenger = messenger;
        }

        public string AddAmountEntry
        {
            get => _AddAmountEntry;
            set
            {
                _AddAmountEntry = value;
                RaisePropertyChanged(() => AddAmountEntry);
            }
        }
        public ObservableCollection<string> DSTVDetailsList
        {
            // Created empty on first read, so AddItemToList can append before the view binds.
            get => _DSTVDetailsList ?? (_DSTVDetailsList = new ObservableCollection<string>());
            set
            {
                _DSTVDetailsList = value;
                RaisePropertyChanged(() => DSTVDetailsList);
            }
        }
        private IMvxAsyncCommand _ProceedCommand;
        public IMvxAsyncCommand ProceedCommand => _ProceedCommand ?? (_ProceedCommand = new MvxAsyncCommand(ProceedAsync));
        public override string AnalyticsPageTitle { get; } = "Pay Traffic Fines";

        public override void Start()
        {
            base.Start();
        }

        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => AddAmountEntry, "Please enter amount");
            // The zero and minimum rules run alongside the required rule; each one adds its own
            // message when it fails.
            Validator.AddRule(() => AddAmountEntry, () => RuleResult.Assert(AmountToPayIsNotZeroValid(), "Please enter valid amount"));
            Validator.AddRule(() => AddAmountEntry, () => RuleResult.Assert(AmountToPayIsAtLeastMinAmount(), "Please enter the amount greater than Minimum Amount"));
        }
        /// <summary>
        /// Accepts "," or "." as the decimal separator by turning commas into dots and parsing with
        /// the invariant culture. For example, "12,50" becomes 12.50 and passes, while "0", "-5" or
        /// "abc" fail.
        /// </summary>
        private bool AmountToPayIsNotZeroValid()
        {
            if (!decimal.TryParse(AddAmountEntry?.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out var entered) || entered <= decimal.Zero)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Passes when there is no minimum or when the entry does not parse, leaving those cases to
        /// the other rules. With finalAmount "150", the entry "99,99" parses to 99.99 and fails,
        /// and "150" passes because equal amounts are allowed.
        /// </summary>
        private bool AmountToPayIsAtLeastMinAmount()
        {
            if (string.IsNullOrWhiteSpace(finalAmount) || !decimal.TryParse(AddAmountEntry?.Replace(",", "."), NumberStyles.Number, CultureInfo.InvariantCulture, out var amount))
            {
                return true;
            }
            var min = decimal.Parse(finalAmount, CultureInfo.InvariantCulture);
            if (amount < min)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// async void; entries are added in a fixed order from bill number to minimum amount. Any
        /// exception while reading the parameter, including a null parameter, shows a connection
        /// error.
        /// </summary>
        public override async void Prepare(VerifyResponseData parameter)
        {
            try
            {
                var billNo = parameter.UIReferenceNumber;
                if (!string.IsNullOrWhiteSpace(billNo))
                {
                    BillNoText = "Bill No ";
                    BillNoValue = billNo;
                    // Each entry is a label, a pipe, then the value, e.g. "Bill No |12345".
                    AddItemToList(BillNoText + "|" + BillNoValue);
                }

                var recieverName = parameter.UtilityBiller;
                if (!string.IsNullOrWhiteSpace(recieverName))
                {
                    ReceiverNameText = "Receiver Name ";
                    ReceiverNameValue = recieverName;
                    AddItemToList(ReceiverNameText + "|" + ReceiverNameValue);
                }

                var initial = parameter.CustomerInitial;
                if (!string.IsNullOrWhiteSpace(initial))
                {
                    InitialText = "Initial ";
                    InitialValue = initial;
                    AddItemToList(InitialText + "|" + InitialValue);
                }

                var surname = parameter.CustomerSurname;
                if (!string.IsNullOrWhiteSpace(surname))
                {
                    SurnameText = "Surname ";
                    SurnameValue = surname;
                    AddItemToList(SurnameText + "|" + SurnameValue);
                }

                var accountNumber = parameter.CustomerAccountNumber;
                if (!string.IsNullOrWhiteSpace(accountNumber))
                {
                    AccountNumberText = "Account Number ";
                    AccountNumberValue = accountNumber;
                    AddItemToList(AccountNumberText + "|" + AccountNumberValue);
                }

                var customerNumber = parameter.CustomerNumber;
                if (!string.IsNullOrWhiteSpace(customerNumber))
                {
                    CustomerNumberText = "Account Number ";
                    CustomerNumberValue = customerNumber;
                    AddItemToList(CustomerNumberText + "|" + CustomerNumberValue);
                }

                var accountStatus = parameter.CustomerAccountStatus;
                if (!string.IsNullOrWhiteSpace(accountStatus))
                {
                    AccountStatusText = "Account Status ";
                    AccountStatusValue = accountStatus;
                    AddItemToList(AccountStatusText + "|" + AccountStatusValue);
                }

                var minAmout = parameter.MinAmount;
                if (!string.IsNullOrWhiteSpace(minAmout))
                {
                    MinimumAmountText = "Minimum Amount ";
                    // Displayed with an "R" prefix while finalAmount keeps the bare value for
                    // comparison; MinAmount "50.00" shows as "Minimum Amount |R50.00".
                    MinimumAmountValue = "R" + minAmout;
                    AddItemToList(MinimumAmountText + "|" + MinimumAmountValue);
                    finalAmount = minAmout;
                }
                await RefreshViewAsync();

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
        /// Appends to the same lazily created collection, so every Prepare call adds to whatever
        /// entries are already there.
        /// </summary>
        private void AddItemToList(string responseObj)
        {
            if (!string.IsNullOrEmpty(responseObj))
            {
                DSTVDetailsList.Add(responseObj);
            }
        }

        /// <summary>
        /// Navigates only when all three rules pass; "99,99" is sent as "99.99", so the next page
        /// receives a dot-separated amount string.
        /// </summary>
        private async Task ProceedAsync()
        {
            if (Validate())
            {
                var amount = AddAmountEntry.Replace(",", ".");
                await _navigationService.Navigate<SelectPaymentViewModel, string>(amount);
            }
        }

        /// Activity Refresh
        public async Task RefreshViewAsync()
        {
            // Waits one second, then publishes RefreshDstvDetailView so the view can redraw the
            // entries that Prepare added.
            await Task.Delay(1000);
            _messenger.Publish(new RefreshDstvDetailView(this));
        }
    }
}
