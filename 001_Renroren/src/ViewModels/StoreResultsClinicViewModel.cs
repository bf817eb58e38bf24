/*
 * Adds nothing to StoreResultsBaseViewModel: list state, commands and navigation all come from the
 * base class, which receives both constructor services.
 */
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;

namespace Renroren.ViewModels
{
    public class StoreResultsClinicViewModel : StoreResultsBaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;
        public StoreResultsClinicViewModel(IMvxMessenger messenger, IMvxNavigationService navigationService) : base(messenger, navigationService)
        {
            _navigationService = navigationService;
        }
    }
}
