/*
 * Holds a dependant's name, relationship, ID number and allergies as bindable strings. Nothing in
 * this class fills them, and Prepare ignores its parameter, so they stay null until set from
 * outside. The edit command only opens the placeholder page.
 */
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace Renroren.ViewModels
{
    public class DependantDetailsViewModel : BaseViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;

        private string _name;
        private string _relationship;
        private string _idNumber;
        private string _allergies;
        private IMvxCommand _editDependantDetails;

        public DependantDetailsViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IEventLogger eventLogger,
            IAuthenticationManager authenticationManager,
            IMvxNavigationService navigationService
        ) : base(
            logProvider,
            userSettings,
            eventLogger,
            authenticationManager,
            navigationService
        )
        {
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Dependant Details";

        public string Name
        {
            get => _name;
            set
            {
                // SetProperty raises change notification only when the new value differs from the
                // stored one, and the other three setters follow the same pattern.
                SetProperty(ref _name, value);
            }
        }

        public string Relationship
        {
            get => _relationship;
            set
            {
                SetProperty(ref _relationship, value);
            }
        }

        public string IdNumber
        {
            get => _idNumber;
            set
            {
                SetProperty(ref _idNumber, value);
            }
        }

        public string Allergies
        {
            get => _allergies;
            set
            {
                SetProperty(ref _allergies, value);
            }
        }

        /// <summary>
        /// Created on first access and reused afterwards; it opens NotImplementedViewModel rather
        /// than an edit page.
        /// </summary>
        public IMvxCommand EditDependantDetailsCommand => _editDependantDetails ?? (_editDependantDetails = new MvxCommand(() => { 
            _navigationService.Navigate<NotImplementedViewModel>(); 
            }));

        /// <summary>
        /// The navigation parameter is not used.
        /// </summary>
        public override void Prepare(object parameter)
        {
          
        }
    }
}
