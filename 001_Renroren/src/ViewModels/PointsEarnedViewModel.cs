/*
 * One row in a points breakdown: a name, a value, an optional tooltip, and an optional command
 * name that makes the row open a detail page. Setting CommandName refreshes HasBreakdown and the
 * command's can-execute state. The command navigates only for "PartnerPoints" or "RenrorenPoints";
 * any other non-empty name enables the command, which then does nothing.
 */
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace Renroren.ViewModels
{
    public class PointsEarnedViewModel : MvxNavigationViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public PointsEarnedViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService) : base(logProvider, navigationService)
        {
            _navigationService = navigationService;
        }

        public string Name { get; set; }
        public string Value { get; set; }
        public string Tooltip { get; set; }

        public bool HasTooltip
        {
            // True for any non-empty tooltip text; the setter raises no change, so the value
            // should be set before binding.
            get { return !string.IsNullOrEmpty(Tooltip); }
        }
        private string _commandName;
        public string CommandName
        {
            get { return _commandName; }
            set
            {
                if (SetProperty(ref _commandName, value))
                {
                    RaisePropertyChanged(() => HasBreakdown);
                    // Reading ViewBreakdownCommand here builds the command if it does not exist
                    // yet, so its enabled state follows the new name.
                    ViewBreakdownCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool HasBreakdown
        {
            get { return !string.IsNullOrEmpty(CommandName); }
        }

        private IMvxCommand _viewBreakdownCommand;
        public IMvxCommand ViewBreakdownCommand
        {
            get
            {
                // Built once; its can-execute check reads HasBreakdown, so an empty command name
                // disables the row.
                return _viewBreakdownCommand ?? (_viewBreakdownCommand = new MvxCommand(() =>
                    {
                        if (CommandName == "PartnerPoints")
                        {
                            // The navigation is not awaited; both if checks run, but at most one
                            // can match.
                            _navigationService.Navigate<PartnerPointsViewModel>();
                        }

                        if (CommandName == "RenrorenPoints")
                        {
                            _navigationService.Navigate<RenrorenPointsViewModel>(); 
                        }

                    }, () => HasBreakdown));
            }
        }
    }
}
