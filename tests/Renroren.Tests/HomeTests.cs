/*
 * Drives the signed-in shell: the home, its four other tabs and the screens and in-app web pages
 * each entry opens. ShellTest spots navigation by comparing the Navigated list before and after a
 * tap, and returns the new view model. Visits then presses Back until that screen is gone.
 * OpensWebPage also checks that the page loaded with the customer's bearer token, and reads its
 * URL before closing it. HomeTests signs in with the seeded customer, except for the unregistered
 * pharmacy case, and changes API data before or after sign-in to reach each pharmacy status.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using Android.Webkit;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Views;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.Enumerations;
using Renroren.Helpers;
using Renroren.ViewModels;
using Renroren.ViewModels.BabyClub;
using Renroren.ViewModels.BillPayments;
using Renroren.ViewModels.DonateCashback;
using RenrorenApi;
using RenrorenApi.State;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>The signed-in customer's shell: the views that open screens and in-app web pages.</summary>
    public abstract class ShellTest : AppTest
    {
        /// <summary>Taps the view labelled so as the user does; returns the view model it navigated to.</summary>
        protected T Opens<T>(string label) where T : class, IMvxViewModel
        {
            return Opens<T>(() => Click(label));
        }

        /// <summary>Runs the tap; returns the view model it navigated to.</summary>
        protected T Opens<T>(Action tap) where T : class, IMvxViewModel
        {
            // Only entries added after this count are searched. A screen of the same type opened
            // earlier can't satisfy the wait.
            var before = Navigated.Count;
            tap();
            T opened = null;
            // The wait's condition also captures the match, so opened holds the first new T once
            // WaitFor returns.
            WaitFor(() => (opened = Navigated.Skip(before).OfType<T>().FirstOrDefault()) != null, "navigation to " + typeof(T).Name);
            return opened;
        }

        /// <summary>Taps the view labelled so, waits for the screen it opens and goes back; returns its view model.</summary>
        protected T Visits<T>(string label) where T : class, IMvxViewModel
        {
            return Visits<T>(() => Click(label));
        }

        /// <summary>
        /// Runs the tap, waits for the screen it opens and goes back from it (as often as the screen takes, e.g. once
        /// a step); returns its view model.
        /// </summary>
        protected T Visits<T>(Action tap) where T : class, IMvxViewModel
        {
            var opened = Opens<T>(tap);
            // The loop below needs the screen to be shown first. Otherwise it might see nothing on
            // screen and press no Back at all.
            WaitFor(() => OnScreen().Contains(opened), typeof(T).Name + " on screen");
            // The on-screen check runs on the main thread. Three presses are allowed. With a
            // one-step screen, presses 0 goes Back once, and the next check finds it gone.
            for (var presses = 0; OnMainThread(() => OnScreen().Contains(opened)); presses++)
            {
                // Fails with this message if the screen is still there after the third Back.
                Assert.True(presses < 3, "Back leaves " + typeof(T).Name);
                Device.Back();
            }

            return opened;
        }

        /// <summary>
        /// Taps the view labelled so; returns the URL that the in-app web page it opened loads with the customer's
        /// token, then closes the page.
        /// </summary>
        protected string OpensWebPage(string label)
        {
            return OpensWebPage(() => Click(label));
        }

        /// <summary>Runs the tap; returns the URL the in-app web page it opened loads (see above), then closes the page.</summary>
        protected string OpensWebPage(Action tap)
        {
            // Every in-app web page opened from these menus comes up as ShopOnlineViewModel.
            var page = Opens<ShopOnlineViewModel>(tap);
            WaitFor(() => OnScreen().Contains(page), "the web page on screen");
            var web = OnMainThread(() => Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview));
            // The page must have been loaded with the customer's stored access token as a bearer
            // Authorization header.
            Assert.Equal("Bearer " + Settings.AccessTokenSecure, web.LastRequestHeaders["Authorization"]);
            // The URL is read before Close, while the web view is still on screen.
            var url = web.Url;
            Click("Close");
            // Waits for the page to be gone so the next tap isn't made on it.
            WaitFor(() => !OnScreen().Contains(page), "the web page closed");
            return url;
        }

        /// <summary>Waits until the home shows this count of unread messages.</summary>
        protected static void WaitForUnreadMessages(string count)
        {
            // Only a TextView described as "Unread messages" counts, and its text must match the
            // count exactly as a string.
            WaitFor(() => Seen().OfType<TextView>().Any(view => view.ContentDescription == "Unread messages" && view.Text == count),
                count + " unread messages shown");
        }
    }

    public class HomeTests : ShellTest
    {
        [Fact]
        public void SignInSavesTheCustomerAndEachTabOpens()
        {
            SignIn();

            Shown<HomeViewModel>();
            // Points of 1524 mark the sign-in data as saved. The other settings below are then
            // read without waiting.
            WaitFor(() => Settings.ClubCardPoints == 1524, "the customer saved");
            Assert.Equal("Thandi Nkosi", Settings.FullName);
            Assert.True(Settings.HasClubCard);
            Assert.Equal(ClubCardType.Gold, Settings.ClubCardType);
            // The saved barcode must be the PNG of the card number, as Base64.
            Assert.Equal(Barcode.Base64Png("0212345678901"), Settings.ClubCardBarcode);
            Assert.Equal(152.40m, Settings.CashbackRewardsCashback);
            Assert.Equal("Only 50 points to go before you can start earning double points", Settings.DoublePointsMessage);

            // Tab indexes run 0 home, 1 ClubCard rewards, 2 pharmacy, 3 shop and 4 more. SelectTab
            // checks the view model each one shows.
            SelectTab<MyClubCardRewardsViewModel>(1);
            WaitForText("Renroren points");
            SelectTab<PharmacyMenuViewModel>(2);
            WaitForText("Submit a script");
            SelectTab<ShopMenuViewModel>(3);
            WaitForText("Shop categories");
            SelectTab<MoreMenuViewModel>(4);
            WaitForText("My profile");
            SelectTab<HomeViewModel>(0);
            WaitForText("Earn ClubCard Points");
        }

        [Fact]
        public void HomeShowsSavedDetailsThenFreshOnesOnRefresh()
        {
            SignIn();
            WaitForText("Hi Thandi!");
            WaitForText("Thandi Nkosi");
            WaitForUnreadMessages("3");
            Find<ImageView>(image => image.Drawable is BitmapDrawable, "the ClubCard barcode");

            // The name is changed and a notification added in the API after sign-in. The home
            // keeps showing its saved details until Refresh.
            EditApi(api => api.FindUserByEmail(SeededEmail).FirstName = "Thandeka");
            State.AddNotification(new RenrorenApi.State.Notification { Email = SeededEmail, Title = "Points", Body = "Your points are in." });
            SelectTab<PharmacyMenuViewModel>(2);
            // Leaving the home tab and coming back still shows the old name, so switching tabs
            // does not reload the customer.
            SelectTab<HomeViewModel>(0);
            WaitForText("Hi Thandi!");

            Click("Refresh");
            WaitForText("Hi Thandeka!");
            WaitForText("Thandeka Nkosi");
            // The notification added above takes the unread count from 3 to 4. The fresh name is
            // also saved to Settings.
            WaitForUnreadMessages("4");
            Assert.Equal("Thandeka Nkosi", Settings.FullName);
        }

        [Fact]
        public void HomeShortcutsReachTheirScreens()
        {
            SignIn();
            Shown<HomeViewModel>();
            // The pharmacy shortcuts below reach their screens only for a validated patient, so
            // the status must be saved first.
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredAndValidated, "the pharmacy status");

            Visits<PartnerPointsViewModel>("Earn ClubCard Points");
            Visits<AppOnlyDetailsPopupViewModel>("My ClubCard Deals");
            Visits<BillPaymentsHomePageViewModel>("Bills & Prepaid Services");
            Visits<DonateCashbackHomePageViewModel>("Donate Cashback");
            Visits<OptInHomePageViewModel>("BabyClub");
            Visits<MessageInboxViewModel>("Messages");
            Visits<SubmitScriptViewModel>("Submit a New Script");
            Visits<YourScriptsViewModel>("Order a Repeat Script");
            Visits<ShopOnilneCategoryViewModel>("Shop Online");
            Assert.False(Visits<ClubCardViewModel>("My ClubCard").WasShaken);
            // Each web entry's URL is compared whole, query string included.
            Assert.Equal("https://shop.example/orderTracking?utm_medium=app&utm_source=app", OpensWebPage("Track my online order"));
            Assert.Equal("https://shop.example/giftVoucherCheckoutPage/?giftVoucherApp=true&utm_medium=app&utm_source=app",
                OpensWebPage("Digital Gift Vouchers"));
        }

        [Fact]
        public void PharmacyMenuEntriesReachTheirScreensForAValidatedPatient()
        {
            SignIn();
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredAndValidated, "the pharmacy status");
            SelectTab<PharmacyMenuViewModel>(2);

            Visits<SubmitScriptViewModel>("Submit a script");
            Visits<YourScriptsViewModel>("Manage your scripts");
            Visits<ScriptProfileViewModel>("Script profile");
            Visits<NotImplementedViewModel>("Pill reminder");
            Assert.Equal("https://clinicbookings.shop.example/", OpensWebPage("Book a clinic"));
            Assert.Equal("https://shop.example/health-and-pharmacy/c/OH10005?clppage=sc&utm_medium=app&utm_source=app",
                OpensWebPage("Shop health and pharmacy"));
            Assert.Equal("https://shop.example/help?utm_medium=app&utm_source=app", OpensWebPage("Help"));
            Assert.Equal("https://shop.example/virtual-doctor?utm_medium=app&utm_source=app", OpensWebPage("Virtual doctor"));
        }

        [Fact]
        public void PharmacyMenuKeepsAPatientAwaitingValidationFromManagingScripts()
        {
            // All patients are marked unvalidated before sign-in, so the status saved at sign-in
            // is RegisteredButNotValidated.
            EditApi(api => api.Patients.ForEach(p => p.Validated = false));
            SignIn();
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredButNotValidated, "the pharmacy status");
            SelectTab<PharmacyMenuViewModel>(2);

            Visits<SubmitScriptViewModel>("Submit a script");
            // Manage scripts now opens the validation-pending screen instead of the script list.
            // That screen is left with Close rather than Back.
            Opens<ValidationPendingErrorViewModel>("Manage your scripts");
            WaitForText("Validation pending", "0800 000 001");
            Click("Close");
            Visits<ScriptProfileViewModel>("Script profile");
        }

        [Fact]
        public void PharmacyMenuSendsAnUnregisteredCustomerToRegistration()
        {
            // This customer has no patient record, so the pharmacy status is NotRegistered.
            SignIn("sipho@example.com", "Password2");
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.NotRegistered, "the pharmacy status");
            SelectTab<PharmacyMenuViewModel>(2);

            // Each of the three entries opens registration, with a heading naming the entry that
            // was tapped.
            Assert.Equal("Submit a script", Visits<RegisterMedicalProfileViewModel>("Submit a script").Heading);
            Assert.Equal("Manage your scripts", Visits<RegisterMedicalProfileViewModel>("Manage your scripts").Heading);
            Assert.Equal("Script profile", Visits<RegisterMedicalProfileViewModel>("Script profile").Heading);
        }

        [Fact]
        public void ShopMenuShowsItsBannerAndEachEntryReachesItsScreen()
        {
            SignIn();
            SelectTab<ShopMenuViewModel>(3);
            // The banner is found as soon as the tab opens. Its image arrives later, hence the
            // wait on its drawable.
            var banner = Device.CurrentActivity.FindViewById<ImageButton>(Resource.Id.promotionsBannerImage);
            WaitFor(() => banner.Drawable is BitmapDrawable, "the banner image");

            Assert.Equal("https://retailer.example/promotions", OpensWebPage("Shop promotion"));
            Visits<ShoppingListsViewModel>("My lists");
            Visits<ShopOnilneCategoryViewModel>("Shop categories");
            Assert.Equal("https://shop.example/health-and-pharmacy/-otc-medication-/c/OH20223?clppage=sc&utm_medium=app&utm_source=app",
                OpensWebPage("Order OTC medication"));
            Assert.Equal("https://shop.example/mobileAppContent/shopPromotions?utm_medium=app&utm_source=app", OpensWebPage("Shop promotions"));
            Assert.Equal("https://shop.example/orderTracking?utm_medium=app&utm_source=app", OpensWebPage("Track my online order"));
        }

        [Fact]
        public void MoreMenuShowsTheVersionAndEachEntryReachesItsScreen()
        {
            SignIn();
            SelectTab<MoreMenuViewModel>(4);
            WaitForText(Device.VersionName);

            Visits<MyProfileViewModel>("My profile");
            Visits<SettingsViewModel>("Settings");
            Visits<MessageInboxViewModel>("Messages");
            Visits<AppOnlyDealsViewModel>("App-only deals");
            Visits<ShopOnilneCategoryViewModel>("Shop online");
            Assert.Equal("https://shop.example/help?utm_medium=app&utm_source=app", OpensWebPage("Help"));
            Assert.Equal("https://shop.example/competitions/view?utm_medium=app&utm_source=app", OpensWebPage("Competitions"));
            // Sign out is the last step, since it leaves the signed-in shell.
            Opens<StartViewModel>("Sign out");
            Shown<StartViewModel>();
        }

        [Fact]
        public void ContactScreensShowTheirNumbersAndATapDialsOne()
        {
            SignIn();
            SelectTab<MoreMenuViewModel>(4);
            Opens<ContactDetailsViewModel>("Contact us");
            WaitForText("Contact details");
            Click("0800 000 000");
            Click("+27 00 000 0000 (outside SA)");
            // Dialling goes out as an external intent, so the contact screen stays the current
            // activity.
            Assert.IsType<ContactDetailsView>(Device.CurrentActivity);
            Device.Back();

            SelectTab<PharmacyMenuViewModel>(2);
            Opens<PharmacyContactDetailsViewModel>("Contact the pharmacy");
            WaitForText("+27 00 000 0000 (outside SA)");
            Click("0800 000 001");
            // The dialled URIs keep only the number's digits and a leading +, in tap order across
            // both contact screens. For example, "+27 00 000 0000 (outside SA)" gives
            // tel:+27000000000.
            Assert.Equal(new[] { "tel:0800000000", "tel:+27000000000", "tel:0800000001" },
                Device.ExternalIntents.Where(intent => intent.Action == Intent.ActionView).Select(intent => intent.Data.ToString()));
        }

        [Fact]
        public void InAppWebPagesCloseBackToWhereTheyWereOpened()
        {
            SignIn();
            WaitFor(() => Settings.HasClubCard, "the customer's card");
            OpensWebPage("Track my online order");
            // Closing a web page opened from the home returns to the tab shell.
            Assert.IsType<GlobalNavigationView>(Device.CurrentActivity);

            var popup = Opens<AppOnlyDetailsPopupViewModel>("My ClubCard Deals");
            WaitFor(() => OnScreen().Contains(popup), "the deals pop-up");
            // The terms page is a web view with its own view model, so OpensWebPage can't be used
            // here. Its URL and token are checked directly.
            var terms = Opens<TermsAndConditionsViewModel>("Terms and conditions");
            WaitFor(() => OnScreen().Contains(terms), "the terms and conditions");
            var web = Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview);
            Assert.Equal("https://pharmacy-retailer.example/legalHelp?utm_medium=app&utm_source=app", web.Url);
            Assert.Equal("Bearer " + Settings.AccessTokenSecure, web.LastRequestHeaders["Authorization"]);

            Click("Close");
            // Close returns to the same pop-up instance, not a new one.
            Assert.Same(popup, Shown<AppOnlyDetailsPopupViewModel>());
        }
    }
}
