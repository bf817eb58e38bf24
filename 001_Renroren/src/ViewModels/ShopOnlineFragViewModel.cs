/*
 * Backs a shop-online fragment page whose only action is ShowShoppingListCommand, which navigates
 * to ShoppingListsViewModel. The constructor sets the heading and turns PageAllowsClubCardInTopBar
 * off, and Prepare ignores its parameter.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;

namespace Renroren.ViewModels
{
    public class ShopOnlineFragViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        public ShopOnlineFragViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            PageAllowsClubCardInTopBar = false;
            Heading = "Shop Online";
            _navigationService = navigationService;
        }
        public override string AnalyticsPageTitle => "Shop Online";

        private bool _pageAllowsClubCardInTopBar;
        public bool PageAllowsClubCardInTopBar
        {
            get { return _pageAllowsClubCardInTopBar; }
            set { SetProperty(ref _pageAllowsClubCardInTopBar, value); }
        }

        private IMvxCommand _showShoppingListCommand;
        public IMvxCommand ShowShoppingListCommand
        {
            get
            {
                // Built once and cached in the field. The Navigate task is not awaited, so the
                // command returns before navigation completes.
                return _showShoppingListCommand ?? (_showShoppingListCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<ShoppingListsViewModel>();
                }));
            }
        }

        public override void Prepare(object parameter)
        {

        }
    }
}
