/*
 * Runs the same registration step without a gender choice. It collects names, email, cell number
 * and passwords, checks them with the rules declared in ConfigureValidation, and on Next passes a
 * new RegisterModel to the promotion screen. Prepare stores the incoming model so its date of
 * birth can be carried forward, which means Prepare has to run before Next. The outgoing model is
 * marked as a South African resident and given a fixed gender instead of one taken from the user.
 * The terms command opens a web view screen through the navigation service.
 */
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
    public class NewRegistrationNonCCMemberViewModel : BaseValidationViewModel<RegisterModel>
    {
        private readonly ICustomerManager _customerManager;
        /// <summary>
        /// Incoming model stored by Prepare. CaptureUserDetails reads only its DateOfBirth.
        /// </summary>
        private RegisterModel registerModel;
        
        private readonly IMvxNavigationService _navigationService;
        private string _firstName;
        private string _lastName;
        private string _emailAddress;
        private string _password;
        private string _confirmPassword;
        private string _cellNumber;
        private string _busyMessage;
        private IMvxCommand _nextCommand;
        private bool _hasAcceptedTermsAndConditions;
        private bool _showGenderPrefrenceView;
        private bool _isMaleUser;
        private IMvxCommand _toggleHasAcceptedTermsAndConditionsCommand;


        public NewRegistrationNonCCMemberViewModel(IMvxLogProvider logProvider, ICustomerManager customerManager,
                    IUserSettings userSettings, IEventLogger eventLogger, IAuthenticationManager authenticationManager, IMvxNavigationService navigationService)
            : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Register";
            _customerManager = customerManager;
            _navigationService = navigationService;          
        }

        public override string AnalyticsPageTitle
        {
            get { return "Register"; }
        }

        public string FirstName
        {
            get { return _firstName; }
            set
            {
                // NameSummary is re-raised only when SetProperty reports an actual change.
                if (SetProperty(ref _firstName, value))
                {
                    RaisePropertyChanged(() => NameSummary);
                }
            }
        }

        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (SetProperty(ref _lastName, value))
                {
                    RaisePropertyChanged(() => NameSummary);
                }
            }
        }

        /// <summary>
        /// For example, "Ann" and "Lee" give "Ann Lee". A null part shows as empty.
        /// </summary>
        public string NameSummary => $"{FirstName} {LastName}";

        public string EmailAddress
        {
            get { return _emailAddress; }
            set
            {
                SetProperty(ref _emailAddress, value);
            }
        }

        public string Password
        {
            get { return _password; }
            set
            {
                SetProperty(ref _password, value);
            }
        }

        public string ConfirmPassword
        {
            get { return _confirmPassword; }
            set
            {
                SetProperty(ref _confirmPassword, value);
            }
        }

        public string CellNumber
        {
            get { return _cellNumber; }
            set
            {
                // An immediate check once exactly ten characters are entered. Other lengths wait
                // for the full Validate on Next.
                if (SetProperty(ref _cellNumber, value))
                {
                    if (!string.IsNullOrEmpty(_cellNumber) && _cellNumber.Length == 10)
                    {
                        Validate(() => CellNumber);
                    }
                }
            }
        }

        public string BusyMessage
        {
            get { return _busyMessage; }
            set { SetProperty(ref _busyMessage, value); }
        }

        public IMvxCommand NextCommand
        {
            get
            {
                // Created on first access and reused afterwards, so bindings share one instance.
                _nextCommand = _nextCommand ?? new MvxCommand(NextButtonClicked);
                return _nextCommand;
            }
        }

        /// <summary>
        /// Fixed true flags that the view can bind to for required-field markers.
        /// </summary>
        public bool FirstNameIsRequired { get => true; }
        public bool LastNameIsRequired { get => true; }
        public bool EmailAddressIsRequired { get => true; }
        public bool EmailIsRequired { get => true; }
        public bool PasswordIsRequired { get => true; }

        public bool HasAcceptedTermsAndConditions
        {
            get { return _hasAcceptedTermsAndConditions; }
            set { SetProperty(ref _hasAcceptedTermsAndConditions, value); }
        }

        public bool ShowGenderPrefrenceView
        {
            get { return _showGenderPrefrenceView; }
            set { SetProperty(ref _showGenderPrefrenceView, value); }
        }
        public bool CellNumberIsRequired { get => true; }

        public bool IsMaleUser
        {
            get { return _isMaleUser; }
            set { SetProperty(ref _isMaleUser, value); }
        }

        public IMvxCommand ToggleHasAcceptedTermsAndConditionsCommand
        {
            get
            {
                // Each execution flips the flag, which the terms rule below requires to be true.
                _toggleHasAcceptedTermsAndConditionsCommand = _toggleHasAcceptedTermsAndConditionsCommand ?? new MvxCommand(() =>
                {
                    HasAcceptedTermsAndConditions = !HasAcceptedTermsAndConditions;
                });

                return _toggleHasAcceptedTermsAndConditionsCommand;
            }
        }

        public IMvxCommand TermsAndConditionsCommand
        {
            get
            {
                // A new command instance is built each time this property is read.
                return new MvxCommand(() =>
                {
                    var webViewLink = "https://shop.example/legalHelp?utm_medium=app&utm_source=app";
                    OpenWebView(webViewLink);
                });
            }
        }

        /// <summary>
        /// Because this is async void, the caller does not await navigation. A null or empty link
        /// does nothing.
        /// </summary>
        private async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                // Passes the link and false as a tuple, which ShopOnlineViewModel takes as its
                // navigation parameter.
                var tupleData = new System.Tuple<string, bool>(webViewLink, false);
                await _navigationService.Navigate<ShopOnlineViewModel, System.Tuple<string, bool>>(tupleData);
            }
        }

        public override async void Start()
        {
            base.Start();

            // Hides the gender choice after base startup.
            this.ShowGenderPrefrenceView = false;
        }

        protected override void ConfigureValidation()
        {
            // The required rules reject missing values. The length, format and match rules below
            // cover the rest.
            Validator.AddRequiredRule(() => FirstName, "First name can't be empty");
            Validator.AddRequiredRule(() => LastName, "Last name can't be empty");
            Validator.AddRequiredRule(() => EmailAddress, "Email address can't be empty");
            Validator.AddRequiredRule(() => CellNumber, "Cell number can't be empty");
            Validator.AddRequiredRule(() => Password, "Password can't be empty");
            Validator.AddRequiredRule(() => ConfirmPassword, "Confirm Password can't be empty");

            // Assert passes only when the flag is true, so Next stops here until the terms are
            // accepted.
            Validator.AddRule(() => HasAcceptedTermsAndConditions, () => RuleResult.Assert(HasAcceptedTermsAndConditions, "Terms & conditions need to be accepted in order to continue."));
            // A null name passes here and is caught by the required rule. For example, 31
            // characters fail and 30 pass.
            Validator.AddRule(() => FirstName, () => RuleResult.Assert(FirstName == null || FirstName.Length <= 30, "First name must be 30 characters or less"));
            Validator.AddRule(() => LastName, () => RuleResult.Assert(LastName == null || LastName.Length <= 30, "Last name must be 30 characters or less"));
            // CellNumberValidator decides validity. The immediate check in the setter also runs
            // this rule.
            Validator.AddRule(() => CellNumber, () => RuleResult.Assert(CellNumberValidator.IsValid(CellNumber), "Cell number must be 10 digits"));
            Validator.AddRule(() => EmailAddress, () => RuleResult.Assert(EmailValidator.FormatIsValid(EmailAddress), "Email address format is not valid"));
            Validator.AddRule(() => Password, () => RuleResult.Assert(PasswordLengthValidator.IsValid(Password), "Password must be at least 6 characters"));
            // Uses string equality, so any difference in case or whitespace fails the match.
            Validator.AddRule(() => ConfirmPassword, () => RuleResult.Assert(Password == ConfirmPassword, "Password and Confirm password do not match"));
        }

        private void NextButtonClicked()
        {
            // Validate runs every configured rule. Only a full pass builds and sends the model.
            if (Validate())
            {
                CaptureUserDetails();
            }
            else
            {
                UpdateFieldEditing();
            }
        }


        void CaptureUserDetails()
        {
            try
            {
                // Fields are copied from the bound properties, and DateOfBirth comes from the
                // model stored by Prepare. Residency is set to true, GenderString to "1", and
                // Gender to BoolToGender(true), whatever the user entered.
                var requestData = new RegisterModel
                {
                    FirstName = FirstName,
                    LastName = LastName,
                    EmailAddress = EmailAddress,
                    CellNumber = CellNumber,
                    Password = Password,
                    ConfirmPassword = ConfirmPassword,
                    IsSouthAfricanResident = true,
                    GenderString = "1",
                    DateOfBirth = registerModel.DateOfBirth,
                    Gender = RegisterModel.BoolToGender(true)
                };
             
                // Navigation is started without being awaited.
                _navigationService.Navigate<NewRegistrationPromotionViewModel, RegisterModel>(requestData);
            }
            catch (System.Exception)
            {
            }
        }

        public override void Prepare(RegisterModel parameter)
        {
            // Must run before Next, because CaptureUserDetails dereferences this model for
            // DateOfBirth.
            registerModel = parameter;
        }

        void UpdateFieldEditing()
        {

        }

        /// <summary>
        /// Packs a heading, two description lines, two contact numbers and an empty link into the
        /// six-string tuple that PharmacyErrorViewModel takes.
        /// </summary>
        void showGenericError()
        {
            var heading = "Error";
            var desc1 = "Please try again later \n";
            var desc2 = "or call us on \n\n";
            var tell1 = "0800 000 000";
            var tell2 = "+27 00 000 0000 (outside SA)";
            string webViewLink = string.Empty;
            var data = new System.Tuple<string, string, string, string, string, string>(heading, desc1, desc2, tell1, tell2, webViewLink);
            _navigationService.Navigate<PharmacyErrorViewModel, System.Tuple<string, string, string, string, string, string>>(data);
        }
    }
}
