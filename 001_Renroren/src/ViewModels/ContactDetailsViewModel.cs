/*
 * Backs a contact details screen that receives one flag at navigation and exposes it as
 * ForPharmacy for binding. The heading and analytics title are fixed, and Prepare must run before
 * the view reads the flag.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    public class ContactDetailsViewModel : BaseViewModel<bool>
    {
        private bool _forPharmacy;
        public ContactDetailsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Contact details";
        }

        public override string AnalyticsPageTitle => "Contact Details (Ellipsis Menu)";

        public bool ForPharmacy
        {
            get => _forPharmacy;
            set
            {
                SetProperty(ref _forPharmacy, value);
            }
        }

        /// <summary>
        /// Stores the navigation parameter through the property setter, so bound views are told
        /// that the value changed.
        /// </summary>
        public override void Prepare(bool parameter)
        {
            ForPharmacy = parameter;
        }

    }
}
