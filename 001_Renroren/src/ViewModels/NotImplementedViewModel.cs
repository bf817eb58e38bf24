/*
 * Placeholder destination with no state or behaviour of its own; the RequestRepeat, SetReminder
 * and EditDependantDetails commands navigate here. It supplies only a fixed analytics title and
 * ignores its navigation parameter.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class NotImplementedViewModel : BaseViewModel<object>
    {
        public NotImplementedViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService
        ) : base(
            logProvider,
            userSettings,
            eventLogger,
            authenticationManager,
            navigationService
        )
        {
        }

        public override string AnalyticsPageTitle => "Not Implemented";

        public override void Prepare(object parameter)
        {
        }
    }
}
