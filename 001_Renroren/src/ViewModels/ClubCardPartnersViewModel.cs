/*
 * Backs the ClubCard Partners page with a fixed heading and analytics title. It takes no
 * navigation parameter and adds no behaviour beyond BaseViewModel.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class ClubCardPartnersViewModel : BaseViewModel<object>
    {
        public ClubCardPartnersViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "ClubCard Partners";
        }

        public override string AnalyticsPageTitle => "ClubCard Partners";

        /// <summary>
        /// The parameter is ignored; there is nothing to prepare.
        /// </summary>
        public override void Prepare(object parameter)
        {
            
        }
    }
}
