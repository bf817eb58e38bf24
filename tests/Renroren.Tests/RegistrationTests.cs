/*
 * These end-to-end tests drive registration from the start screen. They cover the questions
 * screen, the ClubCard member, new customer and non-resident forms it leads to, the consent step
 * and the server's refusals. Questions opens the questions, MemberForm answers them as a ClubCard
 * member and waits for that form, and Fill completes any of the forms with valid details. Each
 * test checks what the screens show and what the stored users and cards hold.
 * HomeShellAfterRegistering checks that a successful registration reaches the home shell with the
 * kept details cleared.
 */
using System;
using System.Linq;
using Android.App;
using Android.Webkit;
using Android.Widget;
using Renroren.Droid;
using Renroren.Droid.Views;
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

        private const string AcceptTerms = "I accept the terms and conditions";

        /// <summary>
        /// The message shows once per consent group left empty, so counting it tells how many
        /// groups still need an option.
        /// </summary>
        private const string AtLeastOne = "At least one option must be selected.";

        /// <summary>Registering signs in, and signing in opens the home shell once.</summary>
        private void HomeShellAfterRegistering()
        {
            Shown<GlobalNavigationViewModel>();
            // The SA ID kept in the settings during registration is cleared once registration
            // completes.
            WaitFor(() => Settings.IdNumber == null, "the registration's details cleared");
            WaitForText("Hi ");
            // The shell must have been navigated to exactly once, even though registering also
            // signs in.
            Assert.Single(Navigated.OfType<GlobalNavigationViewModel>());
        }

        [Fact]
        public void ClubCardMemberRegistersAndLandsOnTheHomeShell()
        {
            Questions();
            MemberForm(CardWithConsents, CardWithConsentsHolderId);
            // With an SA ID given, the member form offers no gender choice; without one, the
            // Female option appears.
            Assert.DoesNotContain("Female", Texts());

            Fill("lerato@example.com");
            Click("Create account");

            HomeShellAfterRegistering();
            Assert.IsType<GlobalNavigationView>(Device.CurrentActivity);
            WaitForText("Hi Lerato!");
            var user = State.FindUserByEmail("lerato@example.com");
            Assert.Equal(CardWithConsents, user.ClubCardNumber);
            Assert.Equal(user.CustomerId, State.FindCard(CardWithConsents).LinkedCustomerId);
            // The date of birth and gender "1" follow from the SA ID given on the questions, and
            // the cell number comes from the form.
            Assert.Equal(("1988-06-12", "1", "0821110000"), (user.DateOfBirth, user.Gender, user.CellNumber));
            // No consent step was shown, and the card's cashback-by-email consent on file becomes
            // the account email consent.
            Assert.True(user.AccountEmailConsent);
        }

        [Fact]
        public void ClubCardWithoutConsentsOnFileAsksForThemBeforeTheAccountIsCreated()
        {
            Questions();
            Click("Not an SA resident");
            PickDate("Date of birth", new DateTime(1979, 1, 1));
            // A non-resident gives a date of birth instead of an SA ID, so null makes MemberForm
            // skip the ID field.
            MemberForm(CardWithoutConsents, null);
            Fill("lerato@example.com");
            Click("Female");
            Assert.False(Find<RadioButton>(radio => radio.Text == "Male", "the male option").Checked);
            Click("Create account");

            Shown<NewRegistrationPromotionViewModel>();
            // No account exists yet, since it is created only once the consents are given.
            Assert.Null(State.FindUserByEmail("lerato@example.com"));
            Click("Create account");
            // With nothing ticked, both the cashback group and the promotions group show the
            // message.
            WaitFor(() => Texts().Count(text => text == AtLeastOne) == 2, "both consent messages");

            Click("Cashback by SMS");
            Click("Create account");
            WaitFor(() => Texts().Count(text => text == AtLeastOne) == 1, "the promotions message alone");

            Click("Promotions by email");
            Click("Create account");
            Shown<GlobalNavigationViewModel>();
            var user = State.FindUserByEmail("lerato@example.com");
            // Gender "2" is the Female choice, and with no SA ID the ID stays null while the
            // picked date is stored.
            Assert.Equal((CardWithoutConsents, false, null, "1979-01-01", "2"),
                (user.ClubCardNumber, user.SaResident, user.IdNumber, user.DateOfBirth, user.Gender));
            // Each tap maps to one consent: cashback by SMS sets account SMS, and promotions by
            // email sets marketing email.
            Assert.Equal((false, true, true, false),
                (user.AccountEmailConsent, user.AccountSmsConsent, user.MarketingEmailConsent, user.MarketingSmsConsent));
        }

        [Fact]
        public void ClubCardRegistrationRefusedShowsTheServersHeadingAndMessage()
        {
            Questions();
            // The count is taken first so the test can show that no refusal created an account.
            var users = State.Users.Count;

            // Refusals: a card number not on file, a card that is already linked, the right card
            // with the other holder's ID, and a first name of only spaces.
            ExpectError("0200000000000", CardWithoutConsentsHolderId, "Lerato",
                "ClubCard not found", "We could not find a ClubCard with this number.");
            ExpectError("0212345678901", CardWithoutConsentsHolderId, "Lerato",
                "ClubCard already registered", "This ClubCard is already linked to an online account.");
            ExpectError(CardWithoutConsents, CardWithConsentsHolderId, "Lerato",
                "Details do not match", "Your details do not match those of the ClubCard holder.");
            ExpectError(CardWithoutConsents, CardWithoutConsentsHolderId, "   ",
                "Registration failed", "Please check your details and try again.");
            Assert.Equal(users, State.Users.Count);
            // The card stays unlinked after every refusal.
            Assert.Null(State.FindCard(CardWithoutConsents).LinkedCustomerId);

            MemberForm(CardWithoutConsents, CardWithoutConsentsHolderId);
            // The seeded user's email is already taken, so the refusal is shown as an info screen.
            Fill(SeededEmail);
            Click("Create account");
            Shown<Renroren.ViewModels.AlertViewModel.InfoViewModel>();
            WaitForText("Account exists", "An account with this email address already exists. Please sign in.");
            // The activity just below the info screen is the start screen, so the registration
            // screens have been closed.
            Assert.IsType<StartView>(Device.Activities[Device.Activities.Count - 2]);
            Assert.Equal(users, State.Users.Count);
        }

        [Fact]
        public void ClubCardMemberFormRules()
        {
            Questions();
            MemberForm(CardWithConsents, CardWithConsentsHolderId);
            // Submitting the empty form shows one message for each required field, plus the terms
            // message.
            Click("Create account");
            WaitForText("First name can't be empty", "Last name can't be empty", "Email address can't be empty",
                "Cell number can't be empty", "Password can't be empty", "Confirm Password can't be empty",
                "Terms & conditions need to be accepted in order to continue.");

            Type("First name", new string('a', 31));
            Type("Last name", new string('b', 31));
            Type("Email address", "lerato@example");
            // Nine digits where ten are required; the password below is one character short of six
            // and differs from its confirmation.
            Type("Cell number", "082111000");
            Type("Password", "Abc12");
            Type("Confirm password", "Abc123");
            Click("Create account");
            WaitForText("First name must be 30 characters or less", "Last name must be 30 characters or less",
                "Email address format is not valid", "Cell number must be 10 digits", "Password must be at least 6 characters",
                "Password and Confirm password do not match", "Terms & conditions need to be accepted in order to continue.");
            // Typed fields drop their empty messages and show the rule they now break instead.
            Assert.DoesNotContain("First name can't be empty", Texts());

            Click(AcceptTerms);
            Click("Create account");
            WaitFor(() => !Texts().Contains("Terms & conditions need to be accepted in order to continue."), "the terms accepted");
            // Accepting the terms clears only that message, and the nine-digit cell number still
            // blocks the form, so no user is stored.
            Assert.Contains("Cell number must be 10 digits", Texts());
            Shown<NewRegistrationCCMemberViewModel>();
            Assert.Null(State.FindUserByEmail("lerato@example"));
        }

        [Fact]
        public void TermsAndConditionsLinkOfEachFormOpensTheLegalPageInTheInAppWebView()
        {
            Questions();
            MemberForm(CardWithConsents, CardWithConsentsHolderId);
            ExpectLegalPage();
            Device.Back();
            Shown<NewRegistrationCCMemberViewModel>();

            // One Back leaves the member form for the questions; after the non-member form, two
            // Backs leave the legal page and then the form.
            Device.Back();
            Click("I don't have a ClubCard");
            Click("Next");
            Shown<NewRegistrationNonCCMemberViewModel>();
            ExpectLegalPage();
            Device.Back();
            Device.Back();

            Click("Not an SA resident");
            Click("Next");
            Shown<NewRegistrationNonCCMemberNonSAViewModel>();
            ExpectLegalPage();
            // No external intent was sent, so each form's link opened inside the app.
            Assert.Empty(Device.ExternalIntents);
        }

        [Fact]
        public void QuestionsCheckTheAnswersAndLeadToTheMatchingForm()
        {
            Questions();
            Click("Next");
            // Next with nothing typed flags both the card and the ID.
            WaitForText("Please enter ClubCard no.", "Please enter/check SA ID no.");

            Type("ClubCard no.", "0312345678901");
            Type("SA ID no.", "8806125123084");
            Click("Next");
            // Both values are refused, and the date of birth stays empty because no accepted ID
            // filled it.
            WaitForText("Please check ClubCard no.", "Please enter/check SA ID no.");
            Assert.True(string.IsNullOrEmpty(Field("Date of birth").Text));

            Type("SA ID no.", CardWithConsentsHolderId);
            // A valid ID fills in the date of birth from its first six digits: 880612 gives 12
            // June 1988.
            Assert.Equal(new DateTime(1988, 6, 12), DateTime.Parse(Field("Date of birth").Text));

            Click("I don't have a ClubCard");
            // Choosing no ClubCard removes the card number field.
            Assert.DoesNotContain(Seen().OfType<EditText>(), field => field.Id == Resource.Id.edit_club_card_number);
            Click("Next");
            Shown<NewRegistrationNonCCMemberViewModel>();
            Device.Back();

            Click("Not an SA resident");
            Assert.False(Find<RadioButton>(radio => radio.Text == "SA resident", "the resident option").Checked);
            // A non-resident is not asked for an SA ID.
            Assert.DoesNotContain("SA ID no.", Seen().OfType<Android.Support.Design.Widget.TextInputLayout>().Select(layout => layout.Hint));
            // A date seventeen years ago is refused, so Next stays on the questions.
            PickDate("Date of birth", DateTime.Today.AddYears(-17));
            WaitForText("Please enter/check Date of birth");
            Click("Next");
            Shown<NewRegistrationViewModel>();

            PickDate("Date of birth", new DateTime(1990, 5, 20));
            Click("Next");
            Shown<NewRegistrationNonCCMemberNonSAViewModel>();
            Device.Back();

            Click("I have a ClubCard");
            // Typed with spaces, the card number still leads to the member form.
            Type("ClubCard no.", "02 5555 5555 550");
            Click("Next");
            Shown<NewRegistrationCCMemberViewModel>();
            // Without an SA ID, the member form shows the gender options.
            Find<RadioButton>(radio => radio.Text == "Female", "the gender options");
        }

        [Fact]
        public void NewCustomerJoinsClubCardAndCanSignInAgainWithThatPassword()
        {
            Questions();
            Click("I don't have a ClubCard");
            Type("SA ID no.", "9202204720083");
            Click("Next");
            Shown<NewRegistrationNonCCMemberViewModel>();
            Fill("lerato@example.com");
            Click("Next");

            Shown<NewRegistrationPromotionViewModel>();
            Assert.Null(State.FindUserByEmail("lerato@example.com"));
            Click("Cashback by email");
            Click("Promotions by SMS");
            Click("Create account");

            HomeShellAfterRegistering();
            var user = State.FindUserByEmail("lerato@example.com");
            // A new card is issued, 02 followed by eleven digits, and it is linked to the new
            // customer.
            Assert.Matches(@"^02\d{11}$", user.ClubCardNumber);
            Assert.Equal(user.CustomerId, State.FindCard(user.ClubCardNumber).LinkedCustomerId);
            // The date of birth and gender "2" are expected to follow from the SA ID typed on the
            // questions.
            Assert.Equal(("9202204720083", "1992-02-20", "2", true), (user.IdNumber, user.DateOfBirth, user.Gender, user.SaResident));
            Assert.Equal((true, false, false, true),
                (user.AccountEmailConsent, user.AccountSmsConsent, user.MarketingEmailConsent, user.MarketingSmsConsent));

            SelectTab<MoreMenuViewModel>(4);
            Click("Sign out");
            Shown<StartViewModel>();
            Click("Sign in");
            // The password chosen on the form signs in, so it was stored with the account.
            Login("lerato@example.com", "Secret12");
            Shown<GlobalNavigationViewModel>();
        }

        [Fact]
        public void NonResidentNewCustomerRegistersWithDateOfBirthAndGender()
        {
            Questions();
            Click("I don't have a ClubCard");
            Click("Not an SA resident");
            PickDate("Date of birth", new DateTime(1990, 5, 20));
            Click("Next");
            Shown<NewRegistrationNonCCMemberNonSAViewModel>();
            Fill("anna@example.com");
            Click("Female");
            Click("Next");

            Shown<NewRegistrationPromotionViewModel>();
            Click("Cashback by SMS");
            Click("Promotions by email");
            Click("Create account");

            Shown<GlobalNavigationViewModel>();
            var user = State.FindUserByEmail("anna@example.com");
            Assert.Equal((false, null, "1990-05-20", "2"), (user.SaResident, user.IdNumber, user.DateOfBirth, user.Gender));
            // A non-resident without a card still gets a new stored card.
            Assert.NotNull(State.FindCard(user.ClubCardNumber));
        }

        /// <summary>Launches the app and taps Join on the start screen: the registration questions.</summary>
        private void Questions()
        {
            Launch();
            Shown<StartViewModel>();
            Click("Join");
            Shown<NewRegistrationViewModel>();
        }

        /// <summary>On the questions: answers as a ClubCard member with this card (and SA ID, for a resident); opens the form.</summary>
        private void MemberForm(string card, string idNumber)
        {
            // The wait is on the questions activity, so MemberForm can run again after
            // ExpectError's two Backs return there.
            WaitFor(() => Device.CurrentActivity is NewRegistrationView, "the registration questions");
            Click("I have a ClubCard");
            Type("ClubCard no.", card);
            if (idNumber != null)
            {
                Type("SA ID no.", idNumber);
            }

            Click("Next");
            WaitFor(() => Device.CurrentActivity is NewRegistrationCCMemberView, "the ClubCard member form");
        }

        /// <summary>Fills a registration form (the three forms have these fields) with valid details and accepts the terms.</summary>
        private static void Fill(string email, string firstName = "Lerato")
        {
            Type("First name", firstName);
            Type("Last name", "Mokoena");
            Type("Email address", email);
            Type("Cell number", "0821110000");
            Type("Password", "Secret12");
            Type("Confirm password", "Secret12");
            // The box is tapped only when unticked, since a tap on a box left ticked by an earlier
            // fill would untick it.
            if (!Find<CheckBox>(box => box.Text == AcceptTerms, "the terms").Checked)
            {
                Click(AcceptTerms);
            }
        }

        private void ExpectLegalPage()
        {
            Click("Terms and conditions");
            Shown<ShopOnlineViewModel>();
            var webView = Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview);
            // The page must carry the app's tracking parameters, and the web view must have sent
            // no extra request headers.
            Assert.Equal("https://shop.example/legalHelp?utm_medium=app&utm_source=app", webView.Url);
            Assert.Empty(webView.LastRequestHeaders);
        }

        /// <summary>Registers through the member form; the refusal shows the server's heading and message; back to the questions.</summary>
        private void ExpectError(string card, string idNumber, string firstName, string heading, string message)
        {
            MemberForm(card, idNumber);
            Fill("lerato@example.com", firstName);
            Click("Create account");
            Shown<PharmacyErrorViewModel>();
            WaitForText(heading);
            // The message is matched with a trailing newline, the form in which the error screen
            // shows it.
            Assert.Contains(message + "\n", Texts());
            // Two Backs leave the error screen and then the member form, so the questions are
            // ready for the next MemberForm.
            Device.Back();
            Device.Back();
        }
    }
}
