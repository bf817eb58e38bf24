/*
 * Backs a general information or error dialog: Prepare reads a heading and message from the
 * navigation tuple and substitutes a generic error heading and a contact message when an item is
 * null.
 */
namespace Renroren.ViewModels.AlertViewModel
{
    using System;
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;

    public class InfoViewModel : BaseViewModel<Tuple<string, string>>
    {
        private readonly IMvxNavigationService _navigationService;

        public InfoViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Info Message Dialog";

        private string _message;

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                // Raises PropertyChanged only when the new message differs from the stored one.
                SetProperty(ref _message, value);
            }
        }

        public override void Prepare(Tuple<string, string> parameter)
        {
            this.Heading = parameter.Item1 ?? "Error";
            // The fallback message contains \n line breaks, so it spreads over several lines only
            // in a view that honours them.
            this.Message = parameter.Item2 ?? "Please try again later \nor call us on \n\n0860 555 0100 \n\n+27 21 555 0100 (outside SA)";
        }
    }
}
