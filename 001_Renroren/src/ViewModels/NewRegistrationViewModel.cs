/*
 * First registration step: gathers residency, ClubCard ownership, the SA ID number or date of
 * birth, and the ClubCard number, then validates them. Next sends the user to one of three
 * follow-up pages with a RegisterModel. A full 13-character ID number also fills DateOfBirth. The
 * ID number or date of birth is written to user settings, where the final promotion step reads the
 * ID number.
 */
using System;
using System.Globalization;
using System.Linq.Expressions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Validators;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmValidation;

namespace Renroren.ViewModels
{
    public class NewRegistrationViewModel : BaseValidationViewModel<object>
    {
        private readonly ICustomerManager _customerManager;
        private readonly IMvxNavigationService _navigationService;
        private IMvxCommand _nextCommand;
        private string _clubCardNumber;
        private DateTime? _dateOfBirth;


        public NewRegistrationViewModel(
            IMvxLogProvider logProvider,
            IUserSettings userSettings,
            IAuthenticationManager authenticationManager,
            IEventLogger eventLogger,
            ICustomerManager customerManager,
            IMvxNavigationService navigationService
        ) : base(
            logProvider,
            userSettings,
            eventLogger,
            authenticationManager,
            navigationService
        )
        {
            // Both choices start as yes, so a fresh page expects an SA ID number and a ClubCard
            // number.
            Heading = "Register";
            _customerManager = customerManager;
            IsSouthAfricanResident = true;
            HaveClubCardNumber = true;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Register";

        public IMvxCommand NextCommand => _nextCommand ??
                                          (_nextCommand = new MvxCommand(NextButtonClicked));

        public string ClubCardNumber
        {
            get => _clubCardNumber;
            set => SetProperty(ref _clubCardNumber, value);
        }

        public DateTime? DateOfBirth
        {
            get => _dateOfBirth;
            set
            {
                // Validates only when the value changed to a non-null date; clearing the field
                // does not rerun the rule.
                if (SetProperty(ref _dateOfBirth, value) && _dateOfBirth.HasValue)
                {
                    Validate(() => DateOfBirth);
                }
            }
        }

        /// <summary>
        /// Like the other Required flags here, this is constant true.
        /// </summary>
        public bool DateOfBirthIsRequired => true;

        /// <summary>
        /// Each of these four commands is created on first use and sets one yes/no choice. The
        /// validation rules read those choices, so switching one changes which fields are checked.
        /// </summary>
        public IMvxCommand SetResidentAsYesCommand => _setResidentAsYesCommand ?? (_setResidentAsYesCommand = new MvxCommand(() =>
        {
            IsSouthAfricanResident = true;
        }));

        public IMvxCommand SetResidentAsNoCommand => _setResidentAsNoCommand ?? (_setResidentAsNoCommand = new MvxCommand(() =>
        {
            IsSouthAfricanResident = false;
        }));

        public IMvxCommand SetHaveClubCardAsYesCommand => _setHaveClubCardAsYesCommand ?? (_setHaveClubCardAsYesCommand = new MvxCommand(() =>
        {
            HaveClubCardNumber = true;
        }));

        public IMvxCommand SetHaveClubCardAsNoCommand => _setHaveClubCardAsNoCommand ?? (_setHaveClubCardAsNoCommand = new MvxCommand(() =>
        {
            HaveClubCardNumber = false;
        }));

        public bool IsClubCardNumberRequired => true;

        public string SouthAfricanIdNumber
        {
            get => _southAfricanIdNumber;
            set
            {
                // Acts only on a changed, non-blank value exactly 13 characters long; shorter
                // input is neither validated nor used. A date read from the ID is pushed into
                // DateOfBirth, whose setter then validates that date too.
                if (SetProperty(ref _southAfricanIdNumber, value) &&
                    !string.IsNullOrWhiteSpace(_southAfricanIdNumber) && _southAfricanIdNumber.Length == 13)
                {

                    Validate(() => SouthAfricanIdNumber);

                    var selectedDob = IdNumberValidator.GetDateOfBirth(_southAfricanIdNumber);
                    if (selectedDob != null)
                    {
                        DateOfBirth = selectedDob;
                    }
                }
            }
        }

        public bool IsSAIdNumberRequired => true;

        public bool IsSouthAfricanResident
        {
            get => _isSouthAfricanResident;
            set => SetProperty(ref _isSouthAfricanResident, value);
        }

        public bool HaveClubCardNumber
        {
            get => _haveClubCardNumber;
            set => SetProperty(ref _haveClubCardNumber, value);
        }

        private IMvxCommand _setResidentAsYesCommand;
        private IMvxCommand _setResidentAsNoCommand;
        private IMvxCommand _setHaveClubCardAsYesCommand;
        private IMvxCommand _setHaveClubCardAsNoCommand;
        private string _southAfricanIdNumber;
        private bool _isSouthAfricanResident;
        private bool _haveClubCardNumber;

        public override void Start()
        {
            base.Start();
        }

        public override void Prepare(object parameter)
        {
        }

        protected override void ConfigureValidation()
        {
            // Both ClubCard rules pass automatically without a ClubCard; otherwise the number must
            // be present and in a valid format.
            Validator.AddRule(() => ClubCardNumber,
                () => RuleResult.Assert(!HaveClubCardNumber || !string.IsNullOrEmpty(ClubCardNumber), "Please enter ClubCard no."));

            Validator.AddRule(() => ClubCardNumber,
                () => RuleResult.Assert(!HaveClubCardNumber || ClubCardNumberValidator.FormatIsValid(ClubCardNumber), "Please check ClubCard no."));

            // Residents need a valid ID number, and non-residents a date of birth passing the
            // member check. Each rule is skipped for the other group, so a resident with an empty
            // DateOfBirth still passes.
            Validator.AddRule(() => SouthAfricanIdNumber,
                () => RuleResult.Assert(!IsSouthAfricanResident || IdNumberValidator.IsValid(SouthAfricanIdNumber), "Please enter/check SA ID no."));

            Validator.AddRule(() => DateOfBirth,
                () => RuleResult.Assert(IsSouthAfricanResident || (DateOfBirth != null && DateOfBirthValidator.IsValidForMember(DateOfBirth.Value)), "Please enter/check Date of birth"));
        }

        /// <summary>
        /// The settings are written before validation, so they are stored even if Validate fails;
        /// residents store the ID number, others the date of birth.
        /// </summary>
        private void NextButtonClicked()
        {
            if (!IsSouthAfricanResident)
            {
                _userSettings.DateOfBirth = DateOfBirth;
            }
            else
            {
                _userSettings.IdNumber = SouthAfricanIdNumber;
            }

            if (Validate())
            {
                // The three conditions below are mutually exclusive and cover every case, so
                // exactly one page opens: no card as a resident, no card as a non-resident, or a
                // card holder of either residency.
                if (!HaveClubCardNumber && IsSouthAfricanResident)
                {
                    // The resident flag is true here, so DateOfBirth is always null and the model
                    // is otherwise empty.
                    var registerModel = new RegisterModel
                    {
                        DateOfBirth = IsSouthAfricanResident
                            ? null
                            : DateOfBirth?.ToString("dd MMM yyyy", CultureInfo.InvariantCulture),
                    };
                    _navigationService.Navigate<NewRegistrationNonCCMemberViewModel, RegisterModel>(registerModel);

                }

                if (!HaveClubCardNumber && !IsSouthAfricanResident)
                {
                    // The resident flag is false here, so DateOfBirth is formatted with invariant
                    // culture; 5 March 1990 becomes "05 Mar 1990".
                    var registerModel = new RegisterModel
                    {
                        DateOfBirth = IsSouthAfricanResident
                            ? null
                            : DateOfBirth?.ToString("dd MMM yyyy", CultureInfo.InvariantCulture),
                    };
                    _navigationService.Navigate<NewRegistrationNonCCMemberNonSAViewModel, RegisterModel>(registerModel);

                }

                if (HaveClubCardNumber)
                {
                    // Only this branch copies residency, ClubCard state, ID number and ClubCard
                    // number into the model. The ID number is null for non-residents and
                    // DateOfBirth is null for residents.
                    var registerModel = new RegisterModel
                    {
                        IsSouthAfricanResident = IsSouthAfricanResident,
                        DoesUserHasClubCard = HaveClubCardNumber,
                        IdNumber = IsSouthAfricanResident ? SouthAfricanIdNumber : null,
                        ClubCardNumber = HaveClubCardNumber ? ClubCardNumber : null,
                        DateOfBirth = IsSouthAfricanResident
                            ? null
                            : DateOfBirth?.ToString("dd MMM yyyy", CultureInfo.InvariantCulture),
                    };
                    _navigationService.Navigate<NewRegistrationCCMemberViewModel, RegisterModel>(registerModel);
                }
            }
        }
    }
}
