/*
 * Error screen shown after a password reset fails, with three commands: reset the password again,
 * open contact details, or go to the start screen. Each command is created on first read, cached
 * in its field, and reused after that. Prepare ignores its parameter, and Start only calls the
 * base class.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Navigation;


namespace Renroren.ViewModels
{
	public class ResetPasswordErrorViewModel: BaseViewModel<object>
	{

        private readonly IMvxNavigationService _navigationService;
        private IMvxCommand _ResetPasswordAgainCommand;
        private IMvxCommand _ContactUsCommand;
        private IMvxCommand _NewRegistrationCommand;
        /// <summary>
        /// Sets the heading shown by the base view model and keeps the navigation service for the
        /// three commands.
        /// </summary>
        public ResetPasswordErrorViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Reset Password";
            _navigationService = navigationService;
        }

        
        public override string AnalyticsPageTitle => "Reset Password";

        public IMvxCommand ResetPasswordAgainCommand
        {
            get
            {
                return _ResetPasswordAgainCommand ??
                    (_ResetPasswordAgainCommand = new MvxCommand(() =>
                        _navigationService.Navigate<ResetPasswordViewModel>()));
            }
        }

        public IMvxCommand ContactUsCommand
        {
            get
            {
                return _ContactUsCommand ??
                    (_ContactUsCommand = new MvxCommand(() =>
                        _navigationService.Navigate<ContactDetailsViewModel>()));
            }
        }
        public IMvxCommand NewRegistrationCommand
        {
            get
            {
                return _NewRegistrationCommand ??
                    (_NewRegistrationCommand = new MvxCommand(() =>
                        _navigationService.Navigate<StartViewModel>()));
            }
        }

        /// <summary>
        /// The navigation parameter is typed object and is not used.
        /// </summary>
        public override void Prepare(object parameter)
        {

        }

        public override void Start()
        {
            base.Start();
        }
    }
}
