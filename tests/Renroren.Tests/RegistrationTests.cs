using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Webkit;
using Renroren.Droid;
using Renroren.Droid.Controls;
using Renroren.Droid.Views;
using Renroren.Models;
using Renroren.ViewModels;
using Xunit;

namespace Renroren.Tests
{
    public class RegistrationTests : AppTest
    {
        /// <summary>An unlinked ClubCard with cashback by email on file (seed.json) and its holder's SA ID.</summary>
        private const string CardWithConsents = "0255555555550";

        private const string CardWithConsentsHolderId = "8806125123085";

        /// <summary>An unlinked ClubCard with no consents on file and its holder's SA ID.</summary>
        private const string CardWithoutConsents = "0298765432101";

        private const string CardWithoutConsentsHolderId = "7901015001086";

        /// <summary>Registering opens the home shell twice (on signing in, then on a cleared stack); the second one stays.</summary>
        private GlobalNavigationViewModel HomeShellAfterRegistering()
        {
            WaitFor(() => Navigated.OfType<GlobalNavigationViewModel>().Count() == 2, "the home shell opened the second time");
            return Shown<GlobalNavigationViewModel>();
        }

        [Fact]
        public void ClubCardMemberRegistersAndLandsOnTheHomeShell()
        {
            var form = MemberForm(Questions(), CardWithConsents, CardWithConsentsHolderId);
            Assert.False(form.ShowGenderPrefrenceView);

            Fill(form, "lerato@example.com");
            Tap(form.CreateAccountCommand);

            HomeShellAfterRegistering();
            Assert.IsType<GlobalNavigationView>(Device.CurrentActivity);
            var home = Shown<HomeViewModel>();
            WaitFor(() => home.FirstName == "Lerato", "the new member's name on the home screen");
            var user = State.FindUserByEmail("lerato@example.com");
            Assert.Equal(CardWithConsents, user.ClubCardNumber);
            Assert.Equal(user.CustomerId, State.FindCard(CardWithConsents).LinkedCustomerId);
            Assert.Equal(("1988-06-12", "1", "0821110000"), (user.DateOfBirth, user.Gender, user.CellNumber));
            Assert.True(user.AccountEmailConsent);
        }

        [Fact]
        public void ClubCardWithoutConsentsOnFileAsksForThemBeforeTheAccountIsCreated()
        {
            var questions = Questions();
            Tap(questions.SetResidentAsNoCommand);
            OnMainThread(() => questions.DateOfBirth = new DateTime(1979, 1, 1));
            var form = MemberForm(questions, CardWithoutConsents, null);
            Assert.True(form.ShowGenderPrefrenceView);
            Fill(form, "lerato@example.com");
            Tap(form.SetGenderAsFemaleCommand);
            Tap(form.CreateAccountCommand);

            var consents = Shown<NewRegistrationPromotionViewModel>();
            Assert.Null(State.FindUserByEmail("lerato@example.com"));
            Tap(consents.CreateAccountCommand);
            Assert.Equal(new Dictionary<string, string>
            {
                ["HasSelectedEmailCashbackCheckbox"] = "At least one option must be selected.",
                ["HasSelectedEmailPromotionCheckbox"] = "At least one option must be selected."
            }, Messages(consents.Errors));

            OnMainThread(() => consents.HasSelectedSmsCashbackCheckbox = true);
            Tap(consents.CreateAccountCommand);
            Assert.Equal(new[] { "HasSelectedEmailPromotionCheckbox" }, consents.Errors.Keys);

            OnMainThread(() => consents.HasSelectedEmailPromotionCheckbox = true);
            Tap(consents.CreateAccountCommand);
            Shown<GlobalNavigationViewModel>();
            var user = State.FindUserByEmail("lerato@example.com");
            Assert.Equal((CardWithoutConsents, false, null, "1979-01-01", "2"),
                (user.ClubCardNumber, user.SaResident, user.IdNumber, user.DateOfBirth, user.Gender));
            Assert.Equal((false, true, true, false),
                (user.AccountEmailConsent, user.AccountSmsConsent, user.MarketingEmailConsent, user.MarketingSmsConsent));
        }

