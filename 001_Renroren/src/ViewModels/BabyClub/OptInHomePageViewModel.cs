/*
 * Entry screen of the BabyClub opt-in flow, whose one command opens
 * OptInPragnantDecisionViewModel, where the user chooses between the pregnancy paths.
 */
namespace Renroren.ViewModels.BabyClub
{
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Commands;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;

    public class OptInHomePageViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Created lazily by the OptInCommand getter and then reused for every read.
        /// </summary>
        private IMvxCommand _OptInCommand;

        public OptInHomePageViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IEventLogger eventLogger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            this.Heading = "BabyClub";
        }

        public IMvxCommand OptInCommand
        {
            get
            {
                // The first get stores the new MvxCommand, and navigation carries no parameter.
                return this._OptInCommand
                    ?? (this._OptInCommand = new MvxCommand(() => _navigationService.Navigate<OptInPragnantDecisionViewModel>()));
            }
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Takes no data from navigation.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }
    }
}
