/*
 * These end-to-end tests cover the signed-in user's profile and settings screens, driving the
 * screens by label and checking the stored users. OpenProfile waits until the home has stored the
 * ClubCard details, then opens My profile from the More tab. The tests save edits and read them
 * back after signing out and in again. They check the form's own rules and the server's refusals,
 * and the guest path while offline. Last, they flip the shake and fingerprint switches and
 * relaunch to see the home and the sign-in screen honour them.
 */
using System.Linq;
using Android.App;
using Android.Hardware;
using Android.Support.V4.Hardware.Fingerprint;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Renroren.Droid.Views;
using Renroren.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class ProfileTests : AppTest
    {
        /// <summary>
        /// Switch labels serve both to click a switch and to find its SwitchCompat by text.
        /// </summary>
        private const string ShakeSwitch = "Shake to show my ClubCard";

        private const string FingerprintSwitch = "Sign in with my fingerprint";

        [Fact]
        public void ProfileEditedAndSavedIsWhatUsersCurrentThenReturns()
        {
            SignIn();
            OpenProfile();
            WaitForText("Thandi Nkosi", SeededEmail, "0821234567", "9007150123087",
                "12 Beach Road\nUnit 4\nSea Point\n8005\nSouth Africa", "Email and SMS");
            Assert.Contains("Email", Texts());

            Click("Edit name");
            Type("First name", "Thandiwe");
            Click("Edit cell number");
            Type("Cell number", "0831112222");
            Click("Edit address");
            Type("Address line 1", "14 Main Road");
            Type("Postcode", "8001");
            Click("Edit contact settings");
            Click("Promotions by SMS");
            Click("Save");

            Shown<SuccessViewModel>();
            WaitForText("Success");
            WaitForText("Your details have been updated.");
            // The profile activity must be gone after saving, so Back from the success screen
            // lands on the More menu, where Sign out is.
            Assert.DoesNotContain(Device.Activities, a => a is MyProfileView);
            var user = State.FindUserByEmail(SeededEmail);
            // Tapping Promotions by SMS turns that consent on, so the stored SMS marketing consent
            // is expected to read true.
            Assert.Equal(("Thandiwe", "0831112222", "14 Main Road", "8001", true),
                (user.FirstName, user.CellNumber, user.Address.Line1, user.Address.PostalCode, user.MarketingSmsConsent));

            Device.Back();
            Click("Sign out");
            Shown<StartViewModel>();
            Click("Sign in");
            // Signing out and back in makes the profile load what was stored, not what the screen
            // still held.
            Login(SeededEmail, SeededPassword);
            Shown<GlobalNavigationViewModel>();
            OpenProfile();
            WaitForText("Thandiwe Nkosi", "0831112222", "14 Main Road\nUnit 4\nSea Point\n8001\nSouth Africa");
            // Turning on SMS promotions is expected to leave two contact-setting lines that read
            // Email and SMS.
            Assert.Equal(2, Texts().Count(text => text == "Email and SMS"));

            var refresh = Find<SwipeRefreshLayout>(view => true, "the profile's pull to refresh");
            // Pulling to refresh reloads the profile, and the edited name must survive the reload.
            refresh.Pull();
            WaitFor(() => !refresh.Refreshing, "the profile to reload");
            WaitForText("Thandiwe Nkosi");
        }

        [Fact]
        public void ProfilePersonAndAddressRules()
        {
            SignIn();
            OpenProfile();
            Click("Edit name");
            Type("First name", string.Empty);
            Type("Last name", new string('n', 31));
            Click("Edit SA ID no.");
            // The test expects this ID to be rejected as not valid.
            Type("SA ID no.", "9007150123088");
            Click("Edit cell number");
            // Five digits where ten are required.
            Type("Cell number", "08212");
            Click("Edit email address");
            Type("Email address", "thandi@example");
            Click("Edit address");
            Type("Address line 1", string.Empty);
            Type("Address line 2", new string('a', 31));
            Type("Suburb", new string('s', 31));
            // Two digits, which the test expects to be refused as not valid.
            Type("Postcode", "80");
            Click("Edit contact settings");
            Click("Cashback by email");
            // Tapping both cashback options leaves no option selected, so that section shows its
            // message.
            Click("Cashback by SMS");
            Click("Save");

            // Each message shows under its field: the sections with errors stay open.
            WaitForText("First name can't be empty", "Last name must be 30 characters or less", "SA ID no. is not valid",
                "Cell number must be 10 digits", "Email address format is not valid", "Password can't be empty",
                "Address line 1 can't be empty", "Address line 2 must be 30 characters or less", "Suburb must be 30 characters or less",
                "Postcode is not valid", "Select at least one option");
            Shown<MyProfileViewModel>();
            // Nothing was saved: the screen stays on the profile and the stored first name is
            // unchanged.
            Assert.Equal("Thandi", State.FindUserByEmail(SeededEmail).FirstName);
        }

        [Fact]
        public void ProfileRefusedByTheServerShowsItsHintsAsFieldErrors()
        {
            SignIn();
            OpenProfile();
            Click("Edit email address");
            // This is the other seeded user's address, so the server refuses it and its hint is
            // expected under the email field.
            Type("Email address", "sipho@example.com");
            Type("Password", SeededPassword);
            Click("Save");
            WaitForText("Email address is not valid");

            Type("Email address", "thandi.n@example.com");
            // A free address with a wrong password moves the error to the password field and
            // clears the email error.
            Type("Password", "Wrong12");
            Click("Save");
            WaitForText("Password mismatch");
            Assert.DoesNotContain("Email address is not valid", Texts());
            Shown<MyProfileViewModel>();
            // The user is still found under the original email, so neither refused save changed
            // it.
            Assert.NotNull(State.FindUserByEmail(SeededEmail));
        }

        [Fact]
        public void SignedOutUserAskingForMyProfileIsToldToSignInOrJoin()
        {
            // Offline: online, the home screen's customer-details call sends a guest back to the start screen at once.
            Launch();
            Connectivity.NetworkAccess = NetworkAccess.None;
            Shown<StartViewModel>();
            Click("Explore");
            Shown<GlobalNavigationViewModel>();
            SelectTab<MoreMenuViewModel>(4);
            Click("My profile");

            Shown<ErrorViewModel>();
            WaitForText("My profile");
            WaitForText("To access My profile, we need additional information. Select SIGN IN or JOIN to proceed.");
            // The error appears without any navigation to the profile view model.
            Assert.DoesNotContain(Navigated, vm => vm is MyProfileViewModel);
        }

        [Fact]
        public void SettingsSwitchesAreKeptAndReadByHomeAndSignIn()
        {
            // Without a fingerprint reader the fingerprint switch is hidden.
            SignIn();
            // The sign-in screen keeps the password in this private preference file, keyed by
            // email; the test waits for that entry before changing settings.
            var signIns = Application.Context.GetSharedPreferences("UserInfo", Android.Content.FileCreationMode.Private);
            WaitFor(() => !string.IsNullOrEmpty(signIns.GetString(SeededEmail, null)), "the sign-in screen keeping the password");
            SelectTab<MoreMenuViewModel>(4);
            OpenSettings();
            Assert.True(Switch(ShakeSwitch).Checked);
            Assert.DoesNotContain(FingerprintSwitch, Texts());
            // Turns shake off; the next visit must show it off.
            Click(ShakeSwitch);
            Device.Back();

            // The fingerprint manager now reports a reader with enrolled fingerprints, so the
            // fingerprint switch shows on the next Settings visit.
            FingerprintManagerCompat.HardwareDetected = true;
            FingerprintManagerCompat.FingerprintsEnrolled = true;
            OpenSettings();
            Assert.False(Switch(ShakeSwitch).Checked);
            Assert.False(Switch(FingerprintSwitch).Checked);
            Click(FingerprintSwitch);

            // Relaunching makes the home read the kept switches again.
            Relaunch();
            Shown<HomeViewModel>();
            // The event pushes a strong shake, yet with the switch off no ClubCard screen may
            // open.
            Device.PushSensorEvent(SensorType.Accelerometer, 30f, 5f, SensorManager.GravityEarth);
            Assert.DoesNotContain(Navigated, vm => vm is ClubCardViewModel);

            FingerprintManagerCompat.HardwareDetected = true;
            FingerprintManagerCompat.FingerprintsEnrolled = true;
            SelectTab<MoreMenuViewModel>(4);
            OpenSettings();
            Assert.False(Switch(ShakeSwitch).Checked);
            Assert.True(Switch(FingerprintSwitch).Checked);

            // Fingerprint sign-in is offered on the sign-in screen; the home no longer asks to enable it.
            Device.Back();
            Click("Sign out");
            Click("Sign in");
            Shown<LoginViewModel>();
            // With fingerprint sign-in on, the sign-in screen offers it by itself.
            Assert.Contains(Device.Dialogs, d => d.IsShowing && d.Title == "Use your fingerprint to login");
            ClickInDialog("Cancel");
            Login(SeededEmail, SeededPassword);
            WaitForText("Hi Thandi!");
            // The home no longer offers to enable fingerprint login after the sign-in.
            Assert.DoesNotContain(Device.Dialogs, d => d.Title == "Enable Fingerprint Login?");
        }

        /// <summary>
        /// Opens My profile from the More menu once the home has stored the ClubCard details (the profile reads them when
        /// it opens, to show the address and contact settings), and waits until the details are shown.
        /// </summary>
        private void OpenProfile()
        {
            WaitFor(() => Settings.HasClubCard, "the home's ClubCard details");
            SelectTab<MoreMenuViewModel>(4);
            Click("My profile");
            Shown<MyProfileViewModel>();
            WaitForText("Email and SMS");
        }

        /// <summary>On the More tab: opens Settings.</summary>
        private void OpenSettings()
        {
            Click("Settings");
            Shown<SettingsViewModel>();
        }

        private static SwitchCompat Switch(string label)
        {
            // The label also names the switch in the wait's failure message.
            return Find<SwitchCompat>(view => view.Text == label, $"the switch \"{label}\"");
        }
    }
}
