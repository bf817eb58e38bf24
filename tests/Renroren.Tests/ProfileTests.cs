using System;
using System.Collections.Generic;
using Android.App;
using Android.Support.V4.Hardware.Fingerprint;
using Renroren.Droid.Views;
using Renroren.ViewModels;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    public class ProfileTests : AppTest
    {
        [Fact]
        public void ProfileEditedAndSavedIsWhatUsersCurrentThenReturns()
        {
            var profile = OpenProfile(SignIn());
            Assert.Equal(("Thandi", "Nkosi", SeededEmail, "0821234567", "9007150123087", new DateTime(1990, 7, 15)),
                (profile.FirstName, profile.LastName, profile.EmailAddress, profile.CellNumber, profile.IdNumber, profile.DateOfBirth));
            Assert.Equal("12 Beach Road\nUnit 4\nSea Point\n8005\nSouth Africa", profile.AddressSummary);
            Assert.Equal(("Email and SMS", "Email"), (profile.ContactCashbackSummary, profile.ContactMarketingSummary));

            Tap(profile.EditNameCommand);
            OnMainThread(() => profile.FirstName = "Thandiwe");
            Tap(profile.EditCellNumberCommand);
            OnMainThread(() => profile.CellNumber = "0831112222");
            Tap(profile.EditAddressCommand);
            OnMainThread(() =>
            {
                profile.PhysicalAddress.AddressLine1 = "14 Main Road";
                profile.PhysicalAddress.Postcode = "8001";
            });
            Tap(profile.EditContactSettingsCommand);
            OnMainThread(() => profile.AllowMarketingContactViaSms = true);
            Tap(profile.SaveCommand);

            var success = Shown<SuccessViewModel>();
            Assert.Equal(("Success", "Your details have been updated."), (success.Heading, success.Message));
            Assert.DoesNotContain(Device.Activities, a => a is MyProfileView);
            var user = State.FindUserByEmail(SeededEmail);
            Assert.Equal(("Thandiwe", "0831112222", "14 Main Road", "8001", true),
                (user.FirstName, user.CellNumber, user.Address.Line1, user.Address.PostalCode, user.MarketingSmsConsent));

            Device.Back();
            Tap(Shown<MoreMenuViewModel>().SignOutCommand);
            profile = OpenProfile(SignInAgain());
            Assert.Equal(("Thandiwe", "0831112222"), (profile.FirstName, profile.CellNumber));
            Assert.Equal("14 Main Road\nUnit 4\nSea Point\n8001\nSouth Africa", profile.AddressSummary);
            Assert.Equal("Email and SMS", profile.ContactMarketingSummary);
        }

        [Fact]
        public void ProfilePersonAndAddressRules()
        {
            var profile = OpenProfile(SignIn());
            OnMainThread(() =>
            {
                profile.FirstName = string.Empty;
                profile.LastName = new string('n', 31);
                profile.IdNumber = "9007150123088";
                profile.CellNumber = "08212";
                profile.EmailAddress = "thandi@example";
                profile.PhysicalAddress.AddressLine1 = string.Empty;
                profile.PhysicalAddress.AddressLine2 = new string('a', 31);
                profile.PhysicalAddress.Suburb = new string('s', 31);
                profile.PhysicalAddress.Postcode = "80";
                profile.AllowBenefitsContactViaEmail = false;
                profile.AllowBenefitsContactViaSms = false;
            });
            Tap(profile.SaveCommand);

            Assert.Equal(new Dictionary<string, string>
            {
                ["FirstName"] = "First name can't be empty",
                ["LastName"] = "Last name must be 30 characters or less",
                ["IdNumber"] = "SA ID no. is not valid",
                ["CellNumber"] = "Cell number must be 10 digits",
                ["EmailAddress"] = "Email address format is not valid",
                ["Password"] = "Password can't be empty",
                ["AddressLine1"] = "Address line 1 can't be empty",
                ["AddressLine2"] = "Address line 2 must be 30 characters or less",
                ["Suburb"] = "Suburb must be 30 characters or less",
                ["Postcode"] = "Postcode is not valid",
                ["AllowBenefitsContactViaSms"] = "Select at least one option"
            }, RegistrationTests.Messages(profile.Errors));
            Assert.True(profile.IsEditingName && profile.IsEditingEmailAddress && profile.IsEditingCellNumber
                && profile.IsEditingAddress && profile.IsEditingContactSettings);
            Assert.Same(profile, Shown<MyProfileViewModel>());
            Assert.Equal("Thandi", State.FindUserByEmail(SeededEmail).FirstName);
        }

        [Fact]
        public void ProfileRefusedByTheServerShowsItsHintsAsFieldErrors()
        {
            var profile = OpenProfile(SignIn());
            Tap(profile.EditEmailAddressCommand);
            OnMainThread(() =>
            {
                profile.EmailAddress = "sipho@example.com";
                profile.Password = SeededPassword;
            });
            Tap(profile.SaveCommand);
            WaitFor(() => profile.Errors.ContainsKey("EmailAddress"), "the email error");
            Assert.Equal("Email address is not valid", profile.Errors["EmailAddress"].Message);

            OnMainThread(() =>
            {
                profile.EmailAddress = "thandi.n@example.com";
                profile.Password = "Wrong12";
            });
            Tap(profile.SaveCommand);
            WaitFor(() => profile.Errors.ContainsKey("Password"), "the password error");
            Assert.Equal("Password mismatch", profile.Errors["Password"].Message);
            Assert.True(profile.IsEditingEmailAddress);
            Assert.Same(profile, Shown<MyProfileViewModel>());
            Assert.NotNull(State.FindUserByEmail(SeededEmail));
        }

        [Fact]
        public void SignedOutUserAskingForMyProfileIsToldToSignInOrJoin()
        {
            // Offline: online, the home screen's customer-details call sends a guest back to the start screen at once.
            Launch();
            Connectivity.NetworkAccess = NetworkAccess.None;
            Tap(Shown<StartViewModel>().ExploreCommand);
            Tap(Shown<GlobalNavigationViewModel>().ShowMoreMenuCommand);
            Tap(Shown<MoreMenuViewModel>().MyProfileCommand);

            var error = Shown<ErrorViewModel>();
            Assert.Equal(("My profile", "To access My profile, we need additional information. Select SIGN IN or JOIN to proceed."),
                (error.Heading, error.Message));
            Assert.DoesNotContain(Navigated, vm => vm is MyProfileViewModel);
        }

        [Fact]
        public void SettingsSwitchesAreKeptAndReadByHomeAndSignIn()
        {
            Tap(SignIn().ShowMoreMenuCommand);
            Tap(Shown<MoreMenuViewModel>().SettingsCommand);
            var settings = Shown<SettingsViewModel>();
            Assert.Equal((true, false, SeededEmail), (settings.AllowShake, settings.EnableBiometricLogin, settings.UserLoginId));
            OnMainThread(() =>
            {
                settings.AllowShake = false;
                settings.EnableBiometricLogin = true;
            });

            Relaunch();
            Assert.True(Shown<HomeViewModel>().HideBiometricEnablePopup);
            Tap(Shown<GlobalNavigationViewModel>().ShowMoreMenuCommand);
            Tap(Shown<MoreMenuViewModel>().SettingsCommand);
            settings = Shown<SettingsViewModel>();
            Assert.Equal((false, true), (settings.AllowShake, settings.EnableBiometricLogin));

            Device.Back();
            Tap(Shown<MoreMenuViewModel>().SignOutCommand);
            FingerprintManagerCompat.HardwareDetected = true;
            FingerprintManagerCompat.FingerprintsEnrolled = true;
            Tap(Shown<StartViewModel>().LoginCommand);
            Assert.False(Shown<LoginViewModel>().ShowBiometricButton);
            Assert.Contains(Device.Dialogs, d => d.Title == "Use your fingerprint to login");
        }

        /// <summary>Opens My profile from the More menu and waits until the details are loaded.</summary>
        private MyProfileViewModel OpenProfile(GlobalNavigationViewModel home)
        {
            Tap(home.ShowMoreMenuCommand);
            Tap(Shown<MoreMenuViewModel>().MyProfileCommand);
            var profile = Shown<MyProfileViewModel>();
            WaitFor(() => profile.AllowBenefitsContactViaEmail, "the profile details");
            return profile;
        }

        /// <summary>Signs the seeded user in from the start screen the app shows after signing out.</summary>
        private GlobalNavigationViewModel SignInAgain()
        {
            Tap(Shown<StartViewModel>().LoginCommand);
            Login(SeededEmail, SeededPassword);
            return Shown<GlobalNavigationViewModel>();
        }
    }
}
