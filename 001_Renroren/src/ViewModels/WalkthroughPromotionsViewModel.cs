/*
 * Page view model for the promotions step of the walkthrough. WalkthroughViewModel builds it
 * directly with its own services instead of through navigation. It ignores its parameter and only
 * supplies the analytics page title for this page.
 */
using MvvmCross.Navigation;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;

namespace Renroren.ViewModels
{
    public class WalkthroughPromotionsViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;

        public WalkthroughPromotionsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger,
            IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
        }

        /// <summary>
        /// Empty because the page receives no data; it is built with new and is not reached through
        /// navigation.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }
        public override string AnalyticsPageTitle => "Walkthrough - Promotions";
    }
}
