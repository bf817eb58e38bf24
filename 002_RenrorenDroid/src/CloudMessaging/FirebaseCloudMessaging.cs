/*
 * Receives Firebase Cloud Messaging callbacks and turns them into app state and tray
 * notifications. When a new registration token arrives, it is logged and then stored in two
 * places: the app's private shared preferences, together with the UTC refresh date, and the
 * cross-platform settings under "deviceToken". When a message arrives, the "title" and "body"
 * entries of its data payload are read and passed to SendNotificationToTray. That method builds a
 * notification which opens GlobalNavigationView when tapped. The static counter supplies both the
 * notification id and the pending-intent request code.
 */
using System;
using System.Linq;
using Android.App;
using Android.Content;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Util;
using Renroren.Droid.Views;
using FirebaseMessaging = Firebase.Messaging.FirebaseMessagingService;
using Firebase.Messaging;
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace Renroren.Droid.CloudMessaging
{
    [Service(Name = "za.co.ixdaveldigital.renroren.MyFirebaseMessagingService")]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class FirebaseCloudMessaging : FirebaseMessaging
    {
        // Starts at zero each time the process starts and is increased after each posted
        // notification, so notifications from one run get ids 0, 1, 2 and do not replace one
        // another.
        private static int count = 0;
        internal static readonly int NOTIFICATION_ID;

        const string TAG = "FirebaseMessagingService";

        public FirebaseCloudMessaging()
        {
        }

        public override void OnNewToken(string p0)
        {
            base.OnNewToken(p0);

            TrackToken(ApplicationContext, p0);
            // The token is stored a second time under "deviceToken" so that CrossSettings can read
            // it as well as the shared preferences written above.
            CrossSettings.Current.AddOrUpdateValue("deviceToken", p0);
        }

        static void TrackToken(Context context, string token)
        {
            // ToLongDateString keeps only the date, so two refreshes on the same UTC day record
            // the same value.
            string refreshDate = DateTime.UtcNow.ToLongDateString();

            Log.Debug(TAG, "FIREBASE_TOKEN: " + token);
            Log.Debug(TAG, "FIREBASE_TOKEN_REFRESH_DATE_UTC: " + refreshDate);

            ISharedPreferencesEditor sharedPreferencesEditor = context.GetSharedPreferences(context.PackageName, FileCreationMode.Private).Edit();
            sharedPreferencesEditor.PutString(DroidConstants.FIREBASE_TOKEN_KEY, token);
            sharedPreferencesEditor.PutString(DroidConstants.FIREBASE_TOKEN_REFRESH_DATE_KEY, refreshDate);
            // Apply updates both keys in memory together and writes them to disk in the
            // background.
            sharedPreferencesEditor.Apply();
        }

        /// <summary>
        /// Callback for received notifications
        /// </summary>
        /// <param name="remoteMessage">The message received from the device messaging service</param>
        public override void OnMessageReceived(RemoteMessage remoteMessage)
        {
            base.OnMessageReceived(remoteMessage);

            var messageTitle = string.Empty;
            var messageBody = string.Empty;

            // Only the data payload is read. Any key other than "title" or "body" is ignored, and
            // a missing key leaves an empty string.
            foreach (var data in remoteMessage.Data)
            {
                if (data.Key == "title")
                {
                    messageTitle = data.Value;
                }
                else if (data.Key == "body")
                {
                    messageBody = data.Value;
                }
            }

            SendNotificationToTray(messageBody, messageTitle);
        }

        /// <summary>
        ///    Notification w. action: https://developer.xamarin.com/recipes/android/messaging/fcm-firebase/push_notifications_with_firebase_cloud_messaging/
        /// </summary>
        private void SendNotificationToTray(string messageBody, string messageTitle)
        {
            var intent = new Intent(this, typeof(GlobalNavigationView));

            intent.AddFlags(ActivityFlags.ClearTop);

            // Using count as the request code keeps each notification's pending intent distinct,
            // and OneShot lets each one be used only once.
            PendingIntent pendingIntent = PendingIntent.GetActivity(this, count, intent, PendingIntentFlags.OneShot);

            var bigTextStyle = new NotificationCompat.BigTextStyle();
            bigTextStyle.BigText(messageBody);

            var defaultSoundUri = RingtoneManager.GetDefaultUri(RingtoneType.Notification);
            using (var notificationBuilder = new NotificationCompat.Builder(this, DroidConstants.FCMChannelID)
                .SetSmallIcon(Resource.Drawable.icon)
                .SetColor(ContextCompat.GetColor(this, Resource.Color.icons))
                .SetContentTitle(messageTitle)
                .SetContentText(messageBody)
                .SetAutoCancel(true)
                .SetSound(defaultSoundUri)
                .SetContentIntent(pendingIntent)
                .SetStyle(bigTextStyle))
            {
                var notificationManager = NotificationManagerCompat.From(this);

                notificationManager.Notify(count, notificationBuilder.Build());

                count++;
            }
        }
    }
}
