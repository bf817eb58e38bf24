/*
 * Backs a BabyClub opt-in form that holds a date of birth or expected date, the child's name and
 * surname, and commands to opt in or to add and remove children. Setting the date validates it
 * through the base validation class and keeps a display string in step with it. Opting in goes to
 * BabyClubHomeViewModel.
 */
namespace Renroren.ViewModels.BabyClub
{
    using System;
    using System.Globalization;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Threading;
    using System.Reactive.Threading.Tasks;
    using System.Threading.Tasks;
    using Renroren.Extensions;
    using Renroren.Helpers;
    using Renroren.Interfaces;
    using Renroren.Managers;
    using Renroren.Models;
    using Renroren.Validators;
    using MvvmCross.Commands;
    using MvvmCross.Logging;
    using MvvmCross.Navigation;
    using MvvmValidation;

    public class OptInAlreadyPregnantViewModel : BaseValidationViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// The raw date chosen by the user, null until one is picked.
        /// </summary>
        private System.DateTime? _DobOrExpectedDate;
        /// <summary>
        /// Display copy of the date, normally written by the DobOrExpectedDate setter.
        /// </summary>
        private string _DobOrExpectedDateFormatted;
        private string _ChildNameEntry;
        private string _ChildSurnameEntry;
        private IMvxCommand _OptInCommand;
        private IMvxAsyncCommand _AddAnotherChildCommand;
        private IMvxAsyncCommand _RemoveChildCommand;

        public OptInAlreadyPregnantViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IEventLogger eventLogger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            this.Heading = "BabyClub";
        }

        public DateTime? DobOrExpectedDate
        {
            get
            {
                return _DobOrExpectedDate;
            }

            set
            {
                // SetProperty returns true only on an actual change, so validation runs when a new
                // non-null date arrives, and clearing the date to null skips validation.
                if (SetProperty(ref _DobOrExpectedDate, value) && _DobOrExpectedDate.HasValue)
                {
                    Validate(() => DobOrExpectedDate);
                }

                // Runs on every set, even when the date is unchanged, and writes the formatted
                // string only when it differs, so clearing the date also clears the display text.
                if (DobOrExpectedDateFormatted != GetDobOrExpectedDateFormatted)
                {
                    DobOrExpectedDateFormatted = GetDobOrExpectedDateFormatted;
                }
            }
        }

        public string DobOrExpectedDateFormatted
        {
            get
            {
                return _DobOrExpectedDateFormatted;
            }

            set
            {
                SetProperty(ref _DobOrExpectedDateFormatted, value);
            }
        }

        /// <summary>
        /// Computed on each read as a two-digit day, a three-letter English month and a four-digit
        /// year under the invariant culture, or null when no date is set.
        /// </summary>
        private string GetDobOrExpectedDateFormatted =>
        DobOrExpectedDate.HasValue ?
            DobOrExpectedDate.Value.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) :
            null;

        public string ChildNameEntry
        {
            get
            {
                return _ChildNameEntry;
            }

            // Unlike the date, the name and surname setters raise PropertyChanged on every
            // assignment, even when the value is the same.
            set
            {
                _ChildNameEntry = value;
                RaisePropertyChanged(() => ChildNameEntry);
            }
        }

        public string ChildSurnameEntry
        {
            get
            {
                return _ChildSurnameEntry;
            }

            set
            {
                _ChildSurnameEntry = value;
                RaisePropertyChanged(() => ChildSurnameEntry);
            }
        }

        public IMvxCommand OptInCommand
        {
            get
            {
                return this._OptInCommand
                    ?? (this._OptInCommand = new MvxCommand(() => _navigationService.Navigate<BabyClubHomeViewModel>()));
            }
        }


        public IMvxAsyncCommand AddAnotherChildCommand
        {
            get
            {
                // Wraps the task-returning method so the view can bind it as an asynchronous
                // command, and it is created once and cached like the other commands.
                return this._AddAnotherChildCommand
                    ?? (this._AddAnotherChildCommand = new MvxAsyncCommand(() => AddAnotherChildAsync()));
            }
        }

        public IMvxAsyncCommand RemoveChildCommand
        {
            get
            {
                return this._RemoveChildCommand
                    ?? (this._RemoveChildCommand = new MvxAsyncCommand(() => RemoveChildAsync()));
            }
        }

        private async Task AddAnotherChildAsync()
        {
        }

        private async Task RemoveChildAsync()
        {
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// No navigation data is used.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }

        protected override void ConfigureValidation()
        {
        }
    }
}
