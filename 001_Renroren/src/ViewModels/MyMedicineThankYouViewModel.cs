/*
 * Page view model for a thank-you screen that takes an object navigation parameter and hands all
 * of its injected services straight to the base view model.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class MyMedicineThankYouViewModel : BaseViewModel<object>
    {
        public MyMedicineThankYouViewModel(IMvxLogProvider logProvider, IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
        }

        /// <summary>
        /// The navigation parameter arrives here and is not kept by this class.
        /// </summary>
        public override void Prepare(object parameter)
        {
            
        }

        /// <summary>
        /// Page name reported to analytics for this screen.
        /// </summary>
        public override string AnalyticsPageTitle => "My Medicine Thank You";
    }
}
