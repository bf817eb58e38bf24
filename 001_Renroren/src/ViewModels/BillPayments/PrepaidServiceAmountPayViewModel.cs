/*
 * Collects the amount for a prepaid purchase. Prepare fills the meter name and number shown on
 * screen from the VerifyResponseData passed in, and the four quick-amount commands set the amount
 * entry to fixed values. The submit command validates the entry and navigates to
 * SelectPaymentViewModel with the amount as a string. Validation needs a non-empty entry that
 * parses as a positive decimal.
 */
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.BillPayment;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmValidation;
using System;
using System.Globalization;
using System.Threading.Tasks;

namespace Renroren.ViewModels.BillPayments
{
    public class PrepaidServiceAmountPayViewModel : BaseValidationViewModel<VerifyResponseData>
    {
        private readonly IMvxNavigationService _navigationService;
        private string _MeterName;
        private string _MeterNumber;
        private string _AddAmountEntry;
        private IMvxAsyncCommand _SubmitAmountCommand;
        private IMvxCommand _Add100Command;
        private IMvxCommand _Add200Command;
        private IMvxCommand _Add500Command;
        private IMvxCommand _Add1000Command;

        public PrepaidServiceAmountPayViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Bills & Prepaid Services";
            _navigationService = navigationService;
        }

        public string MeterName
        {
            get { return _MeterName; }
            set
            {
                _MeterName = value;
                RaisePropertyChanged(nameof(MeterName));
            }
        }

        public string MeterNumber
        {
            get { return _MeterNumber; }
            set
            {
                _MeterNumber = value;
                RaisePropertyChanged(nameof(MeterNumber));
            }
        }

        public string AddAmountEntry
        {
            get { return _AddAmountEntry; }
            set
            {
                _AddAmountEntry = value;
                RaisePropertyChanged(nameof(AddAmountEntry));
            }
        }

        public IMvxAsyncCommand SubmitAmountCommand
        {
            get
            {
                _SubmitAmountCommand = _SubmitAmountCommand ?? new MvxAsyncCommand(SubmitAsync);
                return _SubmitAmountCommand;
            }
        }

        /// <summary>
        /// Each quick-amount command is created on first access and then reused. It replaces the
        /// entry text rather than adding to it, so tapping Add200 after typing 50 leaves "200".
        /// </summary>
        public IMvxCommand Add100Command
        {
            get
            {
                _Add100Command = _Add100Command ?? new MvxCommand(Add100Async);
                return _Add100Command;
            }
        }

        public IMvxCommand Add200Command
        {
            get
            {
                _Add200Command = _Add200Command ?? new MvxCommand(Add200Async);
                return _Add200Command;
            }
        }

        public IMvxCommand Add500Command
        {
            get
            {
                _Add500Command = _Add500Command ?? new MvxCommand(Add500Async);
                return _Add500Command;
            }
        }

        public IMvxCommand Add1000Command
        {
            get
            {
                _Add1000Command = _Add1000Command ?? new MvxCommand(Add1000Async);
                return _Add1000Command;
            }
        }

        public override string AnalyticsPageTitle => "Prepaid Services";

        /// <summary>
        /// Adds nothing to the base start-up, and this page makes no remote call.
        /// </summary>
        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Blank or whitespace values from the previous page are shown as "N/A" rather than left
        /// empty.
        /// </summary>
        public override void Prepare(VerifyResponseData parameter)
        {
            if (!string.IsNullOrWhiteSpace(parameter.BillerCustomName))
            {
                MeterName = parameter.BillerCustomName;
            }
            else
            {
                MeterName = "N/A";
            }
            if (!string.IsNullOrWhiteSpace(parameter.MeterNumber))
            {
                MeterNumber = parameter.MeterNumber;
            }
            else
            {
                MeterNumber = "N/A";
            }
        }

        protected override void ConfigureValidation()
        {
            Validator.AddRequiredRule(() => AddAmountEntry, "Please enter amount");
            // A second rule on the same field, so an empty entry fails both the required rule and
            // this one.
            Validator.AddRule(() => AddAmountEntry, () => RuleResult.Assert(AmountToPayIsNotZeroValid(), "Please enter valid amount"));
        }

        /// <summary>
        /// Parses with the invariant culture, so the dot is the decimal separator. "250.75" passes,
        /// while "0", "-5" and "abc" fail because they are zero, negative or not a number.
        /// </summary>
        private bool AmountToPayIsNotZeroValid()
        {
            decimal amount;
            if (!decimal.TryParse(AddAmountEntry, NumberStyles.Number, CultureInfo.InvariantCulture, out amount) || amount <= 0)
            {
                return false;
            }
            return true;
        }

        private async Task SubmitAsync()
        {
            // Nothing is passed on unless both amount rules pass.
            if (Validate())
            {
                // Every comma becomes a dot in the string handed to SelectPaymentViewModel, while
                // the entry itself stays unchanged. A quick-button value such as "100" passes
                // through as is.
                string newString = AddAmountEntry.Replace(",", ".");
                await _navigationService.Navigate<SelectPaymentViewModel, string>(newString);
            }
        }

        /// <summary>
        /// These fixed-value setters back the quick-amount commands and run synchronously, whatever
        /// their names say.
        /// </summary>
        private void Add100Async()
        {
            AddAmountEntry = "100";
        }

        private void Add200Async()
        {
            AddAmountEntry = "200";
        }

        private void Add500Async()
        {
            AddAmountEntry = "500";
        }

        private void Add1000Async()
        {
            AddAmountEntry = "1000";
        }
    }
}
