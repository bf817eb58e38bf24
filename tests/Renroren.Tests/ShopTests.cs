/*
 * Checks the shopping and deals screens against the fake server's State. WishListAppTest signs in
 * and waits for the home tab to go idle before a test taps anything, and reads a user's basket
 * codes from State. ShopTests reach their screens through OpenShoppingLists or OpenDeals, act
 * through taps, and compare what is shown using WebPage, WebPageUrl, Boxes and Row, which read
 * views on the main thread. Server state is edited through EditApi and read under State.Sync.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Android.App;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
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
            // IsBusy turning false marks the end of the home tab's own loading, so later taps do
            // not overlap it.
            WaitFor(() => !home.IsBusy, "the home tab to finish loading");
            return home;
        }

        protected List<string> Cart(string email = SeededEmail)
        {
            lock (State.Sync)
            {
                // Returns the product codes in the user's stored basket order, read under the same
                // lock the tests use for every other State access.
                return State.FindUserByEmail(email).Cart.Select(i => i.Code).ToList();
            }
        }
    }

    public class ShopTests : WishListAppTest
    {
        private const string Colgate = "Buy 2 Colgate, get 1 free";

        [Fact]
        public void ShopOnlineCategoryOpensItsPageWithTheToken()
        {
            SignInToHome();
            ClickRow("Shop Online");

            Shown<ShopOnilneCategoryViewModel>();
            WaitForText("Home and cleaning");
            var categories = new[] { "Health and pharmacy", "Baby", "Beauty", "Home and cleaning" };
            // Only these four names are compared, in screen order, so other texts on the page do
            // not matter.
            Assert.Equal(categories, Texts().Where(categories.Contains));

            ClickRow("Baby");

            var page = WebPage();
            // WebView properties are read on the main thread, and the header of the last request
            // must carry the latest access token issued.
            var (url, authorization) = OnMainThread(() => (page.Url, page.LastRequestHeaders["Authorization"]));
            Assert.Equal("https://retailer.example/baby/c/OH10010", url);
            lock (State.Sync)
            {
                Assert.Equal("Bearer " + State.Tokens.Last(t => t.Kind == "access").Value, authorization);
            }
        }

        [Fact]
        public void PickedShoppingListProductsGoToTheOnlineBasket()
        {
            OpenShoppingLists();
            // Both seeded lists are shown, in this order.
            Assert.Equal(new[] { "Weekly shop", "Baby essentials" }, Texts().Where(t => t == "Weekly shop" || t == "Baby essentials"));

            ClickRow("Weekly shop");
            Shown<ShoppingListDetailViewModel>();
            WaitForText("Dettol Antiseptic Liquid 500ml");
            Assert.Equal(new[] { "Weekly shop", "Purity Apple and Pear 125ml", "Colgate Cavity Protection 100ml", "Dettol Antiseptic Liquid 500ml" },
                Texts().Where(t => t == "Weekly shop" || t.Contains("ml")));

            // Two of the three products are ticked through their check boxes; their codes reach
            // the basket in list order, and the list page then closes.
            ClickRow("Purity Apple and Pear 125ml", "Select item");
            ClickRow("Dettol Antiseptic Liquid 500ml", "Select item");
            Click("Add to basket");

            Assert.Equal("https://shop.example?utm_medium=app&utm_source=app", WebPageUrl());
            Assert.Equal(new[] { "600001", "600006" }, Cart());
            WaitFor(() => !Device.Activities.OfType<ShoppingListDetailView>().Any(), "the list page to close");
        }

        [Fact]
        public void ShoppingListNeedsASelectionAndSharesItsLink()
        {
            OpenShoppingLists();
            // The second list is removed on the server after the lists were shown, so tapping its
            // row, which is still displayed, gives the technical error.
            EditApi(state => state.FindUserByEmail(SeededEmail).ShoppingLists.RemoveAt(1));

            ClickRow("Baby essentials");
            Shown<ErrorViewModel>();
            WaitForText("Technical error", "Please try again later.");
            Click("Close");

            ClickRow("Weekly shop");
            Shown<ShoppingListDetailViewModel>();
            Click("Select all");
            // Three products give three boxes, and Select all and Deselect all flip all of them
            // together.
            Assert.Equal(new[] { true, true, true }, Boxes().Select(box => box.Checked));
            Click("Deselect all");
            Assert.Equal(new[] { false, false, false }, Boxes().Select(box => box.Checked));
            // With nothing ticked, Add to basket only shows an info message and leaves the basket
            // empty.
            Click("Add to basket");

            Shown<InfoViewModel>();
            WaitForText("Info", "Please select atleast one item");
            Assert.Empty(Cart());
            Click("Close");

            Click("Share");
            // The last share request carries the title, text and link.
            var shared = Share.Requests.Last();
            Assert.Equal(("Club Rewards", "You should check out ", "https://retailer.example/shoppinglist/share/W1001"),
                (shared.Title, shared.Text, shared.Uri));
        }

        [Fact]
        public void DealTermsAreAcceptedOnceThenTheDealsOpenStraightAway()
        {
            SignInToHome();
            // The first visit shows the terms popup; Legal help opens a web page and Terms and
            // conditions opens its own screen, both returning to the popup.
            ClickRow("My ClubCard Deals");

            Shown<AppOnlyDetailsPopupViewModel>();
            WaitForText("Deals are personal to the ClubCard holder");
            Assert.Contains("Deals 4U", Texts());
            Assert.Contains("App-only deals picked for you: load them to your ClubCard and save in-store or online.", Texts());
            Click("Legal help");
            Assert.Equal("https://retailer.example/legalHelp?utm_medium=app&utm_source=app", WebPageUrl());
            Click("Close");
            Click("Terms and conditions");
            Shown<TermsAndConditionsViewModel>();
            Device.Back();

            // Accepting stores the acceptance on the server and opens the deals.
            Click("Accept");

            Shown<AppOnlyDealsViewModel>();
            lock (State.Sync)
            {
                Assert.True(State.FindUserByEmail(SeededEmail).DealsTermsAccepted);
            }

            Device.Back();
            Shown<HomeViewModel>();
            ClickRow("My ClubCard Deals");

            // On the second visit the deals open straight away: two deals navigations in all and
            // still a single popup.
            WaitFor(() => Navigated.OfType<AppOnlyDealsViewModel>().Count() == 2, "the deals a second time");
            Shown<AppOnlyDealsViewModel>();
            Assert.Single(Navigated.OfType<AppOnlyDetailsPopupViewModel>());
        }

        [Fact]
        public void LoadingADealToTheClubCardShowsItLoaded()
        {
            OpenDeals();
            // The list shows the validity line, three deals and the coming-deals line in this
            // order; the Huggies deal is already loaded and Colgate is not.
            var listed = new[] { "Valid until 31 Dec 2030", "R20 off Huggies Gold", "20% off Purity baby food", Colgate, "New deals coming 01 Jan 2031" };
            Assert.Equal(listed, Texts().Where(listed.Contains));
            Assert.Contains("Loaded to your ClubCard", Row("R20 off Huggies Gold"));
            Assert.Contains("Load to card", Row(Colgate));

            // Loading from the row's button gives a toast, switches that row to its loaded label
            // and records deal P1002 on the card.
            ClickRow(Colgate, "Load to card");

            WaitFor(() => Device.Toasts.Contains("The deal has been loaded to your ClubCard."), "the loaded message");
            WaitFor(() => Row(Colgate).Contains("Loaded to your ClubCard"), "the deal shown loaded");
            Assert.DoesNotContain("Load to card", Row(Colgate));
            lock (State.Sync)
            {
                Assert.Contains("P1002", State.FindCard("0212345678901").LoadedDeals);
            }

            Click("How it works");
            Shown<AppOnlyPromoTutorialViewModel>();
            WaitForText("Thandi's Deals!");
        }

        [Fact]
        public void LoadingADealPastTheCardsLimitShowsTheErrorMessage()
        {
            // With one deal already shown loaded, a limit of 1 makes the Colgate load fail: a
            // toast appears, the row keeps its button and the card gets no P1002.
            EditApi(state => state.Settings.MaxDealsLoaded = 1);
            OpenDeals();

            ClickRow(Colgate, "Load to card");

            WaitFor(() => Device.Toasts.Contains("The deal could not be loaded to your ClubCard. Please try again later."),
                "the error message");
            Assert.Contains("Load to card", Row(Colgate));
            lock (State.Sync)
            {
                Assert.DoesNotContain("P1002", State.FindCard("0212345678901").LoadedDeals);
            }
        }

        [Fact]
        public void ADealsProductsGoToTheBasketWithTheirStatus()
        {
            OpenDeals();
            ClickRow(Colgate);

            Shown<AppOnlyDealsDetailViewModel>();
            WaitForText("R29.99");
            Assert.Contains(Colgate, Texts());
            // Take(4) keeps the first four matches, which alternate between name and price.
            Assert.Equal(new[] { "Colgate Cavity Protection 100ml", "R24.99", "Colgate Max Fresh 75ml", "R29.99" },
                Texts().Where(t => t.StartsWith("Colgate") || t.StartsWith("R2")).Take(4));

            // Nothing picked gives an info message, worded slightly differently from the shopping
            // list's.
            Click("Add to basket");
            Shown<InfoViewModel>();
            WaitForText("Info", "Please select at least one item");
            Click("Close");

            // Both products are picked, yet only one code reaches the basket.
            ClickRow("Colgate Cavity Protection 100ml");
            ClickRow("Colgate Max Fresh 75ml");
            Click("Add to basket");

            WaitForText("SUCCESS^ERROR^");
            Assert.Equal(new[] { "600003" }, Cart());
        }

        [Fact]
        public void ADealLoadsToTheCardFromItsProductsPage()
        {
            OpenDeals();
            ClickRow(Colgate);
            Shown<AppOnlyDealsDetailViewModel>();
            WaitForText("R29.99");
            Assert.DoesNotContain("Loaded to your ClubCard", Texts());

            // The products page loads the deal itself, with its own toast wording, and replaces
            // its button with the loaded label.
            Click("Load to card");

            WaitFor(() => Device.Toasts.Contains("The deal has been added to your ClubCard."), "the loaded message");
            WaitForText("Loaded to your ClubCard");
            Assert.DoesNotContain("Load to card", Texts());
            lock (State.Sync)
            {
                Assert.Contains("P1002", State.FindCard("0212345678901").LoadedDeals);
            }
        }

        [Fact]
        public void NoDealsForTheCardGivesItsMessage()
        {
            // The second seeded user has no deals, so the More menu's app-only entry shows an info
            // message over the deals page.
            SignInToHome("sipho@example.com", "Password2");
            SelectTab<MoreMenuViewModel>(4);
            Click("App-only deals");

            Shown<InfoViewModel>();
            WaitForText("Info", "We are busy building deals that are just for you! Please check back later.");

            // The deals page under the message lists no deal (its load runs again on each resume, reopening the message).
            var deals = Device.Activities.OfType<AppOnlyDealsView>().Single();
            // Both deal lists must be empty; an adapter that is not set counts as zero items.
            Assert.All(new[] { Resource.Id.unregistredDealsListView, Resource.Id.registredDealsListView },
                list => Assert.Equal(0, OnMainThread(() => deals.FindViewById<RecyclerView>(list).GetAdapter()?.ItemCount ?? 0)));
        }

        private void OpenShoppingLists()
        {
            SignInToHome();
            SelectTab<ShopMenuViewModel>(3);
            ClickRow("My lists");

            Shown<ShoppingListsViewModel>();
            WaitForText("Weekly shop");
        }

        private void OpenDeals()
        {
            // Terms are marked accepted on the server first so the popup is skipped.
            EditApi(state => state.FindUserByEmail(SeededEmail).DealsTermsAccepted = true);
            SignInToHome();

            // The page loads the deals when it starts and again when its view resumes; each load ends in a refresh.
            var refreshes = 0;
            var messenger = Mvx.IoCProvider.Resolve<IMvxMessenger>();
            // Subscribing before the tap means neither refresh is missed, and Interlocked is used
            // because the handler can run off the test thread. The token is held until
            // Unsubscribe, which MvvmCross's weak subscriptions need to stay alive.
            var token = messenger.Subscribe<RefreshAppOnlyDealsView>(m => Interlocked.Increment(ref refreshes));
            ClickRow("My ClubCard Deals");
            Shown<AppOnlyDealsViewModel>();
            WaitFor(() => refreshes == 2, "the deals page to finish loading");
            messenger.Unsubscribe<RefreshAppOnlyDealsView>(token);
            WaitForText(Colgate);
        }

        /// <summary>The in-app web page on screen.</summary>
        private static WebView WebPage()
        {
            // Only a web view with the expected id that already has a URL counts, so a blank one
            // is not matched.
            return Find<WebView>(view => view.Id == Resource.Id.webview && view.Url != null, "the web page");
        }

        /// <summary>The URL the in-app web page on screen loads.</summary>
        private static string WebPageUrl()
        {
            var page = WebPage();
            return OnMainThread(() => page.Url);
        }

        /// <summary>The shopping list's product check boxes shown, in order.</summary>
        private static CheckBox[] Boxes()
        {
            // Boxes come in the order Seen returns them, filtered to those described as "Select
            // item".
            return OnMainThread(() => Seen().OfType<CheckBox>().Where(box => box.ContentDescription == "Select item").ToArray());
        }

        /// <summary>The texts shown in the list row that shows the text.</summary>
        private static string[] Row(string text)
        {
            return OnMainThread(() =>
            {
                var seen = Seen();
                // In walks up the parents of view to tell whether it lies inside row.
                bool In(View view, View row) => view == row || (view.Parent is View parent && In(parent, row));
                // The row is the last direct child of a RecyclerView that holds a TextView with
                // exactly this text; Last throws if there is none.
                var rowView = seen.Last(view => view.Parent is RecyclerView && seen.Any(shown => (shown as TextView)?.Text == text && In(shown, view)));
                // Empty texts are dropped, so the Colgate row yields its name and its "Load to
                // card" or loaded label among its other texts.
                return seen.Where(view => In(view, rowView)).OfType<TextView>().Select(view => view.Text).Where(t => t.Length > 0).ToArray();
            });
        }
    }
}
