/*
 * Shows a verified bill's vendor, EasyPay number and minimum amount, and collects the amount the
 * user wants to pay. Prepare turns the VerifyResponseData parameter into label|value strings in
 * BillDetailsList and, after a one-second pause, publishes a RefreshBillDetails message.
 * Submitting checks that the amount is a positive number and passes it to SelectPaymentViewModel
 * as a string.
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
using MvvmValidation;

namespace Renroren.ViewModels.BillPayments
{
    public class VerifyBillViewModel : BaseValidationViewModel<VerifyResponseData>
    {
        private readonly IMvxNavigationService _navigationService;
        private IMvxMessenger _messenger;

        public VerifyBillViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            IMvxMessenger messenger,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
            _messenger = messenger;
        }

        string _AddAmountEntry;
        /// <summary>
        /// Raw amount text from the user; both validation rules check it before AddAmountAsync
        /// reads it.
        /// </summary>
        public string AddAmountEntry
        {
            get { return _AddAmountEntry; }
            set
            {
                _AddAmountEntry = value;
                RaisePropertyChanged(() => AddAmountEntry);
            }
        }

        ObservableCollection<string> _BillDetailsList;
        public ObservableCollection<string> BillDetailsList
        {
            get => _BillDetailsList ?? (_BillDetailsList = new ObservableCollection<string>());
            set
            {
                _BillDetailsList = value;
                RaisePropertyChanged(() => BillDetailsList);
            }
        }

        IMvxAsyncCommand _SubmitAmountCommand;
        public IMvxAsyncCommand SubmitAmountCommand =>
            _SubmitAmountCommand ?? (_SubmitAmountCommand = new MvxAsyncCommand(AddAmountAsync));

        /// <summary>
        /// Validate runs the required rule first, so Replace never sees null. Commas become dots
        /// before navigation, but validation parses the raw entry with the invariant culture, where
        /// a comma is a group separator. For example, 1,50 passes validation as 150 and is then
        /// sent as 1.50.
        /// </summary>
        private async Task AddAmountAsync()
        {
            if (Validate())
            {
                var data = AddAmountEntry.Replace(",", ".");
                await _navigationService.Navigate<SelectPaymentViewModel, string>(data);
            }
        }

        string VendorNameText = string.Empty;
        string VendorNameValue = string.Empty;
        string EasyPayNumberText = string.Empty;
        string EasyPayNumberValue = string.Empty;
        string MinAmountText = string.Empty;
        string MinAmountValue = string.Empty;


        #region "Page Load"
        public override string AnalyticsPageTitle => "Pay Bills";

       
        public override void Start()
        {
            base.Start();
           
        }

        /// <summary>
        /// async void so it can await the refresh, but callers cannot await it, so Prepare returns
        /// before the message is published. Non-blank fields are added in the order vendor, EasyPay
        /// number, minimum amount.
        /// </summary>
        public override async void Prepare(VerifyResponseData parameter)
        {
            var vendorName = parameter.UtilityBiller;
            if (!string.IsNullOrWhiteSpace(vendorName))
            {
                VendorNameText = "Vendor Name ";
                VendorNameValue = vendorName;
                AddItemToList(VendorNameText + "|" + VendorNameValue);
            }

            var easypayNumber = parameter.EasypayNumber;
            if (!string.IsNullOrWhiteSpace(easypayNumber))
            {
                EasyPayNumberText = "Easypay Number  ";
                EasyPayNumberValue = easypayNumber;
                AddItemToList(EasyPayNumberText + "|" + EasyPayNumberValue);
            }

            var minAmount = parameter.MinAmount;
            if (!string.IsNullOrWhiteSpace(minAmount))
            {
                MinAmountText = "Min Amount ";
                MinAmountValue = minAmount;
                AddItemToList(MinAmountText + "|" + MinAmountValue);
            }

            await RefreshViewAsync();

        }

        #endregion
        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => AddAmountEntry, "Please enter amount");
            Validator.AddRule(() => AddAmountEntry, () => RuleResult.Assert(AmountToPayIsNotZeroValid(), "Please enter valid amount"));
        }

        /// <summary>
        /// Returns false when the text is not a number under NumberStyles.Number with the invariant
        /// culture, or when it is zero or negative. For example, 0.00 and -5 fail, while 10.50
        /// passes.
        /// </summary>
        private bool AmountToPayIsNotZeroValid()
        {
            if (!decimal.TryParse(AddAmountEntry, System.Globalization.NumberStyles.Number, System.Globalization.CultureInfo.InvariantCulture, out var amount) || amount <= 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Waits one second, then publishes RefreshBillDetails with this view model as sender, so
        /// subscribers can redraw from BillDetailsList.
        /// </summary>
        public async Task RefreshViewAsync()
        {
            await Task.Delay(TimeSpan.FromSeconds(1));
            _messenger.Publish(new RefreshBillDetails(this));
        }

        /// <summary>
        /// Skips only null or empty strings; the pipe in every caller's string keeps it non-empty.
        /// </summary>
        private void AddItemToList(string responseObj)
        {            
            if (!string.IsNullOrEmpty(responseObj))
            {
                BillDetailsList.Add(responseObj);
            }
        }
    }
}
