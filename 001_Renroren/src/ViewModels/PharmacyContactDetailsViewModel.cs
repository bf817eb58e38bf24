/*
 * Contact-details page view model that receives a bool as its navigation parameter and exposes it
 * as ForPharmacy for binding, with the heading fixed in the constructor.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class PharmacyContactDetailsViewModel : BaseViewModel<bool>
    {
        private bool _forPharmacy;


        public PharmacyContactDetailsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger,
            IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings,
            eventLogger, authenticationManager, navigationService)
        {
            Heading = "Contact details";
        }

        public override string AnalyticsPageTitle => "Pharmacy Contact Details";

        public bool ForPharmacy
        {
            get => _forPharmacy;
            // SetProperty stores the value and raises PropertyChanged only when it differs from
            // the current one.
            set => SetProperty(ref _forPharmacy, value);
        }

        public override void Prepare(bool parameter)
        {
            // MvvmCross calls Prepare after construction and before the view binds, so ForPharmacy
            // is already set when the page first reads it.
            ForPharmacy = parameter;
        }
    }
}
