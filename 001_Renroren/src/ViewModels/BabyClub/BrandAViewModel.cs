/*
 * View model for a BabyClub brand screen that is reached from the stamp-card screen. It only sets
 * the heading and analytics title and ignores the navigation parameter.
 */
namespace Renroren.ViewModels.BabyClub
{
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;

    public class BrandAViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;

        public BrandAViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IEventLogger eventLogger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            this.Heading = "BabyClub";
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Nothing to prepare, because the screen takes no data from navigation.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }
    }
}
