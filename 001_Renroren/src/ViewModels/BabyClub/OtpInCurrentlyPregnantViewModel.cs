/*
 * Backs the BabyClub opt-in form for a current pregnancy. The user picks an expected date, which
 * is validated through the base validation class and mirrored into a display string, and the
 * opt-in command then opens BabyClubHomeViewModel.
 */
namespace Renroren.ViewModels.BabyClub
{
    using System;
    using System.Globalization;
    using System.Reactive;
    using System.Reactive.Linq;
    using System.Reactive.Threading;
    using System.Reactive.Threading.Tasks;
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

    public class OtpInCurrentlyPregnantViewModel : BaseValidationViewModel<object>
    {
        private readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Null until a date is chosen, and ExpectedDateFormatted follows it.
        /// </summary>
        private System.DateTime? _ExpectedDate;
        private string _ExpectedDateFormatted;
        private IMvxCommand _OptInCommand;

        public OtpInCurrentlyPregnantViewModel(IMvxLogProvider logProvider, IAuthenticationManager authenticationManager, IUserSettings userSettings, IEventLogger eventLogger, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            _navigationService = navigationService;
            this.Heading = "BabyClub";
        }

        public DateTime? ExpectedDate
        {
            get
            {
                return _ExpectedDate;
            }

            set
            {
                // Validation runs only when SetProperty reports a real change to a non-null date,
                // so setting the same date again or clearing it does not validate.
                if (SetProperty(ref _ExpectedDate, value) && _ExpectedDate.HasValue)
                {
                    Validate(() => ExpectedDate);
                }

                // Checked on every set. The formatted string is reassigned only when it differs,
                // so a cleared date also clears the display text and no redundant change is
                // raised.
                if (ExpectedDateFormatted != GetExpectedDateFormatted)
                {
                    ExpectedDateFormatted = GetExpectedDateFormatted;
                }
            }
        }

        public string ExpectedDateFormatted
        {
            get
            {
                return _ExpectedDateFormatted;
            }

            set
            {
                SetProperty(ref _ExpectedDateFormatted, value);
            }
        }

        /// <summary>
        /// Evaluated on each read: "dd MMM yyyy" in the invariant culture gives a two-digit day, an
        /// English month abbreviation and a four-digit year, or null when there is no date.
        /// </summary>
        private string GetExpectedDateFormatted =>
            ExpectedDate.HasValue ?
                ExpectedDate.Value.ToString("dd MMM yyyy", CultureInfo.InvariantCulture) :
                null;

        public IMvxCommand OptInCommand
        {
            get
            {
                return this._OptInCommand
                    ?? (this._OptInCommand = new MvxCommand(() => _navigationService.Navigate<BabyClubHomeViewModel>()));
            }
        }

        public override string AnalyticsPageTitle => "BabyClub";

        public override void Start()
        {
            base.Start();
        }

        /// <summary>
        /// No navigation data is read.
        /// </summary>
        public override void Prepare(object parameter)
        {
        }

        protected override void ConfigureValidation()
        {
        }
    }
}
