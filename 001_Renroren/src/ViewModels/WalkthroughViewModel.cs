/*
 * Hosts the three-page first-run walkthrough. The constructor builds the pharmacy, club card and
 * promotions page view models with its own services and exposes them so the view can bind each
 * page. When the user swipes the walkthrough away, SwipedAwayCommand clears the setting that shows
 * it, closes this screen and opens the login screen.
 */
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.ViewModels;
using MvvmCross.Logging;

namespace Renroren.ViewModels
{
    public class WalkthroughViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;

        public WalkthroughPharmacyViewModel Pharmacy { get; private set; }
        public WalkthroughClubCardViewModel ClubCard { get; private set; }
        public WalkthroughPromotionsViewModel Promotions { get; private set; }

        public WalkthroughViewModel(IMvxLogProvider logProvider, IUserSettings userSettings, IEventLogger eventLogger,
            IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            // The pages are made with new, not by the navigation service, so navigation does not
            // run their Prepare or Start; they share this view model's services.
            Pharmacy = new WalkthroughPharmacyViewModel(logProvider, userSettings, eventLogger, authenticationManager, navigationService);
            ClubCard = new WalkthroughClubCardViewModel(logProvider, userSettings, eventLogger, authenticationManager, navigationService);
            Promotions = new WalkthroughPromotionsViewModel(logProvider, userSettings, eventLogger, authenticationManager, navigationService);
            _navigationService = navigationService;
        }

        public override void Prepare(object parameter)
        {
        }
        /// <summary>
        /// This is the host screen's analytics title; each page view model reports its own title.
        /// </summary>
        public override string AnalyticsPageTitle => "Walkthrough";

        private IMvxCommand _swipedAwayCommand;

        public IMvxCommand SwipedAwayCommand
        {
            get
            {
                // Built on first read and reused, so the setting change and navigation run on each
                // execution.
                return _swipedAwayCommand ?? (_swipedAwayCommand = new MvxCommand(() =>
                {
                    // The Walkthrough shall not be shown again
                    _userSettings.MustShowWalkthrough = false;
                    // Close and Navigate are both started without await, so login is requested
                    // right after the close begins, not after it finishes.
                    _navigationService.Close(this);

                    _navigationService.Navigate<LoginViewModel>();
                }));
            }
        }
    }
}
