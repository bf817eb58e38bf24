using System;
using System.Linq;
using Android.App;
using Android.Support.Design.Widget;
using Android.Webkit;
using MvvmCross;
using MvvmCross.Commands;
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
    /// <summary>The signed-in customer's shell: its tabs, commands that open screens and in-app web pages.</summary>
    public abstract class ShellTest : AppTest
    {
        /// <summary>Selects a tab of the home shell as the user does and returns the view model it shows.</summary>
        protected T SelectTab<T>(int position) where T : class, IMvxViewModel
        {
            var shell = Device.Activities.OfType<GlobalNavigationView>().Last();
            var before = Navigated.Count;
            OnMainThread(() => shell.FindViewById<TabLayout>(Resource.Id.tabs).GetTabAt(position).Select());
            T shown = null;
            WaitFor(() => (shown = shell.SupportFragmentManager.Fragments.OfType<IMvxView>().Select(f => f.ViewModel).OfType<T>()
                .FirstOrDefault(Navigated.Skip(before).Contains)) != null, "the tab showing " + typeof(T).Name);
            return shown;
        }

        /// <summary>Taps the command as its view does; returns the view model it navigated to.</summary>
        protected T Opens<T>(IMvxCommand command, object parameter = null) where T : class, IMvxViewModel
        {
            var before = Navigated.Count;
            Tap(command, parameter);
            T opened = null;
            WaitFor(() => (opened = Navigated.Skip(before).OfType<T>().FirstOrDefault()) != null, "navigation to " + typeof(T).Name);
            return opened;
        }

        /// <summary>Runs a command; returns the URL of the in-app web page it opened.</summary>
        protected string OpensWebPage(IMvxCommand command, object parameter = null)
        {
            var page = Opens<ShopOnlineViewModel>(command, parameter);
            Assert.True(page.SendTokenAsHeader);
            return page.WebsiteUrl;
        }

        protected void EditApi(Action<ApiState> change)
        {
            lock (State.Sync)
            {
                change(State);
            }
        }
    }

    public class HomeTests : ShellTest
    {
        [Fact]
        public void SignInSavesTheCustomerAndEachTabOpens()
        {
            SignIn();

            Shown<HomeViewModel>();
            WaitFor(() => Settings.ClubCardPoints == 1524, "the customer saved");
            Assert.Equal("Thandi Nkosi", Settings.FullName);
            Assert.True(Settings.HasClubCard);
            Assert.Equal(ClubCardType.Gold, Settings.ClubCardType);
            Assert.Equal(Barcode.Base64Png("0212345678901"), Settings.ClubCardBarcode);
            Assert.Equal(152.40m, Settings.CashbackRewardsCashback);
            Assert.Equal("Only 50 points to go before you can start earning double points", Settings.DoublePointsMessage);

            SelectTab<MyClubCardRewardsViewModel>(1);
            SelectTab<PharmacyMenuViewModel>(2);
            SelectTab<ShopMenuViewModel>(3);
            SelectTab<MoreMenuViewModel>(4);
            SelectTab<HomeViewModel>(0);
        }

        [Fact]
        public void HomeShowsSavedDetailsThenFreshOnesOnPullToRefresh()
        {
            SignIn();
            var home = Shown<HomeViewModel>();
            WaitFor(() => home.MessageCount == 3 && Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredAndValidated,
                "the unread messages and the pharmacy status");
            Assert.Equal("Hi Thandi!", home.Greeting);
            Assert.Equal("Thandi Nkosi", home.FullName);

            EditApi(api => api.FindUserByEmail(SeededEmail).FirstName = "Thandeka");
            State.AddNotification(new RenrorenApi.State.Notification { Email = SeededEmail, Title = "Points", Body = "Your points are in." });
            SelectTab<PharmacyMenuViewModel>(2);
            home = SelectTab<HomeViewModel>(0);
            Assert.Equal("Hi Thandi!", home.Greeting);

            Tap(home.ScrollToRefreshCommand);
            WaitFor(() => home.Greeting == "Hi Thandeka!" && home.MessageCount == 4, "the fresh details");
            Assert.Equal("Thandeka Nkosi", Settings.FullName);
        }

        [Fact]
        public void HomeShortcutsReachTheirScreens()
        {
            SignIn();
            var home = Shown<HomeViewModel>();
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredAndValidated, "the pharmacy status");

            Opens<MyClubCardRewardsViewModel>(home.ClubCardRewardsCommand);
            Opens<PartnerPointsViewModel>(home.EarnClubCardPointsCommand);
            Opens<AppOnlyDealsViewModel>(home.AppOnlyDealsCommand);
            Opens<AppOnlyDetailsPopupViewModel>(home.AppOnlyPromoCommand);
            Opens<BillPaymentsHomePageViewModel>(home.BillAndPrepaidServiceCommand);
            Opens<DonateCashbackHomePageViewModel>(home.DonateCashbackServiceCommand);
            Opens<OptInHomePageViewModel>(home.BabyClubServiceCommand);
            Opens<MessageInboxViewModel>(home.MessageInboxCommand);
            Opens<SubmitScriptViewModel>(home.SubmitScriptCommand);
            Opens<YourScriptsViewModel>(home.OrderRepeatCommand);
            Opens<ShopOnilneCategoryViewModel>(home.ShopOnlineCommand);
            Assert.False(Opens<ClubCardViewModel>(home.ViewClubCardCommand).WasShaken);
            Assert.Equal("https://shop.example/orderTracking?utm_medium=app&utm_source=app", OpensWebPage(home.TrackMyOrderCommand));
            Assert.Equal("https://shop.example/giftVoucherCheckoutPage/?giftVoucherApp=true&utm_medium=app&utm_source=app",
                OpensWebPage(home.DigitalVoucherCommand));
        }

        [Fact]
        public void PharmacyMenuCommandsReachTheirScreensForAValidatedPatient()
        {
            SignIn();
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredAndValidated, "the pharmacy status");
            var menu = SelectTab<PharmacyMenuViewModel>(2);

            Opens<SubmitScriptViewModel>(menu.SubmitAScriptCommand);
            Opens<YourScriptsViewModel>(menu.ManageScriptsCommand);
            Opens<ScriptProfileViewModel>(menu.ScriptProfileCommand);
            Assert.False(Opens<PharmacyContactDetailsViewModel>(menu.ContactPharmacyCommand).ForPharmacy);
            Opens<NotImplementedViewModel>(menu.PillReminderCommand);
            Assert.Equal("https://clinicbookings.shop.example/", OpensWebPage(menu.ClinicBookingCommand));
            Assert.Equal("https://shop.example/health-and-pharmacy/c/OH10005?clppage=sc&utm_medium=app&utm_source=app", OpensWebPage(menu.ShopCommand));
            Assert.Equal("https://shop.example/help?utm_medium=app&utm_source=app", OpensWebPage(menu.HelpCommand));
            Assert.Equal("https://shop.example/virtual-doctor?utm_medium=app&utm_source=app", OpensWebPage(menu.VirtualDoctorCommand));
        }

        [Fact]
        public void PharmacyMenuKeepsAPatientAwaitingValidationFromManagingScripts()
        {
            EditApi(api => api.Patients.ForEach(p => p.Validated = false));
            SignIn();
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.RegisteredButNotValidated, "the pharmacy status");
            var menu = SelectTab<PharmacyMenuViewModel>(2);

            Opens<SubmitScriptViewModel>(menu.SubmitAScriptCommand);
            var pending = Opens<ValidationPendingErrorViewModel>(menu.ManageScriptsCommand);
            Assert.Equal("Validation pending", pending.Heading);
            Assert.Equal("0800 000 001", pending.LocalNumberMessage);
            Opens<ScriptProfileViewModel>(menu.ScriptProfileCommand);
        }

        [Fact]
        public void PharmacyMenuSendsAnUnregisteredCustomerToRegistration()
        {
            SignIn("sipho@example.com", "Password2");
            WaitFor(() => Settings.PharmacyRegistrationStatus == PharmacyRegistrationStatus.NotRegistered, "the pharmacy status");
            var menu = SelectTab<PharmacyMenuViewModel>(2);

            Assert.Equal("Submit a script", Opens<RegisterMedicalProfileViewModel>(menu.SubmitAScriptCommand).Heading);
            Assert.Equal("Manage your scripts", Opens<RegisterMedicalProfileViewModel>(menu.ManageScriptsCommand).Heading);
            Assert.Equal("Script profile", Opens<RegisterMedicalProfileViewModel>(menu.ScriptProfileCommand).Heading);
        }

        [Fact]
        public void ShopMenuShowsItsBannerAndEachCommandReachesItsScreen()
        {
            SignIn();
            var menu = SelectTab<ShopMenuViewModel>(3);
            WaitFor(() => menu.IsPromotionalBannerImageLoaded, "the shop banner");
            Assert.Equal(Api.Address() + "/media/banners/shop.png", menu.PromotionalBannerResponse.BannerImageUrl);
            var banner = Device.CurrentActivity.FindViewById<Android.Widget.ImageButton>(Resource.Id.promotionsBannerImage);
            WaitFor(() => banner.Drawable is Android.Graphics.Drawables.BitmapDrawable, "the banner image");

            Assert.Equal("https://retailer.example/promotions", OpensWebPage(menu.OpenPromotionalBannerCommand));
            Opens<ShoppingListsViewModel>(menu.ShowShoppinglistCommand);
            Opens<ShopOnilneCategoryViewModel>(menu.ShowShoppingCategoryCommand);
            Assert.Equal("https://shop.example/health-and-pharmacy/-otc-medication-/c/OH20223?clppage=sc&utm_medium=app&utm_source=app",
                OpensWebPage(menu.OrderOTCCommand));
            Assert.Equal("https://shop.example/mobileAppContent/shopPromotions?utm_medium=app&utm_source=app", OpensWebPage(menu.ShowShopPromotionsCommand));
            Assert.Equal("https://shop.example/orderTracking?utm_medium=app&utm_source=app", OpensWebPage(menu.TrackMyOrderCommand));
        }

        [Fact]
        public void MoreMenuCommandsReachTheirScreens()
        {
            SignIn();
            var menu = SelectTab<MoreMenuViewModel>(4);

            Opens<MyProfileViewModel>(menu.MyProfileCommand);
            Opens<SettingsViewModel>(menu.SettingsCommand);
            Assert.False(Opens<ContactDetailsViewModel>(menu.ContactUsCommand).ForPharmacy);
            Opens<MessageInboxViewModel>(menu.MessageInboxCommand);
            Opens<AppOnlyDealsViewModel>(menu.AppOnlyDealsCommand);
            Opens<ShopOnilneCategoryViewModel>(menu.ShopOnlineCommand);
            Assert.Equal("https://shop.example/help?utm_medium=app&utm_source=app", OpensWebPage(menu.HelpCommand));
            Assert.Equal("https://shop.example/competitions/view?utm_medium=app&utm_source=app", OpensWebPage(menu.LinkToCompetitionCommand));
            Opens<StartViewModel>(menu.SignOutCommand);
        }

        [Fact]
        public void InAppWebPagesLoadTheirUrlWithTheCustomersToken()
        {
            SignIn();
            var home = Shown<HomeViewModel>();
            WaitFor(() => home.HasClubCard, "the customer's card");

            var page = Opens<ShopOnlineViewModel>(home.TrackMyOrderCommand);
            Assert.Same(page, Shown<ShopOnlineViewModel>());
            var web = Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview);
            Assert.Equal(page.WebsiteUrl, web.Url);
            Assert.Equal("Bearer " + Settings.AccessTokenSecure, web.LastRequestHeaders["Authorization"]);
            Assert.Equal(Settings.AccessTokenSecure, page.AccessToken);

            var popup = Opens<AppOnlyDetailsPopupViewModel>(home.AppOnlyPromoCommand);
            var terms = Opens<TermsAndConditionsViewModel>(popup.TermsAndConditionsCommand);
            Assert.Same(terms, Shown<TermsAndConditionsViewModel>());
            web = Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview);
            Assert.Equal("https://pharmacy-retailer.example/legalHelp?utm_medium=app&utm_source=app", web.Url);
            Assert.Equal("Bearer " + Settings.AccessTokenSecure, web.LastRequestHeaders["Authorization"]);

            OnMainThread(() => terms.CloseDialogCommand.Execute(null));
            Shown<AppOnlyDetailsPopupViewModel>();
        }
    }

}
