/*
 * Drives the Baby Club screens as a user would, checking after each tap which view model and
 * Android activity are shown. Both tests start from OpenDecision, which signs in and reaches the
 * pregnancy decision screen. One test opts in as pregnant, then walks every hub entry and both
 * brand stamp cards. The other opts in with a child and fills in that child's details.
 */
using System;
using System.Linq;
using Android.App;
using Android.Support.V7.Widget;
using Android.Widget;
using Renroren.Droid;
using Renroren.Droid.Views.BabyClub;
using Renroren.ViewModels;
using Renroren.ViewModels.BabyClub;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>
    /// Baby Club: screens only (no manager or service), each opened from where the code opens it.
    /// </summary>
    public class BabyClubTests : AppTest
    {
        /// <summary>
        /// Listed in the order the hub must show them, because the test compares this array with
        /// the screen's texts element by element.
        /// </summary>
        private static readonly string[] HubEntries =
        {
            "Your Stamp Cards", "Shop Mother and Baby", "Clinic Booking", "Milestone Monitor", "Baby Hub", "My BabyClub Profile"
        };

        [Fact]
        public void OptingInAsPregnantShowsTheExpectedDateAndEachHubEntryOpensTheStampCards()
        {
            OpenDecision();

            Click("I'm currently pregnant");
            Shown<OtpInCurrentlyPregnantViewModel>();
            Assert.IsType<OtpInCurrentlyPregnantView>(Device.CurrentActivity);
            // The value PickDate returns must be today's date, and the chosen date must then
            // appear on screen as 15 Jan 2027.
            Assert.Equal(DateTime.Today, PickDate("Expected date", new DateTime(2027, 1, 15)));
            WaitForText("15 Jan 2027");

            Click("Opt in");
            var hub = Shown<BabyClubHomeViewModel>();
            Assert.IsType<BabyClubHomeView>(Device.CurrentActivity);
            Assert.Equal(HubEntries, Texts());

            foreach (var entry in HubEntries)
            {
                // Every entry leads to the same view model type, so the count is taken before each
                // tap; only a rise of exactly one proves that this entry navigated.
                var before = Navigated.OfType<YourStampCardViewModel>().Count();
                ClickRow(entry);
                WaitFor(() => Navigated.OfType<YourStampCardViewModel>().Count() == before + 1, "the stamp cards from " + entry);
                Assert.IsType<YourStampCardView>(Device.CurrentActivity);
                Device.Back();
                // Going back must return to the very hub instance kept after opting in, not to a
                // new one.
                Assert.Same(hub, Shown<BabyClubHomeViewModel>());
            }

            ClickRow("Your Stamp Cards");
            Click("Brand A");
            Shown<BrandAViewModel>();
            Assert.IsType<BrandAView>(Device.CurrentActivity);
            WaitForText("BabyClub");
            Device.Back();
            Click("Brand B");
            Shown<BrandBViewModel>();
            Assert.IsType<BrandBView>(Device.CurrentActivity);
            WaitForText("BabyClub");
        }

        [Fact]
        public void OptingInWithAChildTakesTheChildsDetailsAndOpensTheHub()
        {
            OpenDecision();
            Click("I already have a child");
            var parent = Shown<OptInAlreadyPregnantViewModel>();
            var children = Device.CurrentActivity.FindViewById<RecyclerView>(Resource.Id.recylerView__addChildDetail);
            Assert.Single(children.LayoutItems());

            // The date and gender of a child are set up by "add child", which adds a second child's row.
            Click("Add another child");
            Assert.Equal(2, children.LayoutItems().Count);
            Assert.Equal(new[] { "Not sure yet", "Boy", "Girl" }, SpinnerItems(Device.CurrentActivity.FindViewById<Spinner>(Resource.Id.spinner)));
            Assert.Equal(DateTime.Today, PickDate("Date of birth", new DateTime(2025, 3, 9)));
            Type("Child's name", "Lwazi");
            Type("Child's surname", "Nkosi");
            WaitForText("09 Mar 2025");
            // The typed name and surname must reach the decision screen's view model, not only the
            // text fields.
            Assert.Equal(("Lwazi", "Nkosi"), (parent.ChildNameEntry, parent.ChildSurnameEntry));

            Click("Opt in");
            Shown<BabyClubHomeViewModel>();
        }

        /// <summary>
        /// Signs in, opens BabyClub and taps Opt in, checking both the opt-in home page and the
        /// decision screen by view model and by activity type.
        /// </summary>
        private void OpenDecision()
        {
            SignIn();
            Click("BabyClub");
            Shown<OptInHomePageViewModel>();
            Assert.IsType<OptInHomePageView>(Device.CurrentActivity);
            Click("Opt in");
            Shown<OptInPragnantDecisionViewModel>();
            Assert.IsType<OptInPragnantDecisionView>(Device.CurrentActivity);
        }

    }
}
