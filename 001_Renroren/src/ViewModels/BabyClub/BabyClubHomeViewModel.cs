/*
 * Hub view model for BabyClub. It exposes six navigation commands for the options on the home
 * screen, and each one is created lazily in its property getter and cached in a matching private
 * field. The stamp-card command opens YourStampCardViewModel, which in turn leads to the brand
 * screens, and none of the commands pass a parameter.
 */
namespace Renroren.ViewModels.BabyClub
{
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Commands;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;

    public class BabyClubHomeViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Backing fields for the commands. Each stays null until its property is first read, and
        /// after that the same MvxCommand is returned, so bindings keep one instance.
        /// </summary>
        private IMvxCommand _YourStampCardsCommang;
        private IMvxCommand _ShopMotherAndBabyCommand;
        private IMvxCommand _ClinicBookingCommand;
        private IMvxCommand _MilestoneMonitorCommand;
        private IMvxCommand _BabyHubCommand;
        private IMvxCommand _MyBabyClubProfileCommand;

        public BabyClubHomeViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IEventLogger eventLogger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            // The heading is fixed at construction, before the screen is shown.
            this.Heading = "BabyClub";
        }

        /// <summary>
        /// Uses ?? with an assignment, so the first get creates and stores the command and later
        /// gets return the stored one.
        /// </summary>
        public IMvxCommand YourStampCardsCommang
        {
            get
            {
                return this._YourStampCardsCommang
                    ?? (this._YourStampCardsCommang = new MvxCommand(() => _navigationService.Navigate<YourStampCardViewModel>()));
            }
        }

        public IMvxCommand ShopMotherAndBabyCommand
        {
            get
            {
                return this._ShopMotherAndBabyCommand
                    ?? (this._ShopMotherAndBabyCommand = new MvxCommand(() => _navigationService.Navigate<YourStampCardViewModel>()));
            }
        }

        public IMvxCommand ClinicBookingCommand
        {
            get
            {
                return this._ClinicBookingCommand
                    ?? (this._ClinicBookingCommand = new MvxCommand(() => _navigationService.Navigate<YourStampCardViewModel>()));
            }
        }

        public IMvxCommand MilestoneMonitorCommand
        {
            get
            {
                return this._MilestoneMonitorCommand
                    ?? (this._MilestoneMonitorCommand = new MvxCommand(() => _navigationService.Navigate<YourStampCardViewModel>()));
            }
        }

        public IMvxCommand BabyHubCommand
        {
            get
            {
                return this._BabyHubCommand
                    ?? (this._BabyHubCommand = new MvxCommand(() => _navigationService.Navigate<YourStampCardViewModel>()));
            }
        }

        public IMvxCommand MyBabyClubProfileCommand
        {
            get
            {
                return this._MyBabyClubProfileCommand
                    ?? (this._MyBabyClubProfileCommand = new MvxCommand(() => _navigationService.Navigate<YourStampCardViewModel>()));
            }
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// No navigation parameter is used, and Start only defers to the base class.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }
    }
}
