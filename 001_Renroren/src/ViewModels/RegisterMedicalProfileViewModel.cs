/*
 * Coordinates the two-step pharmacy registration. `Prepare` reads the "from script profile" and
 * "submitting a script" flags, chooses a heading, and builds one child view model per step with
 * the same services and heading. `StartFirstStep` and `StartSecondStep` navigate to the step view
 * models, passing the flags and heading as a three-item tuple. `Prepare` has to run before either
 * start method; otherwise both flags are false.
 */
using System;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models.Pharmacy;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using Pharmacy = Renroren.Models.Pharmacy.Pharmacy;

namespace Renroren.ViewModels
{
    public class RegisterMedicalProfileViewModel : BaseViewModel<Tuple<bool, bool>>
    {
        private readonly IPharmacyManager _pharmacyManager;
        private readonly ICustomerManager _customerManager;
        private readonly ILookupManager _lookupManager;
        private readonly IMvxMessenger _mvxMessenger;
        /// <summary>
        /// These services are stored only so `Prepare` can pass them into the step view models.
        /// </summary>
        private readonly IMvxLogProvider _logProvider;
        private readonly IEventLogger _eventLogger;
        private bool _isFromScriptProfile;
        private bool _isSubmittingAScript;
        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Both step properties stay null until `Prepare` runs.
        /// </summary>
        public RegisterMedicalProfileStep1ViewModel Step1ViewModel { get; private set; }
        public RegisterMedicalProfileStep2ViewModel Step2ViewModel { get; private set; }

        public RegisterMedicalProfileViewModel(IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IPharmacyManager pharmacyManager,
            ICustomerManager customerManager,
            ILookupManager lookupManager,
            IMvxMessenger messenger,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager,
            navigationService)
        {
            _pharmacyManager = pharmacyManager;
            _customerManager = customerManager;
            _lookupManager = lookupManager;
            _mvxMessenger = messenger;
            _logProvider = logProvider;
            _eventLogger = eventLogger;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Pharmacy Registration";

        public void StartFirstStep()
        {
            // The tuple order (from profile, submitting, heading) must match what the step view
            // models read in their `Prepare`.
            var parameters = new Tuple<bool, bool, string>(_isFromScriptProfile, _isSubmittingAScript, Heading);
            _navigationService.Navigate<RegisterMedicalProfileStep1ViewModel, Tuple<bool, bool, string>>(parameters);
        }

        public void StartSecondStep()
        {
            var parameters = new Tuple<bool, bool, string>(_isFromScriptProfile, _isSubmittingAScript, Heading);
            _navigationService.Navigate<RegisterMedicalProfileStep2ViewModel, Tuple<bool, bool, string>>(parameters);
        }

        public override void Prepare(Tuple<bool, bool> parameter)
        {
            _isFromScriptProfile = parameter.Item1;
            _isSubmittingAScript = parameter.Item2;
            // Coming from the script profile takes priority. (true, true) gives "Script profile",
            // (false, true) gives "Submit a script", and (false, false) gives "Manage your
            // scripts".
            Heading = _isFromScriptProfile ? "Script profile" : _isSubmittingAScript ? "Submit a script" : "Manage your scripts";

            // The children are constructed directly and their `Prepare` is not called. Only
            // `Heading` is copied in, so their mode flags keep default values.
            Step1ViewModel = new RegisterMedicalProfileStep1ViewModel(_logProvider, _userSettings, _eventLogger, _pharmacyManager, _customerManager, _lookupManager, _mvxMessenger, _authenticationManager, _navigationService)
            {
                Heading = Heading
            };
            
            // Creating this instance subscribes it to dependant updates straight away, through its
            // constructor.
            Step2ViewModel = new RegisterMedicalProfileStep2ViewModel(_logProvider, _userSettings, _eventLogger, _mvxMessenger, _authenticationManager, _navigationService)
            {
                Heading = Heading
            };
        }
    }
}
