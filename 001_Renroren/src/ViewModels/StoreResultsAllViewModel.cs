/*
 * Result list for every store found. It adds nothing to StoreResultsBaseViewModel except keeping
 * its own reference to the navigation service, which it also passes to the base.
 */
using Renroren.Models;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class StoreResultsAllViewModel : StoreResultsBaseViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public StoreResultsAllViewModel(IMvxMessenger messenger, IMvxNavigationService navigationService)
            : base(messenger, navigationService)
        {
            _navigationService = navigationService;
        }
    }
}
