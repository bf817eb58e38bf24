using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Android.App;
using Android.Support.V7.Widget;
using MvvmCross;
using MvvmCross.ViewModels;
using Renroren.Droid;
using Renroren.Droid.Controls;
using Renroren.Droid.Views;
using Renroren.Helpers;
using Renroren.Models.PushNotifications;
using Renroren.ViewModels;
using RenrorenApi.State;
using Notification = RenrorenApi.State.Notification;
using Plugin.Settings;
using RenrorenApi;
using Xamarin.Essentials;
using Xunit;

namespace Renroren.Tests
{
    /// <summary>
    /// Push registration, the unread count, the message inbox and a message, against the seeded notifications of
    /// thandi@example.com: "Your script is ready" (Pharmacy, 2 h ago, link code 5), "New Deals 4U" (Deals, 26 h ago,
    /// web link) and "Double points weekend" (ClubCard, 50 h ago, link code 1).
    /// </summary>
    public class MessageInboxTests : ShellTest
    {
        private const string Script = "Your repeat at Renroren Sea Point is ready for collection.";

        private const string Deals = "Three new app-only deals are waiting for you.";

        private const string DoublePoints = "Earn double ClubCard points on health products this weekend.";

        private const string Empty = "There are currently no new messages in your inbox";

        [Fact]
        public void FirebasesTokenSubscribesThePhoneAndASentNotificationReachesTheTrayTheHomeAndTheInbox()
        {
            Home();

            // The app saves the subscription's ids only once the server has accepted it.
            WaitFor(() => Settings.PushSubscriptionIdiOS != null, "the push subscription");
            var subscription = Subscriptions().Single();
            // One active subscription for the customer, carrying the token the app keeps under
            // "deviceToken".
            Assert.Equal((SeededEmail, CrossSettings.Current.GetValueOrDefault("deviceToken", null), true),
                (subscription.Email, subscription.PushToken, subscription.Active));
            Assert.Equal((subscription.PnsId, subscription.DeviceId), (Settings.PushSubscriptionIdiOS, Settings.PushDeviceIdiOS));
            OpenInbox();

            // The server's test endpoint sends a push to the subscription; the call blocks until
            // the server answers.
            var sent = new HttpClient().PostAsync(Api.Address() + "/test/notifications", new StringContent(
                "{\"email\":\"" + SeededEmail + "\",\"title\":\"Flu season\",\"body\":\"Flu shots at all clinics.\",\"category\":\"Pharmacy\"}",
                Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            Assert.True(sent.IsSuccessStatusCode);

            WaitFor(() => Device.Notifications.Count == 1, "the notification");
            var notification = Device.Notifications.Single();
            Assert.Equal(("Flu season", "Flu shots at all clinics.", "Flu shots at all clinics.", true),
                (notification.Title, notification.Text, notification.BigText, notification.AutoCancel));
            // Tapping the notification opens the tab shell on the home, not the inbox.
            notification.ContentIntent.Send();
            WaitFor(() => Device.CurrentActivity is GlobalNavigationView, "the tab shell the notification opens");
            Assert.DoesNotContain(Device.Activities, a => a is MessageInboxView);
            Shown<HomeViewModel>();
            // The count only changes on refresh: 3 seeded plus the one sent gives 4.
            Click("Refresh");
            WaitForUnreadMessages("4");
            OpenInbox();
            // The inbox lists newest first, so the message just sent leads.
            Assert.Equal("Flu shots at all clinics.", Bodies().First());
        }

        [Fact]
        public void ASubscriptionTheServerRefusesFailsQuietlyAndIsMadeOnTheNextRefresh()
        {
            // A project the server does not know makes it refuse the subscription. No error screen
            // may appear.
            State.Settings.PushProjectUuid = "another project";
            Home();
            WaitForUnreadMessages("3");
            Assert.Empty(Subscriptions());
            Assert.Null(Settings.PushSubscriptionIdiOS);
            Assert.Empty(Navigated.OfType<ErrorViewModel>());

            // Set back to the project the server accepts, so the next refresh subscribes.
            State.Settings.PushProjectUuid = "YOUR_PUSH_PROJECT_UUID";
            Click("Refresh");
            WaitFor(() => Settings.PushSubscriptionIdiOS != null, "the push subscription");
            Assert.Equal(CrossSettings.Current.GetValueOrDefault("deviceToken", null), Subscriptions().Single().PushToken);
        }

        [Fact]
        public void UnreadCountMergesTheHistoryIntoTheLocalStore()
        {
            // 16 * 24 = 384 hours old falls outside the history kept. The next message belongs to
            // another customer; neither may be stored.
            State.AddNotification(new Notification { Email = SeededEmail, Title = "Old news", Body = "Too old.", HoursAgo = 16 * 24, Category = "General" });
            State.AddNotification(new Notification { Email = "sipho@example.com", Title = "For Sipho", Body = "Not yours.", HoursAgo = 1 });
            Home();
            Assert.Equal(new[] { "Pharmacy", "Deals", "ClubCard" }, Stored().Select(m => m.CategoryTitle));

            State.AddNotification(new Notification { Email = SeededEmail, Title = "Flu season", Body = "Flu shots at all clinics.", HoursAgo = 1, Category = "Pharmacy" });
            Click("Refresh");

            WaitForUnreadMessages("4");
            WaitFor(() => Stored().Count == 4, "the new message stored");
            // The store keeps arrival order, so the new message is last even though the inbox
            // shows it first.
            Assert.Equal(new[] { "Your script is ready", "New Deals 4U", "Double points weekend", "Flu season" }, Stored().Select(m => m.Title));
            Assert.All(Stored(), m => Assert.False(m.MessageReadAt));
        }

        [Fact]
        public void InboxListsMessagesNewestFirstAndFiltersThemByCategory()
        {
            // At 30 hours this sits between the 26-hour and 50-hour seeded messages, so it lists
            // third.
            State.AddNotification(new Notification { Email = SeededEmail, Title = "Cashback", Body = "Your cashback is ready.", HoursAgo = 30, Category = "ClubCard" });
            Home();
            OpenInbox();

            Assert.Equal(new[] { Script, Deals, "Your cashback is ready.", DoublePoints }, Bodies());
            Assert.Equal(new[] { "Pharmacy", "General", "ClubCard", "ClubCard" }, Rows().Select(r => r.MessageCategoryName.Text));

            Click("Filter");
            Click("ClubCard");
            Assert.Equal(new[] { "Your cashback is ready.", DoublePoints }, Bodies());
            // The chosen category is shown above the list; choosing All removes it.
            Assert.Equal("ClubCard", Text(Resource.Id.categoryTextView));
            Click("Filter");
            Click("Promotions");
            Assert.Empty(Bodies());
            Click("Filter");
            Click("All");
            Assert.Equal(4, Bodies().Length);
            Assert.DoesNotContain(Seen(), v => v.Id == Resource.Id.categoryTextView);
        }

        [Fact]
        public void EmptyInboxSaysThereAreNoMessages()
        {
            // The state is shared with the running server, so it is changed under its lock.
            lock (State.Sync)
            {
                State.Notifications.Clear();
            }

            Home();
            WaitForUnreadMessages("0");
            // An empty inbox may leave MessageList unset, so only the busy flag is waited on.
            OpenInbox(loaded: false);

            Assert.Equal(new[] { Empty }, Bodies());
        }

        [Fact]
        public void OpeningAMessageMarksItReadNextAndPreviousStepThroughTheInboxAndItsLinkOpensItsPage()
        {
            var home = Home();
            WaitForUnreadMessages("3");
            OpenInbox();

            // Opening a message marks only that one read; flags follow the store's order: script,
            // deals, double points.
            ClickRow(Deals);
            OpenedMessage();
            Assert.Equal((Deals, "General"), (Text(Resource.Id.messageTextView), Text(Resource.Id.nameMESSAGETextView)));
            WaitForReadFlags(false, true, false);
            // The deals message carries a web link rather than a link code.
            Assert.Equal("https://retailer.example/promotions", OpensWebPage(() => Click("Click here")));

            Click("Next");
            Assert.Equal((DoublePoints, "ClubCard"), (Text(Resource.Id.messageTextView), Text(Resource.Id.nameMESSAGETextView)));
            Click("Next message");
            // At the last message, both "next" controls are disabled, as both "previous" ones are
            // at the first.
            Assert.False(Labelled("Next").Enabled || Labelled("Next message").Enabled);
            Click("Previous");
            Click("Previous");
            Assert.Equal((Script, "Pharmacy"), (Text(Resource.Id.messageTextView), Text(Resource.Id.nameMESSAGETextView)));
            Click("Previous message");
            Assert.False(Labelled("Previous").Enabled || Labelled("Previous message").Enabled);
            // Viewing each message marks it read, so all three end up read.
            WaitForReadFlags(true, true, true);

            // The last message links to the home (code 1): it opens on a new tab shell, with nothing left unread.
            Click("Next");
            Click("Next");
            Assert.Equal(DoublePoints, Text(Resource.Id.messageTextView));
            Click("Click here");
            WaitFor(() => Device.CurrentActivity is GlobalNavigationView, "the tab shell");
            // Code 1 builds a new tab shell, so its home is a new view model.
            Assert.NotSame(home, Shown<HomeViewModel>());
            WaitForUnreadMessages("0");
        }

        [Fact]
        public void LinkCodesOpenTheirScreensWithTheParameterEachTakes()
        {
            // HoursAgo 3 + i (3 to 11 hours) keeps the list in the order of these codes. Code 2
            // goes last because it leaves the message screen.
            var codes = new[] { 3, 4, 5, 6, 7, 8, 10, 11, 2 };
            for (var i = 0; i < codes.Length; i++)
            {
                State.AddNotification(new Notification
                {
                    Email = SeededEmail, Title = "Link", Body = "Link code " + codes[i], HoursAgo = 3 + i, Category = "Promotions",
                    InternalScreenLink = codes[i].ToString()
                });
            }

            Home();
            OpenInbox();
            Click("Filter");
            Click("Promotions");
            ClickRow("Link code 3");
            OpenedMessage();
            Assert.Equal("Link code 3", Text(Resource.Id.messageTextView));
            FollowLink<PartnerPointsViewModel>();
            Click("Next");
            FollowLink<SubmitScriptViewModel>();
            Click("Next");
            FollowLink<YourScriptsViewModel>();
            Click("Next");
            FollowLink<ShopOnilneCategoryViewModel>();
            Click("Next");
            // Code 7 opens the store locator on all stores, not pharmacies only.
            var locator = FollowLink<StoreLocatorViewModel>();
            Assert.False(locator.FilterByPharmacy);
            Assert.False(locator.StoreResultsAll.IsSelectingPharmacy);
            Click("Next");
            var profile = FollowLink<RegisterMedicalProfileViewModel>();
            // Code 8 opens the medical profile with the "Script profile" heading on both it and
            // its first step.
            Assert.Equal(("Script profile", "Script profile"), (profile.Heading, profile.Step1ViewModel.Heading));
            Click("Next");
            FollowLink<ShoppingListsViewModel>();
            Click("Next");
            FollowLink<MyProfileViewModel>();

            // Code 2 opens the home on a new tab shell, on its ClubCard rewards.
            Click("Next");
            Assert.Equal("Link code 2", Text(Resource.Id.messageTextView));
            Click("Click here");
            WaitFor(() => Device.CurrentActivity is GlobalNavigationView, "the tab shell");
            Shown<MyClubCardRewardsViewModel>();
        }

        private HomeViewModel Home()
        {
            SignIn();
            var home = Shown<HomeViewModel>();
            // Waits until the app has read the history into its local store.
            WaitFor(() => Stored() != null, "the notification history");
            return home;
        }

        /// <summary>
        /// Taps Messages on the home and waits until the inbox has loaded: its busy indicator (a progress dialog, which
        /// the device does not list) is bound to the inbox's IsBusy, so the wait reads that.
        /// </summary>
        private void OpenInbox(bool loaded = true)
        {
            Click("Messages");
            var inbox = Shown<MessageInboxViewModel>();
            // When loaded is false, only the busy indicator below is waited on.
            WaitFor(() => !loaded || inbox.MessageList != null, "the inbox");
            WaitFor(() => !inbox.IsBusy, "the inbox to load");
        }

        private MessageInboxDetailViewModel OpenedMessage()
        {
            var message = Shown<MessageInboxDetailViewModel>();
            WaitFor(() => message.IsDataLoaded, "the message");
            return message;
        }

        /// <summary>Taps the open message's link, returns the screen it opens and goes back to the message.</summary>
        private T FollowLink<T>() where T : class, IMvxViewModel
        {
            var message = Shown<MessageInboxDetailViewModel>();
            Click("Click here");
            var opened = Shown<T>();
            // At most two Backs: the medical profile needs two to return to the message, the other
            // screens one.
            for (var i = 0; i < 2 && !(Device.CurrentActivity is MessageInboxDetailView); i++)
            {
                Device.Back(); // the medical profile's first step is on its back stack
            }

            // Going back reaches the same message instance, so Next keeps stepping from it.
            Assert.Same(message, Shown<MessageInboxDetailViewModel>());
            return opened;
        }

        private static MessageInboxViewHolder[] Rows()
        {
            return Device.CurrentActivity.FindViewById<RecyclerView>(Resource.Id.MessageInboxView)
                .LayoutItems().Cast<MessageInboxViewHolder>().ToArray();
        }

        private static string[] Bodies() => Rows().Select(r => r.MessageView.Text).ToArray();

        private static string Text(int id) => Device.CurrentActivity.FindViewById<Android.Widget.TextView>(id).Text;

        /// <summary>The shown view labelled so (text or content description), enabled or not.</summary>
        private static Android.Views.View Labelled(string label)
        {
            return Seen().Single(v => IsLabelled(v, label));
        }

        /// <summary>Waits until the local store holds the messages with these read flags (it saves asynchronously).</summary>
        private static void WaitForReadFlags(params bool[] read)
        {
            // Polls every 20 ms until the flags match or Timeout passes, then asserts so a failure
            // shows the flags last read.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!Stored().Select(m => m.MessageReadAt).SequenceEqual(read) && clock.Elapsed < Timeout)
            {
                System.Threading.Thread.Sleep(20);
            }

            Assert.Equal(read, Stored().Select(m => m.MessageReadAt));
        }

        private List<PushSubscription> Subscriptions()
        {
            lock (State.Sync)
            {
                return State.PushSubscriptions.ToList();
            }
        }

        /// <summary>
        /// The app's local store of messages for the signed-in contact, read on a pool thread: the read awaits the cache,
        /// which resumes on the caller's main thread, so blocking the main thread on it would wait forever.
        /// </summary>
        private static List<MessageListItem> Stored()
        {
            return Task.Run(() => PushNotificationTempDatabase.GetMessageListFromDatabase(SeededEmail)).GetAwaiter().GetResult();
        }
    }
}
