using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Webkit;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Renroren.Droid;
using Renroren.Droid.Views;
using Renroren.Models.AppOnlyDeals;
using Renroren.ViewModels;
using Renroren.ViewModels.AlertViewModel;
using Renroren.ViewModels.AppOnlyPromo;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>
    /// Signs in and waits until the home tab has finished its own start-up calls.
    /// </summary>
    public abstract class WishListAppTest : AppTest
    {
        protected HomeViewModel SignInToHome(string email = SeededEmail, string password = SeededPassword)
        {
            SignIn(email, password);
            var home = Shown<HomeViewModel>();
            WaitForHome(email);
            WaitFor(() => !home.IsBusy, "the home tab to finish loading");
            return home;
        }

        protected List<string> Cart(string email = SeededEmail)
        {
            lock (State.Sync)
            {
                return State.FindUserByEmail(email).Cart.Select(i => i.Code).ToList();
            }
        }
    }

    public class ShopTests : WishListAppTest
    {
        [Fact]
        public void ShopOnlineCategoryOpensItsPageWithTheToken()
        {
            Tap(SignInToHome().ShopOnlineCommand);

            var categories = Shown<ShopOnilneCategoryViewModel>();
            WaitFor(() => categories.IsDataLoaded, "the categories");
            Assert.Equal(new[] { "Health and pharmacy", "Baby", "Beauty", "Home and cleaning" },
                categories.CategoryDetailsList.Select(c => c.CategoryName));

            Tap(categories.CategoryWebViewPageCommand, categories.CategoryDetailsList[1]);

            Shown<ShopOnlineViewModel>();
            var webView = Device.CurrentActivity.FindViewById<WebView>(Resource.Id.webview);
            Assert.Equal("https://retailer.example/baby/c/OH10010", webView.Url);
            lock (State.Sync)
            {
                var token = State.Tokens.Last(t => t.Kind == "access").Value;
                Assert.Equal("Bearer " + token, webView.LastRequestHeaders["Authorization"]);
            }
        }

        [Fact]
        public void ShoppingListProductsGoToTheOnlineBasket()
        {
            var lists = OpenShoppingLists();
            Assert.Equal(new[] { "Weekly shop", "Baby essentials" }, lists.UserShoppingLists.Select(l => l.ListName));

            Tap(lists.ShoppinglistCommand, lists.UserShoppingLists[0]);
            var detail = Shown<ShoppingListDetailViewModel>();
            Assert.Equal("Weekly shop", detail.WishName);
            Assert.Equal(new[] { "Purity Apple and Pear 125ml", "Colgate Cavity Protection 100ml", "Dettol Antiseptic Liquid 500ml" },
                detail.ProductsList.Select(p => p.ProductName));

            Tap(detail.SelectAllCommand);
            Tap(detail.AddItemsToBasketCommand);

            var shop = Shown<ShopOnlineViewModel>();
            Assert.Equal("https://shop.example?utm_medium=app&utm_source=app", shop.WebsiteUrl);
            Assert.Equal(new[] { "600001", "600003", "600006" }, Cart());
            WaitFor(() => !Device.Activities.OfType<ShoppingListDetailView>().Any(), "the list page to close");
        }

        [Fact]
        public void ShoppingListNeedsASelectionAndSharesItsLink()
        {
            var lists = OpenShoppingLists();
            lock (State.Sync)
            {
                State.FindUserByEmail(SeededEmail).ShoppingLists.RemoveAt(1);
            }

            Tap(lists.ShoppinglistCommand, lists.UserShoppingLists[1]);
            var error = Shown<ErrorViewModel>();
            Assert.Equal(("Technical error", "Please try again later."), (error.Heading, error.Message));
            Device.Back();

            Tap(lists.ShoppinglistCommand, lists.UserShoppingLists[0]);
            var detail = Shown<ShoppingListDetailViewModel>();
            Tap(detail.SelectAllCommand);
            Assert.All(detail.ProductsList, p => Assert.True(p.AddedToCart));
            Tap(detail.DeSelectAllCommand);
            Tap(detail.AddItemsToBasketCommand);

            var info = Shown<InfoViewModel>();
            Assert.Equal(("Info", "Please select atleast one item"), (info.Heading, info.Message));
            Assert.Empty(Cart());

            Tap(detail.ShareCommand);
            var shared = Share.Requests.Last();
            Assert.Equal(("Club Rewards", "You should check out ", "https://retailer.example/shoppinglist/share/W1001"),
                (shared.Title, shared.Text, shared.Uri));
        }

        [Fact]
        public void DealTermsAreAcceptedOnceThenTheDealsOpenStraightAway()
        {
            var home = SignInToHome();
            Tap(home.AppOnlyPromoCommand);

            var popup = Shown<AppOnlyDetailsPopupViewModel>();
            Assert.StartsWith("Deals are personal to the ClubCard holder", popup.TermAndConditionText);
            Tap(popup.AcceptTermsAndConditions);

            Shown<AppOnlyDealsViewModel>();
            lock (State.Sync)
            {
                Assert.True(State.FindUserByEmail(SeededEmail).DealsTermsAccepted);
            }

            Device.Back();
            Shown<HomeViewModel>();
            Tap(home.AppOnlyPromoCommand);

            WaitFor(() => Navigated.OfType<AppOnlyDealsViewModel>().Count() == 2, "the deals a second time");
            Shown<AppOnlyDealsViewModel>();
            Assert.Single(Navigated.OfType<AppOnlyDetailsPopupViewModel>());
        }

        [Fact]
        public void LoadingADealToTheClubCardShowsItLoaded()
        {
            var deals = OpenDeals();
            Assert.Equal("Thandi's Deals!", deals.Heading);
            Assert.Equal("Valid until 31 Dec 2030", deals.PromotionsValidUntil);
            Assert.Equal("New deals coming 01 Jan 2031", deals.NewDealsComing);
            Assert.Equal(new[] { "P1003:True", "P1001:False", "P1002:False" }, Listed(deals));

            OnMainThread(() => deals.SelectedDealObject = deals.AppOnlyPromotionItemsList[2]);
            Tap(deals.LoadDealToClubCardCommand);

            WaitFor(() => Device.Toasts.Contains("The deal has been loaded to your ClubCard."), "the loaded message");
            Assert.Equal(new[] { "P1003:True", "P1002:True", "P1001:False" }, Listed(deals));
            lock (State.Sync)
            {
                Assert.Contains("P1002", State.FindCard("0212345678901").LoadedDeals);
            }

            Tap(deals.HowItWorksCommand);
            Assert.Equal("Thandi's Deals!", Shown<AppOnlyPromoTutorialViewModel>().Heading);
        }

        [Fact]
        public void LoadingADealTheCardAlreadyHoldsShowsTheErrorMessage()
        {
            var deals = OpenDeals();
            OnMainThread(() => deals.SelectedDealObject = deals.AppOnlyPromotionItemsList[0]);
            Tap(deals.LoadDealToClubCardCommand);

            WaitFor(() => Device.Toasts.Contains("The deal could not be loaded to your ClubCard. Please try again later."),
                "the error message");
            Assert.Equal(new[] { "P1003:True", "P1001:False", "P1002:False" }, Listed(deals));
        }

        [Fact]
        public void ADealsProductsGoToTheBasketWithTheirStatus()
        {
            var deals = OpenDeals();
            Tap(deals.DealsDetailViewCommand, 2);

            var detail = Shown<AppOnlyDealsDetailViewModel>();
            Assert.Equal("Buy 2 Colgate, get 1 free", detail.PromotionName);
            Assert.Equal(new[] { "Colgate Cavity Protection 100ml:R24.99", "Colgate Max Fresh 75ml:R29.99" },
                detail.PromotionItemsList.Select(p => p.ProductName + ":" + p.ProductPrice));

            Tap(detail.AddItemsToBasketCommand);
            var info = Shown<InfoViewModel>();
            Assert.Equal(("Info", "Please select at least one item"), (info.Heading, info.Message));

            OnMainThread(() =>
            {
                foreach (var product in detail.PromotionItemsList)
                {
                    product.AddedToCart = true;
                }
            });

            Tap(detail.AddItemsToBasketCommand);
            WaitFor(() => detail.ProductAddedToBasketStatus != null, "the basket status");
            Assert.Equal("SUCCESS^ERROR^", detail.ProductAddedToBasketStatus);
            Assert.Equal(new[] { "600003" }, Cart());
        }

        [Fact]
        public void NoDealsForTheCardGivesItsMessage()
        {
            Tap(SignInToHome("sipho@example.com", "Password2").AppOnlyDealsCommand);

            var info = Shown<InfoViewModel>();
            Assert.Equal(("Info", "We are busy building deals that are just for you! Please check back later."),
                (info.Heading, info.Message));
            Assert.Null(NavigatedTo<AppOnlyDealsViewModel>().AppOnlyPromotionItemsList);
        }

        private ShoppingListsViewModel OpenShoppingLists()
        {
            SignInToHome();
            Tap(Shown<GlobalNavigationViewModel>().ShowShopMenuCommand);
            Tap(Shown<ShopMenuViewModel>().ShowShoppinglistCommand);

            var lists = Shown<ShoppingListsViewModel>();
            WaitFor(() => lists.IsDataLoaded, "the shopping lists");
            return lists;
        }

        private AppOnlyDealsViewModel OpenDeals()
        {
            lock (State.Sync)
            {
                State.FindUserByEmail(SeededEmail).DealsTermsAccepted = true;
            }

            var home = SignInToHome();

            // The page loads the deals when it starts and again when its view resumes; each load ends in a refresh.
            var refreshes = 0;
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            var token = messenger.Subscribe<RefreshAppOnlyDealsView>(m => Interlocked.Increment(ref refreshes));
            Tap(home.AppOnlyPromoCommand);
            var deals = Shown<AppOnlyDealsViewModel>();
            WaitFor(() => refreshes == 2, "the deals page to finish loading");
            messenger.Unsubscribe<RefreshAppOnlyDealsView>(token);
            return deals;
        }

        private static IEnumerable<string> Listed(AppOnlyDealsViewModel deals)
        {
            return deals.AppOnlyPromotionItemsList.Select(d => d.PromotionID + ":" + d.IsPromotionRegistered).ToList();
        }
    }
}
