/*
 * Backs a success message dialog. Prepare takes a (heading, message) tuple and uses "Success" as
 * the heading when Item1 is null, and DismissCommand closes the dialog through the navigation
 * service.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using System;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Logging;

namespace Renroren.ViewModels
{
	public class SuccessViewModel : BaseViewModel<Tuple<string, string>>
	{
        private readonly IMvxNavigationService _navigationService;

        public SuccessViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger,
            IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Success Message Dialog";

        private string _message;
		public string Message
		{
			get
			{
				return _message;
			}

			set
			{
				SetProperty(ref _message, value);
			}
		}

		public override void Prepare(Tuple<string, string> parameter)
		{
			// Only null triggers the fallback, so an empty Item1 gives an empty heading; Prepare
			// does not call base.Prepare.
			Heading = parameter.Item1 ?? "Success";
			Message = parameter.Item2;
		}
		
        private IMvxCommand _dismissCommand;
		public IMvxCommand DismissCommand
        {
            get
            {
                // Created on the first read and then reused; the close task is not awaited.
                return _dismissCommand = _dismissCommand ?? new MvxCommand(() => _navigationService.Close(this));
            }
        }
    }
}