        [Fact]
        public void ClubCardRegistrationRefusedShowsTheServersHeadingAndMessage()
        {
            var questions = Questions();
            var users = State.Users.Count;

            ExpectError(MemberForm(questions, "0200000000000", CardWithoutConsentsHolderId), "lerato@example.com", "Lerato",
                "ClubCard not found", "We could not find a ClubCard with this number.");
            ExpectError(MemberForm(questions, "0212345678901", CardWithoutConsentsHolderId), "lerato@example.com", "Lerato",
                "ClubCard already registered", "This ClubCard is already linked to an online account.");
            ExpectError(MemberForm(questions, CardWithoutConsents, CardWithConsentsHolderId), "lerato@example.com", "Lerato",
                "Details do not match", "Your details do not match those of the ClubCard holder.");
            ExpectError(MemberForm(questions, CardWithoutConsents, CardWithoutConsentsHolderId), "lerato@example.com", "   ",
                "Registration failed", "Please check your details and try again.");
            Assert.Equal(users, State.Users.Count);
            Assert.Null(State.FindCard(CardWithoutConsents).LinkedCustomerId);

            var form = MemberForm(questions, CardWithoutConsents, CardWithoutConsentsHolderId);
            Fill(form, SeededEmail);
            Tap(form.CreateAccountCommand);
            var info = Shown<Renroren.ViewModels.AlertViewModel.InfoViewModel>();
            Assert.Equal(("Account exists", "An account with this email address already exists. Please sign in."), (info.Heading, info.Message));
            Assert.IsType<StartView>(Device.Activities[Device.Activities.Count - 2]);
            Assert.Equal(users, State.Users.Count);
        }

        [Fact]
        public void ClubCardMemberFormRules()
        {
            var form = MemberForm(Questions(), CardWithConsents, CardWithConsentsHolderId);
            Tap(form.CreateAccountCommand);
            Assert.Equal(new Dictionary<string, string>
            {
                ["FirstName"] = "First name can't be empty",
                ["LastName"] = "Last name can't be empty",
                ["EmailAddress"] = "Email address can't be empty",
                ["CellNumber"] = "Cell number can't be empty",
                ["Password"] = "Password can't be empty",
                ["ConfirmPassword"] = "Confirm Password can't be empty",
                ["HasAcceptedTermsAndConditions"] = "Terms & conditions need to be accepted in order to continue."
            }, Messages(form.Errors));

            Fill(form, "lerato@example", new string('a', 31));
            OnMainThread(() =>
            {
                form.LastName = new string('b', 31);
                form.CellNumber = "082111000";
                form.Password = "Abc12";
                form.ConfirmPassword = "Abc123";
            });
            Tap(form.ToggleHasAcceptedTermsAndConditionsCommand);
            Tap(form.CreateAccountCommand);
            Assert.Equal(new Dictionary<string, string>
            {
                ["FirstName"] = "First name must be 30 characters or less",
                ["LastName"] = "Last name must be 30 characters or less",
                ["EmailAddress"] = "Email address format is not valid",
                ["CellNumber"] = "Cell number must be 10 digits",
                ["Password"] = "Password must be at least 6 characters",
                ["ConfirmPassword"] = "Password and Confirm password do not match",
                ["HasAcceptedTermsAndConditions"] = "Terms & conditions need to be accepted in order to continue."
            }, Messages(form.Errors));
            Assert.Same(form, Shown<NewRegistrationCCMemberViewModel>());
            Assert.Null(State.FindUserByEmail("lerato@example"));
        }

