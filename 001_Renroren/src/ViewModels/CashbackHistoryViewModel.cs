/*
 * Backs a page with the heading "ClubCard statement" and the analytics title "CashBack history".
 * It takes no navigation parameter and adds no behaviour beyond BaseViewModel.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class CashbackHistoryViewModel : BaseViewModel<object>
    {
       public CashbackHistoryViewModel (IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "ClubCard statement";
        }

        public override string AnalyticsPageTitle => "CashBack history";

        /// <summary>
        /// The parameter is ignored; there is nothing to prepare.
        /// </summary>
        public override void Prepare(object parameter)
        {
            
        }
    }
}
