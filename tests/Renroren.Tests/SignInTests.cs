/*
 * End-to-end tests of the start screen, sign-in, the walkthrough, token refresh, sign-out and the
 * new-version message. They run the Android views against the in-process API state held in State.
 * Each test launches or signs in and taps controls by their visible text. It then checks which
 * view model was shown, what the app saved in Settings and what the API state recorded. Reads and
 * writes of the API state are made while holding State.Sync. SignOut is shared by the tests that
 * must be signed out after a real sign-in.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Akavache;
using Android.App;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Support.V4.View;
using Android.Widget;
using MvvmCross;
using Renroren.Droid;
using Renroren.Droid.CloudMessaging;
using Renroren.Droid.Views;
using Renroren.Droid.Views.AlertView;
using Renroren.Enumerations;
using Renroren.Helpers;
using Renroren.Models;
using Renroren.ViewModels;
using Renroren.ViewModels.AlertViewModel;
using RenrorenApi.State;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>
    /// Helpers of the sign-in and reset-password tests.
    /// </summary>
    public abstract class SessionTest : AppTest
    {
        /// <summary>
        /// Finds the seeded user by SeededEmail on every read while holding State.Sync, so each
        /// read sees the record as the API state holds it at that moment.
        /// </summary>
        protected User Seeded
        {
            get
            {
                lock (State.Sync)
                {
                    return State.FindUserByEmail(SeededEmail);
                }
            }
        }
    }

    public class SignInTests : SessionTest
    {
        /// <summary>Once the home has made its start calls, signs out from the More tab; returns the start screen.</summary>
        private StartViewModel SignOut()
        {
            // The home has to finish its start calls first; the summary above asks for this before
            // the More tab (index 4) is used.
            WaitForHome();
            SelectTab<MoreMenuViewModel>(4);
            Click("Sign out");
            // The start screen's view model is returned so a caller can check, with Assert.Same,
            // that a later screen closes back onto this same instance.
            return Shown<StartViewModel>();
        }

        [Fact]
        public void StartScreenCommandsOpenTheirScreens()
        {
            Launch();
            var start = Shown<StartViewModel>();
            Assert.IsType<StartView>(Device.CurrentActivity);
            Assert.Same(start, ((StartView)Device.CurrentActivity).ViewModel);
            // Nothing has been saved on a fresh launch, so no Virtual ClubCard entry is offered;
            // VirtualClubCardShowsTheSavedCardWhileSignedOut shows it once a card is saved.
            Assert.DoesNotContain("Virtual ClubCard", Texts());

            Click("Sign in");
            Shown<LoginViewModel>();
            Device.Back();
            Shown<StartViewModel>();
            Click("Join");
            Shown<NewRegistrationViewModel>();
            Device.Back();
            Shown<StartViewModel>();

            // A guest's home asks for the customer and the pharmacy record; each is refused and sends the guest back.
            Click("Explore");
            NavigatedTo<GlobalNavigationViewModel>();
            // Navigated already holds the StartViewModel from the launch, so a count of 2 means
            // one return; the Single activity check shows the home shell did not stay underneath.
            WaitFor(() => Navigated.OfType<StartViewModel>().Count() == 2, "the guest sent back to the start screen");
            Assert.IsType<StartView>(Device.Activities.Single());
        }

        [Fact]
        public void SavedRefreshTokenStartsOnTheHomeShell()
        {
            SignIn();
            WaitForHome();
            // Seeded takes State.Sync again inside this block; C# lock is reentrant on the same
            // thread, so the nesting does not deadlock.
            lock (State.Sync)
            {
                Seeded.AppVersion = null;
            }

            Relaunch();

            Shown<GlobalNavigationViewModel>();
            Assert.IsType<GlobalNavigationView>(Device.Activities.Single());
            // The saved tokens take the relaunched app straight to the home shell, and the start
            // screen is never shown.
            Assert.Empty(Navigated.OfType<StartViewModel>());
            WaitForHome();
        }

        [Fact]
        public void VirtualClubCardShowsTheSavedCardWhileSignedOut()
        {
            SignIn();
            // The card type is only saved by the home shell after sign-in, so the test waits for
            // it before signing out.
            WaitFor(() => Settings.VirtualClubCardType == ClubCardType.Gold, "the ClubCard saved by the home shell");
            var start = SignOut();

            Click("Virtual ClubCard");

            Shown<VirtualClubCardViewModel>();
            Assert.IsType<VirtualClubCardView>(Device.CurrentActivity);
            WaitForText("Thandi Nkosi");
            var card = Find<ImageView>(image => image.ContentDescription == "ClubCard", "the card");
            // The gold card type chooses the gold background drawable.
            Assert.Equal(Resource.Drawable.clubcard_gold_background, Assert.IsType<ResourceDrawable>(card.Drawable).ResourceId);
            var barcode = Find<ImageView>(image => image.ContentDescription == "ClubCard barcode", "the barcode");
            var shown = new MemoryStream();
            // The shown bitmap is re-encoded as PNG and must equal, byte for byte, the barcode
            // saved in Settings as base64. The quality argument is ignored for lossless PNG.
            Assert.IsType<BitmapDrawable>(barcode.Drawable).Bitmap.Compress(Bitmap.CompressFormat.Png, 100, shown);
            Assert.NotEmpty(shown.ToArray());
            Assert.Equal(Convert.FromBase64String(Settings.ClubCardBarcode), shown.ToArray());

            Click("Close");
            // Close returns to the very StartViewModel that SignOut returned, so the card screen
            // was opened on top of the start screen.
            Assert.Same(start, Shown<StartViewModel>());
        }

        [Fact]
        public void WalkthroughShowsBeforeTheFirstSignInOnly()
        {
            // Clearing the seen flag makes the walkthrough appear before the first sign-in.
            MarkWalkthroughSeen(false);
            Launch();
            Click("Sign in");
            Shown<WalkthroughViewModel>();
            WaitForText("SKIP");

            // Swiped to the last page, the skip button says it is done.
            var pages = Find<ViewPager>(pager => true, "the walkthrough pages");
            // Page index 2 is the last page. ViewPager must be changed on the UI thread, hence
            // OnMainThread.
            OnMainThread(() => pages.CurrentItem = 2);
            Click("GOT IT!");

            Shown<LoginViewModel>();
            // After GOT IT the flag is cleared and the walkthrough activity is gone, so the second
            // Sign in opens the login screen directly.
            Assert.False(Settings.MustShowWalkthrough);
            Assert.DoesNotContain(Device.Activities, a => a is WalkthroughView);
            Device.Back();
            Shown<StartViewModel>();
            Click("Sign in");
            Shown<LoginViewModel>();
        }

        [Fact]
        public void SignInWithEmailLandsOnTheHomeShellWithTokensAndUserNameSaved()
        {
            SignIn();
            WaitForHome();

            Token access, refresh;
            lock (State.Sync)
            {
                // Single fails unless exactly one access token and one refresh token were issued
                // to C000101.
                access = State.Tokens.Single(t => t.CustomerId == "C000101" && t.Kind == "access");
                refresh = State.Tokens.Single(t => t.CustomerId == "C000101" && t.Kind == "refresh");
            }

            Assert.Equal(access.Value, Settings.AccessTokenSecure);
            Assert.Equal(refresh.Value, Settings.RefreshTokenSecure);
            // The saved expiry must lie more than 50 minutes after now.
            Assert.True(Settings.AccessTokenExpiry > DateTime.UtcNow.AddMinutes(50));
            Assert.Equal(SeededEmail, Settings.Username);
            Assert.Equal("Thandi", Settings.FirstName);
            Assert.IsType<GlobalNavigationView>(Device.Activities.Single());
            // The app is not behind LatestAppVersion here, so no update message appears; compare
            // NewAppVersionShowsTheServersMessage.
            Assert.Empty(Navigated.OfType<InfoViewModel>());
        }

        [Fact]
        public void SignInRulesAndErrorsThenAClubCardNumberSignsIn()
        {
            Launch();
            Click("Sign in");

            // Login returns the login view model, used below to check that error screens close
            // back onto it. With both fields empty, each gets its own required message.
            var login = Login(null, null);
            WaitForText("Please enter email or ClubCard no.");
            WaitForText("Please enter password");

            // Each of these user names fails the format check on the device. Only the user name
            // message shows, since the password is filled in.
            foreach (var badUsername in new[] { "thandi@example", "0312345678901", "02123" })
            {
                Login(badUsername, SeededPassword);
                WaitForText("Please check email or ClubCard no.");
                Assert.DoesNotContain("Please enter password", Texts());
            }

            // Unlike the wrong password below, the format errors open no error screen.
            Assert.Empty(Navigated.OfType<ErrorViewModel>());

            Login(SeededEmail, "Wrong1");
            Shown<ErrorViewModel>();
            Assert.IsType<ErrorView>(Device.CurrentActivity);
            WaitForText("Sign in failed");
            WaitForText("Please ensure that your details are correct.");
            Click("Close");
            Assert.Same(login, Shown<LoginViewModel>());

            // With network access off, the sign-in stops with the connectivity error. Access is
            // set back before the last sign-in.
            Connectivity.NetworkAccess = NetworkAccess.None;
            Login(SeededEmail, SeededPassword);
            Shown<ErrorViewModel>();
            WaitForText("No internet connectivity");
            WaitForText("Please check if your mobile data is switched on or you are connected to a Wi-Fi network.");
            Click("Close");
            Connectivity.NetworkAccess = NetworkAccess.Internet;

            // A ClubCard number typed with spaces signs in, and Settings keeps the user name
            // exactly as typed.
            Login("02 1234 5678 901", SeededPassword);
            Shown<GlobalNavigationViewModel>();
            Assert.Equal("02 1234 5678 901", Settings.Username);
            WaitForHome();
        }

        [Fact]
        public void RememberMePrefillsTheUserNameNextTime()
        {
            Launch();
            Click("Sign in");
            Shown<LoginViewModel>();
            Click("Remember me");
            Login(SeededEmail, SeededPassword);
            SignOut();

            Relaunch();
            Click("Sign in");

            Shown<LoginViewModel>();
            // After a sign-out and relaunch, Remember me stays ticked and the email field is
            // filled from the last sign-in.
            Assert.True(Find<CheckBox>(box => box.Text == "Remember me", "remember me").Checked);
            Assert.Equal(SeededEmail, Find<EditText>(field => field.Id == Resource.Id.txtEmail, "the user name").Text);
        }

        [Fact]
        public void ExpiredAccessTokenIsRefreshedBeforeACallAndAnExpiredRefreshTokenSignsOut()
        {
            // Each access token now lives one second, so the home's calls after sign-in find it
            // expired and refresh it. State.Tokens then holds several access tokens.
            State.Settings.AccessTokenSeconds = 1;
            SignIn();
            WaitForHome();

            List<Token> access;
            Token refresh;
            lock (State.Sync)
            {
                access = State.Tokens.Where(t => t.CustomerId == "C000101" && t.Kind == "access").ToList();
                refresh = State.Tokens.Single(t => t.CustomerId == "C000101" && t.Kind == "refresh");
            }

            Assert.True(access.Count > 1, "the calls after sign-in refreshed the token");
            // The first access token is the one from sign-in; the saved token must be one of the
            // refreshed ones.
            Assert.Contains(access.Skip(1), t => t.Value == Settings.AccessTokenSecure);
            // Refreshing issues new access tokens but keeps the single refresh token.
            Assert.Equal(refresh.Value, Settings.RefreshTokenSecure);
            Assert.Equal("Thandi", Settings.FirstName);

            lock (State.Sync)
            {
                // The Token object held in State.Tokens is changed directly, so the next refresh
                // is refused.
                refresh.ExpiresAt = DateTime.UtcNow.AddSeconds(-1);
            }

            // The access token has long expired, so this call attempts a refresh. The refused
            // refresh signs the user out to the start screen and clears the saved tokens and name.
            Click("Refresh");

            Shown<StartViewModel>();
            Assert.Null(Settings.RefreshTokenSecure);
            Assert.Null(Settings.FirstName);
        }

        [Fact]
        public void SignOutUnsubscribesPushClearsCacheAndSettingsAndReturnsToStart()
        {
            SignIn();
            WaitFor(() => Settings.PushSubscriptionIdiOS != null, "the push subscription");
            // Single also asserts that sign-in created exactly one subscription.
            var subscription = State.PushSubscriptions.Single();
            Assert.True(subscription.Active);

            SignOut();

            // The same subscription object is now inactive, so sign-out unsubscribed it in the API
            // state.
            Assert.False(subscription.Active);
            Assert.Null(Settings.PushSubscriptionIdiOS);
            Assert.Null(Settings.AccessTokenSecure);
            Assert.Null(Settings.RefreshTokenSecure);
            Assert.Null(Settings.Username);
            Assert.Null(Settings.HybrisId);
            Assert.False(Settings.HasClubCard);
            // Akavache's GetObject throws KeyNotFoundException for a missing key, which shows that
            // the cached customer details were removed.
            Assert.Throws<KeyNotFoundException>(() =>
                BlobCache.LocalMachine.GetObject<CustomerResponse>(CacheKey.CustomerDetails.ToString()).GetAwaiter().GetResult());
        }

        [Fact]
        public void NewAppVersionShowsTheServersMessage()
        {
            // The server now reports 2.0 as the latest version, while the app reports 1.0 (checked
            // below), so sign-in shows the update message.
            State.Settings.LatestAppVersion = "2.0";
            Launch();
            Click("Sign in");
            Login(SeededEmail, SeededPassword);

            Shown<InfoViewModel>();
            Assert.IsType<InfoView>(Device.CurrentActivity);
            WaitForText("Info");
            WaitForText("A new version of the app (2.0) is available. Please update to keep using all features.");
            Assert.Equal("1.0", Seeded.AppVersion);
            Click("Close");
            // Closing the message continues to the home shell.
            Shown<GlobalNavigationViewModel>();
            WaitForHome();
        }
    }
}