        [Fact]
        public void TermsAndConditionsLinkOpensTheLegalPageInTheInAppWebView()
        {
            MemberForm(Questions(), CardWithConsents, CardWithConsentsHolderId);
            Device.CurrentActivity.FindViewById<RenrorenUnderlinedTextView>(Resource.Id.button_ReviewTermsConditions).PerformClick();

            var page = Shown<ShopOnlineViewModel>();
            var webView = Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview);
            Assert.Equal("https://shop.example/legalHelp?utm_medium=app&utm_source=app", page.WebsiteUrl);
            Assert.Equal(page.WebsiteUrl, webView.Url);
            Assert.Empty(webView.LastRequestHeaders);
            Assert.Empty(Device.ExternalIntents);

            Device.Back();
            Shown<NewRegistrationCCMemberViewModel>();
        }

        [Fact]
        public void QuestionsCheckTheAnswersAndLeadToTheMatchingForm()
        {
            var questions = Questions();
            Tap(questions.NextCommand);
            Assert.Equal("Please enter ClubCard no.", questions.Errors["ClubCardNumber"].Message);
            Assert.Equal("Please enter/check SA ID no.", questions.Errors["SouthAfricanIdNumber"].Message);

            OnMainThread(() =>
            {
                questions.ClubCardNumber = "0312345678901";
                questions.SouthAfricanIdNumber = "8806125123084";
            });
            Tap(questions.NextCommand);
            Assert.Equal("Please check ClubCard no.", questions.Errors["ClubCardNumber"].Message);
            Assert.Equal("Please enter/check SA ID no.", questions.Errors["SouthAfricanIdNumber"].Message);
            Assert.Null(questions.DateOfBirth);

            OnMainThread(() => questions.SouthAfricanIdNumber = CardWithConsentsHolderId);
            Assert.Equal(new DateTime(1988, 6, 12), questions.DateOfBirth);

            Tap(questions.SetHaveClubCardAsNoCommand);
            Tap(questions.NextCommand);
            Shown<NewRegistrationNonCCMemberViewModel>();
            Device.Back();

            Tap(questions.SetResidentAsNoCommand);
            OnMainThread(() => questions.DateOfBirth = DateTime.Today.AddYears(-17));
            Assert.Equal("Please enter/check Date of birth", questions.Errors["DateOfBirth"].Message);
            Tap(questions.NextCommand);
            Assert.Same(questions, Shown<NewRegistrationViewModel>());

            OnMainThread(() => questions.DateOfBirth = new DateTime(1990, 5, 20));
            Tap(questions.NextCommand);
            Shown<NewRegistrationNonCCMemberNonSAViewModel>();
            Device.Back();

            Tap(questions.SetHaveClubCardAsYesCommand);
            OnMainThread(() => questions.ClubCardNumber = "02 5555 5555 550");
            Tap(questions.NextCommand);
            Assert.True(Shown<NewRegistrationCCMemberViewModel>().ShowGenderPrefrenceView);
        }

        [Fact]
        public void NewCustomerJoinsClubCardAndCanSignInAgainWithThatPassword()
        {
            var questions = Questions();
            Tap(questions.SetHaveClubCardAsNoCommand);
            OnMainThread(() => questions.SouthAfricanIdNumber = "9202204720083");
            Tap(questions.NextCommand);
            var form = Shown<NewRegistrationNonCCMemberViewModel>();
            Fill(form, "lerato@example.com");
            Tap(form.NextCommand);

            var consents = Shown<NewRegistrationPromotionViewModel>();
            Assert.Null(State.FindUserByEmail("lerato@example.com"));
            OnMainThread(() =>
            {
                consents.HasSelectedEmailCashbackCheckbox = true;
                consents.HasSelectedSmsPromotionCheckbox = true;
            });
            Tap(consents.CreateAccountCommand);

            var home = HomeShellAfterRegistering();
            var user = State.FindUserByEmail("lerato@example.com");
            Assert.Matches(@"^02\d{11}$", user.ClubCardNumber);
            Assert.Equal(user.CustomerId, State.FindCard(user.ClubCardNumber).LinkedCustomerId);
            Assert.Equal(("9202204720083", "1992-02-20", "2", true), (user.IdNumber, user.DateOfBirth, user.Gender, user.SaResident));

            Tap(home.ShowMoreMenuCommand);
            Tap(Shown<MoreMenuViewModel>().SignOutCommand);
            Tap(Shown<StartViewModel>().LoginCommand);
            Login("lerato@example.com", "Secret12");
            Shown<GlobalNavigationViewModel>();
        }

