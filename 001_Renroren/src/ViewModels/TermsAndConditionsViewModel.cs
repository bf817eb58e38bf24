/*
 * Backs the terms and conditions web-view screen. It exposes a fixed page address and the stored
 * access token for the view to load, plus a command that closes the screen. The navigation
 * parameter is not used.
 */
using System.Windows.Input;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;

namespace Renroren.ViewModels
{
    public class TermsAndConditionsViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;

        public TermsAndConditionsViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Terms And Conditions";

        /// <summary>
        /// The address is a constant with its own query string, so changing the page means changing
        /// this value.
        /// </summary>
        public string WebsiteUrl => "https://pharmacy-retailer.example/legalHelp?utm_medium=app&utm_source=app";

		public string AccessToken => _userSettings.AccessTokenSecure;

        /// <summary>
        /// A new command object is made on every read of this property.
        /// </summary>
        public ICommand CloseDialogCommand =>
            new MvxCommand(() => _navigationService.Close(this));

		public override void Prepare(object parameter)
		{
		}
	}
}
