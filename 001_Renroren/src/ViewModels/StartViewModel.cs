/*
 * First-screen view model. On Start it sends a user who is soft or hard logged in straight to
 * GlobalNavigationViewModel. Otherwise it offers commands for logging in, joining, the virtual
 * card and exploring. The login command goes to the walkthrough instead of the login page while
 * MustShowWalkthrough is set in the user settings. Each command is created once and cached, and
 * none of them awaits its navigation task.
 */
using Renroren.Extensions;
using Renroren.Helpers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class StartViewModel : MvxNavigationViewModel
    {
        public const string ClearStackParameter = Constants.MvxBundle.ClearStack;

        protected readonly IUserSettings _userSettings;

        public StartViewModel(IUserSettings userSettings, IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
            _userSettings = userSettings;
            _navigationService = navigationService;
        }

        public IUserSettings UserSettings=> _userSettings;
        readonly IMvxNavigationService _navigationService;

        private IMvxCommand _loginCommand;
        public IMvxCommand LoginCommand
        {
            get
            {
                return _loginCommand ?? (_loginCommand = new MvxCommand(() =>
                {
                    if (_userSettings.MustShowWalkthrough)
                        _navigationService.Navigate<WalkthroughViewModel>();
                    else
                        _navigationService.Navigate<LoginViewModel>();
                }));
            }
        }

        private string _environmentSelected;

        /// <summary>
        /// Plain get and set with no change notification, so a bound view is not told when code
        /// changes this value.
        /// </summary>
        public string EnvironmentSelected
        {
            get { return _environmentSelected; }
            set { _environmentSelected = value; }
        }

        private IMvxCommand _joinCommand;
        public IMvxCommand JoinCommand
        {
            get
            {
                return _joinCommand ?? (_joinCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<NewRegistrationViewModel>();
                }));
            }
        }

        private IMvxCommand _virtualClubCardCommand;
        public IMvxCommand VirtualClubCardCommand
        {
            get
            {
                return _virtualClubCardCommand ?? (_virtualClubCardCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<VirtualClubCardViewModel>();
                }));
            }
        }

        /// <summary>
        /// True when a barcode is stored; a null or empty barcode means no virtual card. The value
        /// is computed on each read and is not announced when the barcode changes.
        /// </summary>
        public bool HasVirtualClubCard => !string.IsNullOrEmpty(_userSettings.ClubCardBarcode);

        private IMvxCommand _exploreCommand;
        public IMvxCommand ExploreCommand
        {
            get
            {
                return _exploreCommand ?? (_exploreCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<GlobalNavigationViewModel>();
                }));
            }
        }

        /// <summary>
        /// Either login state is enough to redirect; with neither, the user stays on this screen.
        /// The method is public, so it can also be called outside Start.
        /// </summary>
        public void NavigateToDashboardIfAlreadyLoggedIn()
        {
            if (UserSettings.IsSoftLoggedIn || UserSettings.IsHardLoggedIn)
            {
                _navigationService.Navigate<GlobalNavigationViewModel>();
            }
        }

        public override void Start()
        {
            base.Start();
            NavigateToDashboardIfAlreadyLoggedIn();
        }
    }
}
