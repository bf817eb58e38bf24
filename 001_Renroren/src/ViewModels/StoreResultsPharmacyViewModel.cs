/*
 * Adds nothing to StoreResultsBaseViewModel: list state, commands and navigation all come from the
 * base class, which receives both constructor services.
 */
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class StoreResultsPharmacyViewModel : StoreResultsBaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        public StoreResultsPharmacyViewModel(IMvxMessenger messenger, IMvxNavigationService navigationService) : base(messenger, navigationService)
        {
            _navigationService = navigationService;
        }
    }
}
