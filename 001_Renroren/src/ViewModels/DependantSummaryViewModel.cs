/*
 * Holds a dependant's name and relationship as bindable properties and offers a command that opens
 * the edit screen for this dependant. SetProperty raises change notifications so bound views
 * refresh, and the command navigates to EditDependantViewModel with Id as its parameter.
 */
using MvvmCross.ViewModels;
using Renroren.ViewModels;
using MvvmCross.Navigation;
using MvvmCross.Logging;
using MvvmCross.Commands;

namespace Renroren.ViewModels
{
    public class DependantSummaryViewModel : MvxNavigationViewModel
    {
        private readonly IMvxNavigationService _navigationService;

        public string Id { get; set; }

        // Basic Information
        private string _name;

        private string _relationship;

        private IMvxCommand _editDependantCommand;

        public DependantSummaryViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
            : base(logProvider, navigationService)
        {
            _navigationService = navigationService;
        }

        // Basic Information
        public string Name
        {
            get => _name;
            set => SetProperty(ref _name, value);
        }

        public string Relationship
        {
            get => _relationship;
            set => SetProperty(ref _relationship, value);
        }

        public IMvxCommand EditDependantCommand
        {
            get
            {
                var employeeId = Id;
                // The command is built on the first read and then cached. It sends the Id value
                // read at that moment, so Id must be set before anything binds the command. Later
                // changes to Id do not reach it.
                return _editDependantCommand ?? (_editDependantCommand = new MvxCommand(() =>
                {
                    _navigationService.Navigate<EditDependantViewModel, string>(employeeId);
                }));
            }
        }
    }
}
