/*
 * Branch point of the BabyClub opt-in flow. One command opens OtpInCurrentlyPregnantViewModel to
 * collect an expected date, and the other opens OptInAlreadyPregnantViewModel, which collects a
 * birth or expected date and the child's details. Both commands are created on first read and
 * cached.
 */
namespace Renroren.ViewModels.BabyClub
{
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Commands;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;

    public class OptInPragnantDecisionViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// These backing fields stay null until each command property is first read.
        /// </summary>
        private IMvxCommand _CurrentPragnantCommand;
        private IMvxCommand _AlreadyPragnantCommand;

        public OptInPragnantDecisionViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IEventLogger eventLogger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            this.Heading = "BabyClub";
        }

        public IMvxCommand CurrentPragnantCommand
        {
            get
            {
                // No parameter is passed, so the target screen starts with its date unset.
                return this._CurrentPragnantCommand
                    ?? (this._CurrentPragnantCommand = new MvxCommand(() => _navigationService.Navigate<OtpInCurrentlyPregnantViewModel>()));
            }
        }

        public IMvxCommand AlreadyPragnantCommand
        {
            get
            {
                return this._AlreadyPragnantCommand
                    ?? (this._AlreadyPragnantCommand = new MvxCommand(() => _navigationService.Navigate<OptInAlreadyPregnantViewModel>()));
            }
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Takes no navigation data.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }
    }
}
