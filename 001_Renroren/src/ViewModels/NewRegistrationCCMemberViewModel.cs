/*
 * Drives the last step of a simplified customer registration. The user enters name, email, cell
 * number and password and accepts the terms; MvvmValidation rules check these before one
 * RegisterCustomerRequest goes to the customer manager. Prepare must run first, because that
 * request also takes club card, residency, ID number and date of birth from the RegisterModel
 * handed in there. The server's result code then picks the next step: an error screen, a return to
 * the start screen, a hand-off to the promotion screen, or, on success, storing the credentials
 * and signing in at once through LoginAsync.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Renroren.Enumerations;
using Renroren.Exceptions;
using Renroren.Helpers;
using Renroren.Interfaces;
using Renroren.Managers;
using Renroren.Models;
using Renroren.Validators;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using MvvmValidation;
using Plugin.Settings;
using Xamarin.Essentials;

namespace Renroren.ViewModels
{
    /// <summary>
    /// Registration form bound to a RegisterModel that an earlier screen passes in; validation
    /// rules come from ConfigureValidation and run through the base class's Validate calls.
    /// </summary>
    public class NewRegistrationCCMemberViewModel : BaseValidationViewModel<RegisterModel>
    {
        readonly ICustomerManager _customerManager;
        readonly IMvxNavigationService _navigationService;
        /// <summary>
        /// Set only in Prepare. CreateAccountAsync reads it with no null check, so the view model
        /// must be prepared before the create command fires.
        /// </summary>
        RegisterModel registerModel { get; set; }

        string _firstName;
        string _lastName;
        string _emailAddress;
        string _password;
        string _confirmPassword;
        string _cellNumber;
        bool _isEditingName;
        bool _isEditingEmailAddress;
        bool _isEditingCellNumber;
        string _busyMessage;

        public NewRegistrationCCMemberViewModel(IMvxLogProvider logProvider,
                              ICustomerManager customerManager,
                              IUserSettings userSettings,
                              IEventLogger eventLogger,
                              IAuthenticationManager authenticationManager,
                              IMvxNavigationService navigationService) : base(logProvider, userSettings, eventLogger, authenticationManager, navigationService)
        {
            Heading = "Register";
            _customerManager = customerManager;
            // Starts the gender choice as male so IsMale holds a value even if the user never
            // touches the selector.
            IsMale = true;
            _navigationService = navigationService;
        }

        public override string AnalyticsPageTitle => "Register";

        public string FirstName
        {
            get => _firstName;
            set
            {
                // SetProperty returns true only on a real change, so NameSummary, which is
                // computed and not stored, is announced only then.
                if (SetProperty(ref _firstName, value))
                {
                    RaisePropertyChanged(() => NameSummary);
                }
            }
        }

        public string LastName
        {
            get => _lastName;
            set
            {
                if (SetProperty(ref _lastName, value))
                {
                    RaisePropertyChanged(() => NameSummary);
                }
            }
        }

        /// <summary>
        /// Computed on each read; for example FirstName "Ann" and LastName null give "Ann " because
        /// interpolation writes null as empty.
        /// </summary>
        public string NameSummary => $"{FirstName} {LastName}";

        public string EmailAddress
        {
            get => _emailAddress;
            set => SetProperty(ref _emailAddress, value);
        }

        public string Password
        {
            get => _password;
            set => SetProperty(ref _password, value);
        }

        public string ConfirmPassword
        {
            get => _confirmPassword;
            set => SetProperty(ref _confirmPassword, value);
        }

        public string CellNumber
        {
            get => _cellNumber;
            set
            {
                // Validates early only once the new value is exactly 10 characters long; for
                // example the ninth typed digit stays silent and the tenth runs the cell number
                // rules. Shorter or longer values wait for the full Validate in
                // CreateAccountAsync.
                if (SetProperty(ref _cellNumber, value) && !string.IsNullOrEmpty(_cellNumber) && _cellNumber.Length == 10)
                {
                    Validate(() => CellNumber);
                }
            }
        }

        public bool IsEditingName
        {
            get => _isEditingName;
            set => SetProperty(ref _isEditingName, value);
        }

        public bool IsEditingEmailAddress
        {
            get => _isEditingEmailAddress;
            set => SetProperty(ref _isEditingEmailAddress, value);
        }

        public bool IsEditingCellNumber
        {
            get => _isEditingCellNumber;
            set => SetProperty(ref _isEditingCellNumber, value);
        }

        public string BusyMessage
        {
            get => _busyMessage;
            set => SetProperty(ref _busyMessage, value);
        }

        MvxCommand _editNameCommand;
        public IMvxCommand EditNameCommand
        {
            get
            {
                // Each command is built on first read and cached in its field, so bindings keep
                // getting the same instance.
                _editNameCommand = _editNameCommand ?? new MvxCommand(() =>
                {
                    IsEditingName = true;
                });
                return _editNameCommand;
            }
        }

        MvxCommand _editEmailAddressCommand;
        public IMvxCommand EditEmailAddressCommand
        {
            get
            {
                _editEmailAddressCommand = _editEmailAddressCommand ?? new MvxCommand(() =>
                {
                    IsEditingEmailAddress = true;
                });
                return _editEmailAddressCommand;
            }
        }

        MvxCommand _editCellNumberCommand;
        public IMvxCommand EditCellNumberCommand
        {
            get
            {
                _editCellNumberCommand = _editCellNumberCommand ?? new MvxCommand(() =>
                {
                    IsEditingCellNumber = true;
                });
                return _editCellNumberCommand;
            }
        }   

        MvxCommand _createAccountCommand;
        public IMvxCommand CreateAccountCommand
        {
            get
            {
                // MvxCommand does not await this lambda, so CreateAccountAsync must catch its own
                // errors, which it does with its catch blocks.
                _createAccountCommand = _createAccountCommand ?? new MvxCommand(async () =>
                {
                    await CreateAccountAsync().ConfigureAwait(false);
                });
                return _createAccountCommand;
            }
        }

        /// <summary>
        /// Constant flags for the view to mark mandatory fields; the validator does not read them
        /// and keeps its own required rules.
        /// </summary>
        public bool FirstNameIsRequired => true;
        public bool LastNameIsRequired => true;
        public bool EmailAddressIsRequired => true;
        public bool PasswordIsRequired => true;

        bool _hasAcceptedTermsAndConditions;
        public bool HasAcceptedTermsAndConditions
        {
            get => _hasAcceptedTermsAndConditions;
            set => SetProperty(ref _hasAcceptedTermsAndConditions, value);
        }

        public bool CellNumberIsRequired => true;

        bool _showGenderPrefrenceView;
        public bool ShowGenderPrefrenceView
        {
            get => _showGenderPrefrenceView;
            set => SetProperty(ref _showGenderPrefrenceView, value);
        }

        bool? _isMale;
        public bool? IsMale
        {
            get => _isMale;
            set => SetProperty(ref _isMale, value);
        }

        bool? _isFemale;
        public bool? IsFemale
        {
            get => _isFemale;
            set
            {
                SetProperty(ref _isFemale, value);
                // Keeps IsMale as the negation of the new value; for example setting IsFemale to
                // true makes IsMale false, and setting it to null makes IsMale null too.
                if (IsMale != !value) IsMale = !value;
            }
        }

        MvxCommand _setGenderAsMaleCommand;
        public IMvxCommand SetGenderAsMaleCommand
        {
            get
            {
                _setGenderAsMaleCommand = _setGenderAsMaleCommand ?? new MvxCommand(() =>
                {
                    // The gender commands write only IsMale, which is the value CreateAccountAsync
                    // and CaptureUserDetails read.
                    IsMale = true;
                });
                return _setGenderAsMaleCommand;
            }
        }

        MvxCommand _setGenderAsFemaleCommand;
        public IMvxCommand SetGenderAsFemaleCommand
        {
            get
            {
                _setGenderAsFemaleCommand = _setGenderAsFemaleCommand ?? new MvxCommand(() =>
                {
                    IsMale = false;
                });
                return _setGenderAsFemaleCommand;
            }
        }

        MvxCommand _toggleHasAcceptedTermsAndConditionsCommand;
        public IMvxCommand ToggleHasAcceptedTermsAndConditionsCommand
        {
            get
            {
                _toggleHasAcceptedTermsAndConditionsCommand = _toggleHasAcceptedTermsAndConditionsCommand ?? new MvxCommand(() =>
                {
                    HasAcceptedTermsAndConditions = !HasAcceptedTermsAndConditions;
                });
                return _toggleHasAcceptedTermsAndConditionsCommand;
            }
        }

        /// <summary>
        /// Builds a new command on every read instead of caching one.
        /// </summary>
        public IMvxCommand TermsAndConditionsCommand => new MvxCommand(() => OpenWebView("https://shop.example/legalHelp?utm_medium=app&utm_source=app"));

        /// <summary>
        /// async void, so callers cannot await it or see its exceptions; a null or empty link does
        /// nothing.
        /// </summary>
        async void OpenWebView(string webViewLink)
        {
            if (!string.IsNullOrEmpty(webViewLink))
            {
                // The second tuple item is false here, while the shop menu passes true to the same
                // target view model.
                var vmParameter = Tuple.Create(webViewLink, false);
                await _navigationService.Navigate<ShopOnlineViewModel, Tuple<string, bool>>(vmParameter);
            }
        }

        public override void Prepare(RegisterModel parameter)
        {
            registerModel = parameter;
            // Residents get the gender selector hidden; for anyone else it is shown so the IsMale
            // choice can be made by hand.
            if (registerModel.IsSouthAfricanResident)
            {
                ShowGenderPrefrenceView = false;
            }else
            {
                ShowGenderPrefrenceView = true;
            }
        }

        protected override void ConfigureValidation()
        {
            // Required rules run alongside the format rules below, so an empty field can report
            // more than one message.
            Validator.AddRequiredRule(() => FirstName, "First name can't be empty");
            Validator.AddRequiredRule(() => LastName, "Last name can't be empty");
            Validator.AddRequiredRule(() => EmailAddress, "Email address can't be empty");
            Validator.AddRequiredRule(() => CellNumber, "Cell number can't be empty");
            Validator.AddRequiredRule(() => Password, "Password can't be empty");
            Validator.AddRequiredRule(() => ConfirmPassword, "Confirm Password can't be empty");
            Validator.AddRequiredRule(() => ConfirmPassword, "Confirm Password can't be empty");

            Validator.AddRule(() => HasAcceptedTermsAndConditions, () =>
            {
                return HasAcceptedTermsAndConditions
                    ? RuleResult.Valid()
                    : RuleResult.Invalid("Terms & conditions need to be accepted in order to continue.");
            });

            // Names may be at most 30 characters; for example 31 characters fail, 30 pass.
            Validator.AddRule(() => FirstName, () =>
            {
                return (FirstName.Length <= 30)
                        ? RuleResult.Valid()
                        : RuleResult.Invalid("First name must be 30 characters or less");
            });

            Validator.AddRule(() => LastName, () =>
            {
                return (LastName.Length <= 30)
                        ? RuleResult.Valid()
                        : RuleResult.Invalid("Last name must be 30 characters or less");
            });

            Validator.AddRule(() => CellNumber, () =>
            {
                // CellNumberValidator decides the format; the CellNumber setter also triggers this
                // rule once 10 characters are typed.
                return CellNumberValidator.IsValid(CellNumber)
                    ? RuleResult.Valid()
                    : RuleResult.Invalid("Cell number must be 10 digits");
            });

            Validator.AddRule(() => EmailAddress, () =>
            {
                return EmailValidator.FormatIsValid(EmailAddress)
                    ? RuleResult.Valid()
                    : RuleResult.Invalid("Email address format is not valid");
            });

            Validator.AddRule(() => Password, () =>
            {
                return PasswordLengthValidator.IsValid(Password)
                        ? RuleResult.Valid()
                        : RuleResult.Invalid("Password must be at least 6 characters");
            });

            Validator.AddRule(() => ConfirmPassword, () =>
            {
                // Plain string equality, so case and spaces count. The rule is tied to
                // ConfirmPassword, so a change to Password alone does not re-run it before the
                // next full Validate.
                return Password == ConfirmPassword
                        ? RuleResult.Valid()
                        : RuleResult.Invalid("Password and Confirm password do not match");
            });
        }

        /// <summary>
        /// Turns the enum into the code string the request carries: Unknown gives "0", Male "1",
        /// Female "2", and any other value falls through to an empty string.
        /// </summary>
        public string genderOfUser(Gender userGender)
        {
            string gender = "";

            switch (userGender)
            {
                case Gender.Unknown:
                    gender = "0";
                    break;
                case Gender.Male:
                    gender = "1";
                    break;
                case Gender.Female:
                    gender = "2";
                    break;
            }
            return gender;
        }

        async Task CreateAccountAsync()
        {
            // Validate runs every configured rule; if any fails, nothing is sent and the busy flag
            // is never raised.
            if (Validate())
            {
                IsBusy = true;
                try
                {
                    // A missing stored token gives null here, which is replaced with "No token"
                    // further down.
                    string deviceToken = CrossSettings.Current.GetValueOrDefault("deviceToken", null);

                    var thisBuild = AppInfo.BuildString;
                    var model = DeviceInfo.Model;
                    var osPlatform = DeviceInfo.Platform;
                    var osVersion = DeviceInfo.VersionString;
                    // Platform, model and OS version are packed into one text and sent in the
                    // OsVersion field; AppVersion comes from AppInfo instead.
                    var deviceData = $"osPlatform: {osPlatform} deviceModel: {model} deviceVersion: {osVersion}";

                    RegisterCustomerRequest request = new RegisterCustomerRequest
                    {
                        HasClubCard = registerModel.DoesUserHasClubCard,
                        MemberId = registerModel.ClubCardNumber,

                        FirstName = FirstName,
                        LastName = LastName,
                        IsSaResident = registerModel.IsSouthAfricanResident,
                        IdNumber = registerModel.IdNumber,
                        EmailAddress = EmailAddress,
                        Password = Password,
                        ConfirmPassword = ConfirmPassword,
                        CellNumber = CellNumber,
                        AppVersion = AppInfo.VersionString,
                        OsVersion = deviceData,
                        UserId = EmailAddress,
                        SimplifiedRegistration = true
                    };

                    // With an ID number, gender and date of birth are derived from it and the
                    // IsMale choice is ignored; otherwise both come from the selector and the date
                    // text in registerModel.
                    if (request.IdNumber != null)
                    {
                        Gender userGender = RegisterModel.BoolToGender(IdNumberValidator.IsMale(request.IdNumber));
                        request.Gender = genderOfUser(userGender);
                        request.DateOfBirth = IdNumberValidator.GetDateOfBirth(request.IdNumber);
                    }
                    else
                    {
                        Gender userGender = RegisterModel.BoolToGender(IsMale);

                        request.Gender = genderOfUser(userGender);
                        // Parsed with the invariant culture; an unparsable or null date throws,
                        // which the general catch turns into the generic error screen.
                        request.DateOfBirth = DateTime.Parse(registerModel.DateOfBirth, CultureInfo.InvariantCulture);
                        // DateOfBirthString is set only on this branch, so on the ID number path
                        // it stays unset when CaptureUserDetails copies it.
                        request.DateOfBirthString = registerModel.DateOfBirth;
                    }

                    
                    if (!string.IsNullOrWhiteSpace(deviceToken))
                    {
                        request.DeviceToken = deviceToken;
                    }
                    else
                    {
                        request.DeviceToken = "No token";
                    }


                   CustomerResponse customerInformation = await _customerManager.RegisterAsync(request);
                    // The busy flag drops as soon as the server answers, before any result
                    // handling or navigation.
                    IsBusy = false;

                    // Null-conditional reads let a response with no Result through; its null code
                    // matches none of the listed codes and ends on the generic error screen.
                    string resultCode = customerInformation.Result?.Code;
                    string resultTitle = customerInformation.Result?.ErrorTitle;
                    string resultMessage = customerInformation.Result?.Message;

                    
                    if (resultCode == "400")
                    {
                        // Code "400" goes back to the start screen first and only then shows the
                        // server's title and message as an info message.
                        await _navigationService.Navigate<StartViewModel>();
                        ShowInfoMessage(resultTitle, resultMessage);
                        return;
                    }
                    if (resultCode == "1")
                    {
                        // Codes "1", "3", "42" and "999" all show the server's own title and
                        // message on the error screen.
                        showDynamicErrorMessage(resultTitle, resultMessage);
                        return;
                    }
                    else if (resultCode == "3")
                    {
                        showDynamicErrorMessage(resultTitle, resultMessage);
                        return;
                    }
                    else if (resultCode == "42")
                    {
                        showDynamicErrorMessage(resultTitle, resultMessage);
                        return;
                    }
                    else if (resultCode == "54")
                    {
                        // Code "54" is not an error path: the entered details are copied into a
                        // new RegisterModel and passed to the promotion screen.
                        CaptureUserDetails(request);
                        return;
                    }
                    else if (resultCode == "999")
                    {
                        showDynamicErrorMessage(resultTitle, resultMessage);
                        return;
                    }
                    else if (resultCode != "200" && resultCode != "0")
                    {
                        // Any code other than "200" or "0" that is not handled above ends here.
                        showGenericError();
                        return;
                    }
                    else if (resultCode == "200" || resultCode == "0")
                    {
                        if (!string.IsNullOrWhiteSpace(customerInformation.VersionUpdateMessage))
                        {
                            // A version message is stored only when the server sends a non-blank
                            // one, so an older stored message is left in place otherwise.
                            _userSettings.ShowVersionUpdateMessage = customerInformation.VersionUpdateMessage;
                        }

                        // The username comes from the email the server returns, not the typed
                        // field, while the password comes from the request; LoginAsync reads both
                        // back from settings.
                        _userSettings.Username = customerInformation.EmailAddress;
                        _userSettings.Password = request.Password;
                        await LoginAsync().ConfigureAwait(false);

                        // These registration values are cleared only after LoginAsync returns,
                        // whether or not the sign-in worked.
                        _userSettings.DateOfBirth = null;
                        _userSettings.ClubCardNumber = null;
                        _userSettings.IdNumber = null;

                        return;
                    }

                }
                catch (NotLoggedInException)
                {
                    IsBusy = false;
                    // After a NotLoggedInException the session is ended and the start screen is
                    // opened with a bundle carrying the __CLEAR_STACK__ key.
                    await _authenticationManager.Logout().ConfigureAwait(false);
                    MvxBundle bundle = new MvxBundle(new Dictionary<string, string> { ["__CLEAR_STACK__"] = string.Empty });
                    await _navigationService.Navigate<StartViewModel>(bundle);
                }
                catch (NotConnectedException)
                {
                    IsBusy = false;
                    ShowNotConnectedWarning();
                }
                catch (Exception exception)
                {
                    IsBusy = false;
                    // Any other failure, such as a null response or a bad date string, shows the
                    // generic error screen.
                    showGenericError();
                }
            }
        }

        async Task LoginAsync()
        {
            bool asIntended = true;
            try
            {
                IsBusy = true;
                // Signs in with the credentials CreateAccountAsync just wrote to settings; the
                // false and asIntended arguments are passed through to the authentication manager
                // as they stand.
                LoginResponse loginResponse = await _authenticationManager.LoginAsync(_userSettings.Username, _userSettings.Password, false, asIntended).ConfigureAwait(false);

                if (!string.IsNullOrWhiteSpace(loginResponse.AccessToken))
                {
                    // A fresh account starts with no club card, card type None and an unknown
                    // pharmacy status before the token is saved.
                    _userSettings.HasClubCard = false;
                    _userSettings.ClubCardType = ClubCardType.None;
                    _userSettings.PharmacyRegistrationStatus = PharmacyRegistrationStatus.Unknown;

                    _userSettings.UpdateAccessToken(loginResponse.AccessToken, loginResponse.ExpiresIn, loginResponse.RefreshToken);

                    bool isValidCc = false;
                    MvxBundle bundle = new MvxBundle(new Dictionary<string, string> { ["__CLEAR_STACK__"] = string.Empty });
                    // GlobalNavigationViewModel gets false together with a bundle carrying the
                    // __CLEAR_STACK__ key.
                    var vmParameter = Tuple.Create(isValidCc, bundle);
                    await _navigationService.Navigate<GlobalNavigationViewModel, Tuple<bool, MvxBundle>>(vmParameter);
                }
                else if (loginResponse.ErrorDescription.Contains("Bad credentials"))
                {
                    // Only an error description containing "Bad credentials" shows this message; a
                    // failed sign-in without a token and with any other description ends silently,
                    // and a null description throws into the connection error catch.
                    ShowError("Sign in failed", "Please ensure that your details are correct.");
                }
            }
            catch (NotConnectedException)
            {
                ShowNotConnectedWarning();
            }
            catch (Exception exception)
            {
                ShowError("Connection error", "Please try again later.");
            }
            finally
            {
                // Runs on every exit, so the busy flag is lowered even after navigation or an
                // error message.
                IsBusy = false;
            }
        }

        void CaptureUserDetails(RegisterCustomerRequest registerCustomerRequest)
        {
                // Gender is re-derived from IsMale here even when the request's GenderString was
                // derived from the ID number, so the two fields can disagree.
                RegisterModel model = new RegisterModel
                {
                    IdNumber = registerCustomerRequest.IdNumber,
                    FirstName = registerCustomerRequest.FirstName,
                    LastName = registerCustomerRequest.LastName,
                    EmailAddress = registerCustomerRequest.EmailAddress,
                    CellNumber = registerCustomerRequest.CellNumber,
                    Password = registerCustomerRequest.Password,
                    ConfirmPassword = registerCustomerRequest.ConfirmPassword,
                    IsSouthAfricanResident = registerCustomerRequest.IsSaResident,
                    GenderString = registerCustomerRequest.Gender,
                    Gender = RegisterModel.BoolToGender(IsMale),
                    ClubCardNumber = registerCustomerRequest.MemberId,
                    DateOfBirth = registerCustomerRequest.DateOfBirthString
                };

                // Navigation is started without awaiting, so this method returns before the
                // promotion screen opens.
                _navigationService.Navigate<NewRegistrationPromotionViewModel, RegisterModel>(model);
        }

        private void showDynamicErrorMessage(string errorTitle, string errorMessage)
        {
            // Six strings for the error screen: title, the server message with a newline added, a
            // call prompt, two fixed contact numbers and an empty last item.
            var vmParameters = Tuple.Create(errorTitle, errorMessage + "\n", "Please call us on \n", "0800 000 000", "+27 00 000 0000 (outside SA)", string.Empty);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(vmParameters);
        }

        private void showGenericError()
        {
            // Same layout as the dynamic error but with fixed text, used when the server gives no
            // specific message to show.
            var vmParameters = Tuple.Create("Error", "Please try again later \n", "or call us on \n\n", "0800 000 000", "+27 00 000 0000 (outside SA)", string.Empty);
            _navigationService.Navigate<PharmacyErrorViewModel, Tuple<string, string, string, string, string, string>>(vmParameters);
        }
    }
}
