/*
 * View model for the BabyClub stamp-card screen, offering two commands that open BrandAViewModel
 * and BrandBViewModel without a parameter. Each command is created on its first read and cached in
 * its field.
 */
namespace Renroren.ViewModels.BabyClub
{
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using MvvmCross.Commands;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;

    public class YourStampCardViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Null until the matching property is first read, after which the same MvxCommand is
        /// returned.
        /// </summary>
        private IMvxCommand _BrandACommand;
        private IMvxCommand _BrandBCommand;

        public YourStampCardViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IEventLogger eventLogger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            // The heading is fixed at construction.
            this.Heading = "BabyClub";
        }

        public IMvxCommand BrandACommand
        {
            get
            {
                return this._BrandACommand
                    ?? (this._BrandACommand = new MvxCommand(() => _navigationService.Navigate<BrandAViewModel>()));
            }
        }

        public IMvxCommand BrandBCommand
        {
            get
            {
                return this._BrandBCommand
                    ?? (this._BrandBCommand = new MvxCommand(() => _navigationService.Navigate<BrandBViewModel>()));
            }
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// Takes no navigation data, and Start only runs the base start-up.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }
    }
}
