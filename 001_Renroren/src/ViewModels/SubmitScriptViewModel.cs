/*
 * Runs the first screen of submitting a script, holding whether the user has already accepted the
 * terms. MvvmCross hands that flag in through Prepare. StartStep1 then forwards it as the
 * navigation parameter to the first step. The constructor builds both step view models itself from
 * the shared services and exposes them as properties.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class SubmitScriptViewModel : BaseViewModel<bool>
    {
        /// <summary>
        /// Defaults to false and changes only in Prepare, so it mirrors the parameter this view
        /// model was opened with.
        /// </summary>
        bool _alreadyAcceptedTerms;

        readonly IMvxNavigationService _navigationService;
        readonly IMvxLog _log;

        public SubmitScriptViewModel(IMvxLogProvider logProvider,
                                     IUserSettings userSettings,
                                     IPharmacyManager pharmacyManager,
                                     IStoreLocatorManager storeLocatorManager,
                                     IMvxMessenger messenger,
                                     IFileStorage fileStorage,
                                     IEventLogger eventLogger,
                                     IAuthenticationManager authenticationManager,
                                     IMvxNavigationService navigationService,
                                     IMvxLog log)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Submit a script";

            // Step 1 receives only the base services plus the log. Step 2 also gets the pharmacy,
            // store locator, messenger and file storage services that the parent otherwise only
            // passes on.
            Step1ViewModel = new SubmitScriptStep1ViewModel(logProvider, userSettings, eventLogger, authenticationManager, navigationService, log);
            Step2ViewModel = new SubmitScriptStep2ViewModel(logProvider, userSettings, eventLogger, pharmacyManager, storeLocatorManager, messenger, fileStorage, authenticationManager, navigationService);

            _navigationService = navigationService;
            _log = log;
        }

        public override string AnalyticsPageTitle
        {
            get
            {
                return "Pharmacy Submit Script";
            }
        }

        public SubmitScriptStep1ViewModel Step1ViewModel { get; private set; }

        public SubmitScriptStep2ViewModel Step2ViewModel { get; private set; }

        public void StartStep1()
        {
            // Sends the stored flag unchanged. If this runs before Prepare, step 1 receives false.
            _navigationService.Navigate<SubmitScriptStep1ViewModel, bool>(_alreadyAcceptedTerms);
        }

        public void StartStep2()
        {
        }

        /// <summary>
        /// MvvmCross calls this with the navigation parameter after construction and before
        /// initialisation.
        /// </summary>
        public override void Prepare(bool parameter)
        {
            _alreadyAcceptedTerms = parameter;
        }
    }
}
