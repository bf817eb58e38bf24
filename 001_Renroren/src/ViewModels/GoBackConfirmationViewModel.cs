/*
 * Offers one bindable command that asks the navigation service to close the current view and go
 * back. It does this by passing a presentation hint rather than closing a view model directly.
 */
using Renroren.PresentationHints;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class GoBackConfirmationViewModel : MvxViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public GoBackConfirmationViewModel(IMvxNavigationService navigationService)
        {
            _navigationService = navigationService;
        }

        private IMvxCommand _goBackCommand;

        public IMvxCommand GoBackCommand
            => _goBackCommand ??
               (_goBackCommand = new MvxCommand(() => _navigationService.ChangePresentation(
                   new BackPresentationHint(BackNavigation.CloseAndGoBack))));
    }
}
