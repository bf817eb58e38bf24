/*
 * Screen shown for script submission while the user is signed out; it takes no parameter, and its
 * only action opens the login screen.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class SubmitScriptNotLoggedIn : BaseViewModel<object>
    {
        public SubmitScriptNotLoggedIn(IMvxLogProvider logProvider, IUserSettings userSettings,
                                       IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Pharmacy Submit Script (not logged in)";

        private readonly IMvxNavigationService _navigationService;

        /// <summary>
        /// Ignores the parameter; this screen has no state to set up.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }

        IMvxCommand _loginCommand;

        /// <summary>
        /// Built on first access and then reused; it navigates forward to login without closing
        /// this screen.
        /// </summary>
        public IMvxCommand LoginCommand
        {
            get
            {
                return _loginCommand ?? (_loginCommand =
                    new MvxCommand(() =>
                                          {
                        _navigationService.Navigate<LoginViewModel>();
                    }));
            }
        }
    }
}