        [Fact]
        public void NonResidentNewCustomerRegistersWithDateOfBirthAndGender()
        {
            var questions = Questions();
            Tap(questions.SetHaveClubCardAsNoCommand);
            Tap(questions.SetResidentAsNoCommand);
            OnMainThread(() => questions.DateOfBirth = new DateTime(1990, 5, 20));
            Tap(questions.NextCommand);
            var form = Shown<NewRegistrationNonCCMemberNonSAViewModel>();
            Fill(form, "anna@example.com");
            Tap(form.SetGenderAsFemaleCommand);
            Tap(form.NextCommand);

            var consents = Shown<NewRegistrationPromotionViewModel>();
            OnMainThread(() =>
            {
                consents.HasSelectedSmsCashbackCheckbox = true;
                consents.HasSelectedEmailPromotionCheckbox = true;
            });
            Tap(consents.CreateAccountCommand);

            Shown<GlobalNavigationViewModel>();
            var user = State.FindUserByEmail("anna@example.com");
            Assert.Equal((false, null, "1990-05-20", "2"), (user.SaResident, user.IdNumber, user.DateOfBirth, user.Gender));
            Assert.NotNull(State.FindCard(user.ClubCardNumber));
        }

        private NewRegistrationViewModel Questions()
        {
            Launch();
            Tap(Shown<StartViewModel>().JoinCommand);
            return Shown<NewRegistrationViewModel>();
        }

        /// <summary>Answers the questions as a ClubCard member with this card (and SA ID, for a resident); returns the form.</summary>
        private NewRegistrationCCMemberViewModel MemberForm(NewRegistrationViewModel questions, string card, string idNumber)
        {
            WaitFor(() => Device.CurrentActivity is NewRegistrationView, "the registration questions");
            Tap(questions.SetHaveClubCardAsYesCommand);
            OnMainThread(() => questions.ClubCardNumber = card);
            if (idNumber != null)
            {
                OnMainThread(() => questions.SouthAfricanIdNumber = idNumber);
            }

            Tap(questions.NextCommand);
            return Shown<NewRegistrationCCMemberViewModel>();
        }

        /// <summary>Fills a registration form (the three forms share these members) with valid details.</summary>
        private static void Fill(dynamic form, string email, string firstName = "Lerato")
        {
            OnMainThread(() =>
            {
                form.FirstName = firstName;
                form.LastName = "Mokoena";
                form.EmailAddress = email;
                form.CellNumber = "0821110000";
                form.Password = "Secret12";
                form.ConfirmPassword = "Secret12";
                if (!form.HasAcceptedTermsAndConditions)
                {
                    form.ToggleHasAcceptedTermsAndConditionsCommand.Execute();
                }
            });
        }

        /// <summary>A form's errors as the user reads them: field and message.</summary>
        internal static Dictionary<string, string> Messages(IDictionary<string, TValidationError> errors)
        {
            return errors.ToDictionary(e => e.Key, e => e.Value.Message);
        }

        private void ExpectError(NewRegistrationCCMemberViewModel form, string email, string firstName, string heading, string message)
        {
            Fill(form, email, firstName);
            Tap(form.CreateAccountCommand);
            var error = Shown<PharmacyErrorViewModel>();
            Assert.Equal((heading, message + "\n"), (error.Heading, error.TryAgainLaterMessage));
            Device.Back();
            Device.Back();
        }
    }
}
