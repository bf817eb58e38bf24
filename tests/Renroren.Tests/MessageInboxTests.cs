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
    public class MessageInboxTests : AppTest
    {
        [Fact]
        public void FirebasesTokenSubscribesThePhoneAndASentNotificationReachesTheTrayTheHomeAndTheInbox()
        {
            var home = Home();

            WaitFor(() => Settings.PushSubscriptionIdiOS != null, "the push subscription");
            var subscription = Subscriptions().Single();
            Assert.Equal((SeededEmail, CrossSettings.Current.GetValueOrDefault("deviceToken", null), true),
                (subscription.Email, subscription.PushToken, subscription.Active));
            Assert.Equal((subscription.PnsId, subscription.DeviceId), (Settings.PushSubscriptionIdiOS, Settings.PushDeviceIdiOS));
            OpenInbox(home);

            var sent = new HttpClient().PostAsync(Api.Address() + "/test/notifications", new StringContent(
                "{\"email\":\"" + SeededEmail + "\",\"title\":\"Flu season\",\"body\":\"Flu shots at all clinics.\",\"category\":\"Pharmacy\"}",
                Encoding.UTF8, "application/json")).GetAwaiter().GetResult();
            Assert.True(sent.IsSuccessStatusCode);

            WaitFor(() => Device.Notifications.Count == 1, "the notification");
            var notification = Device.Notifications.Single();
            Assert.Equal(("Flu season", "Flu shots at all clinics.", "Flu shots at all clinics.", true),
                (notification.Title, notification.Text, notification.BigText, notification.AutoCancel));
            notification.ContentIntent.Send();
            WaitFor(() => Device.CurrentActivity is GlobalNavigationView, "the tab shell the notification opens");
            Assert.DoesNotContain(Device.Activities, a => a is MessageInboxView);
            home = Shown<HomeViewModel>();
            Refresh(home);
            WaitFor(() => home.MessageCount == 4, "four unread messages");
            Assert.Equal("Flu season", OpenInbox(home).MessageList.First().Title);
        }

        [Fact]
        public void ASubscriptionTheServerRefusesFailsQuietlyAndIsMadeOnTheNextRefresh()
        {
            State.Settings.PushProjectUuid = "another project";
            var home = Home();
            Assert.Equal(3, home.MessageCount);
            Assert.Empty(Subscriptions());
            Assert.Null(Settings.PushSubscriptionIdiOS);
            Assert.Empty(Navigated.OfType<ErrorViewModel>());

            State.Settings.PushProjectUuid = "YOUR_PUSH_PROJECT_UUID";
            Refresh(home);
            WaitFor(() => Settings.PushSubscriptionIdiOS != null, "the push subscription");
            Assert.Equal(CrossSettings.Current.GetValueOrDefault("deviceToken", null), Subscriptions().Single().PushToken);
        }

        [Fact]
        public void UnreadCountMergesTheHistoryIntoTheLocalStore()
        {
            State.AddNotification(new Notification { Email = SeededEmail, Title = "Old news", Body = "Too old.", HoursAgo = 16 * 24, Category = "General" });
            State.AddNotification(new Notification { Email = "sipho@example.com", Title = "For Sipho", Body = "Not yours.", HoursAgo = 1 });
            var home = Home();
            Assert.Equal(new[] { "Pharmacy", "Deals", "ClubCard" }, Stored().Select(m => m.CategoryTitle));

            State.AddNotification(new Notification { Email = SeededEmail, Title = "Flu season", Body = "Flu shots at all clinics.", HoursAgo = 1, Category = "Pharmacy" });
            Refresh(home);

            WaitFor(() => home.MessageCount == 4, "four unread messages");
            Assert.Equal(new[] { "Your script is ready", "New Deals 4U", "Double points weekend", "Flu season" }, Stored().Select(m => m.Title));
            Assert.All(Stored(), m => Assert.False(m.MessageReadAt));
        }

        [Fact]
        public void InboxListsMessagesNewestFirstAndFiltersThemByCategory()
        {
            State.AddNotification(new Notification { Email = SeededEmail, Title = "Cashback", Body = "Your cashback is ready.", HoursAgo = 30, Category = "ClubCard" });
            var inbox = OpenInbox(Home());

            Assert.Equal(new[] { "Your script is ready", "New Deals 4U", "Cashback", "Double points weekend" }, inbox.MessageList.Select(m => m.Title));
            var rows = Rows();
            Assert.Equal(new[] { "Pharmacy", "General", "ClubCard", "ClubCard" }, rows.Select(r => r.MessageCategoryName.Text));
            Assert.Equal("Your repeat at Renroren Sea Point is ready for collection.", rows[0].MessageView.Text);

            Tap(Resource.Id.filterNotificationClubcard);
            Assert.Equal(new[] { "Cashback", "Double points weekend" }, inbox.MessageList.Select(m => m.Title));
            Assert.Equal("ClubCard", Device.CurrentActivity.FindViewById<RenrorenTextView>(Resource.Id.categoryTextView).Text);
            Tap(Resource.Id.filterNotificationPromotions);
            Assert.Empty(inbox.MessageList);
            Tap(Resource.Id.filterNotificationAll);
            Assert.Equal(4, inbox.MessageList.Count);
        }

        [Fact]
        public void EmptyInboxSaysThereAreNoMessages()
        {
            lock (State.Sync)
            {
                State.Notifications.Clear();
            }

            var home = Home();
            Assert.Equal(0, home.MessageCount);
            var inbox = OpenInbox(home, loaded: false);

            Assert.Null(inbox.MessageList);
            Assert.Equal("There are currently no new messages in your inbox", Rows().Single().MessageView.Text);
        }

        [Fact]
        public void OpeningAMessageMarksItReadAndItsLinkOpensTheWebPage()
        {
            var home = Home();
            Assert.Equal(3, home.MessageCount);
            var inbox = OpenInbox(home);

            Rows()[1].ItemView.PerformClick();
            var message = OpenedMessage();
            Assert.Equal(1, message.MessageId);
            Assert.Equal("Three new app-only deals are waiting for you.", Text(Resource.Id.messageTextView));
            Assert.Equal("General", Text(Resource.Id.nameMESSAGETextView));
            Assert.True(message.MessageList[1].MessageReadAt);
            Assert.Equal(new[] { false, true, false }, Stored().Select(m => m.MessageReadAt));

            Assert.Equal("Click here", Text(Resource.Id.message_title));
            Device.CurrentActivity.FindViewById<RenrorenUnderlinedTextView>(Resource.Id.message_title).PerformClick();
            Assert.Equal("https://retailer.example/promotions", Shown<ShopOnlineViewModel>().WebsiteUrl);

            Device.Back();
            Device.Back();
            Assert.Same(inbox, Shown<MessageInboxViewModel>());
            Device.Back();
            Assert.Same(home, Shown<HomeViewModel>());
            WaitFor(() => home.MessageCount == 2, "the unread count to drop");
        }

        [Fact]
        public void LinkCodesOpenTheirScreensWithTheParameterEachTakes()
        {
            var inbox = OpenInbox(Home());
            Tap(Resource.Id.filterNotificationPharmacy);
            Rows()[0].ItemView.PerformClick();
            var message = OpenedMessage();
            Assert.Equal(("Pharmacy", 0, "Your script is ready"), (message.CategoryTitle, message.MessageId, message.MessageList[0].Title));

            // The message's own link (code 5), as the view follows it.
            Device.CurrentActivity.FindViewById<RenrorenUnderlinedTextView>(Resource.Id.message_title).PerformClick();
            Shown<YourScriptsViewModel>();
            Device.Back();

            FollowLink<PartnerPointsViewModel>(message, 3);
            FollowLink<SubmitScriptViewModel>(message, 4);
            FollowLink<ShopOnilneCategoryViewModel>(message, 6);
            var locator = FollowLink<StoreLocatorViewModel>(message, 7);
            Assert.False(locator.FilterByPharmacy);
            Assert.False(locator.StoreResultsAll.IsSelectingPharmacy);
            var profile = FollowLink<RegisterMedicalProfileViewModel>(message, 8);
            Assert.Equal(("Script profile", "Script profile"), (profile.Heading, profile.Step1ViewModel.Heading));
            FollowLink<ShoppingListsViewModel>(message, 10);
            FollowLink<MyProfileViewModel>(message, 11);

            var navigations = Navigated.Count;
            Tap(message.ClickableLinkCommand, new InboxMessageLinkItem { AppInternalLinkCode = 2 });
            Tap(message.ClickableLinkCommand, new InboxMessageLinkItem { AppInternalLinkCode = 9 });
            Assert.Equal(navigations, Navigated.Count);

            // Code 1 opens the home, on a new tab shell.
            Tap(message.ClickableLinkCommand, new InboxMessageLinkItem { AppInternalLinkCode = 1 });
            WaitFor(() => Device.CurrentActivity is GlobalNavigationView, "the tab shell");
            Shown<HomeViewModel>();
        }

        private HomeViewModel Home()
        {
            SignIn();
            var home = Shown<HomeViewModel>();
            WaitFor(() => Stored() != null, "the notification history");
            return home;
        }

        private static void Refresh(HomeViewModel home)
        {
            Tap(home.ScrollToRefreshCommand);
            WaitFor(() => !home.ShowScrollToRefresh, "the home to refresh");
        }

        private MessageInboxViewModel OpenInbox(HomeViewModel home, bool loaded = true)
        {
            Tap(home.MessageInboxCommand);
            var inbox = Shown<MessageInboxViewModel>();
            WaitFor(() => !loaded || inbox.MessageList != null, "the inbox");
            WaitFor(() => !inbox.IsBusy, "the inbox to load");
            return inbox;
        }

        private MessageInboxDetailViewModel OpenedMessage()
        {
            var message = Shown<MessageInboxDetailViewModel>();
            WaitFor(() => message.IsDataLoaded, "the message");
            return message;
        }

        private T FollowLink<T>(MessageInboxDetailViewModel message, int code) where T : class, IMvxViewModel
        {
            Tap(message.ClickableLinkCommand, new InboxMessageLinkItem { AppInternalLinkCode = code });
            var opened = Shown<T>();
            for (var i = 0; i < 2 && !(Device.CurrentActivity is MessageInboxDetailView); i++)
            {
                Device.Back(); // the medical profile's first step is on its back stack
            }

            Assert.Same(message, Shown<MessageInboxDetailViewModel>());
            return opened;
        }

        private static MessageInboxViewHolder[] Rows()
        {
            return Device.CurrentActivity.FindViewById<RecyclerView>(Resource.Id.MessageInboxView)
                .LayoutItems().Cast<MessageInboxViewHolder>().ToArray();
        }

        private static void Tap(int id) => Device.CurrentActivity.FindViewById<Android.Views.View>(id).PerformClick();

        private static string Text(int id) => Device.CurrentActivity.FindViewById<Android.Widget.TextView>(id).Text;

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
