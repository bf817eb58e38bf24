/*
 * Application-wide startup for the app. OnCreate activates Facebook app events, registers this
 * object for activity lifecycle callbacks, creates the notification channel and starts Crashlytics
 * with managed-exception reporting. The created, started and resumed callbacks keep
 * CrossCurrentActivity pointing at the activity most recently entering the foreground, so plugins
 * that need an activity can find one. OnTerminate unregisters the callbacks. The analytics tracker
 * is built on first access and cached for later calls.
 */
using System;
using Android.App;
using Android.Runtime;
using MvvmCross.Droid.Support.V7.AppCompat;
using Plugin.CurrentActivity;
using Android.Gms.Analytics;
using Android.OS;
using Fabric;
using FB = Xamarin.Facebook;
using Application = Android.App.Application;

namespace Renroren.Droid
{
    [global::Android.App.ApplicationAttribute(Debuggable = false)]
    public class MainApplication : MvxAppCompatApplication<Setup, App>, Application.IActivityLifecycleCallbacks
    {
        /// <summary>
        /// Stays null until GoogleAnalyticsTracker is first read; after that the same tracker is
        /// returned every time.
        /// </summary>
        Tracker _googleAnalyticsTracker;

        /// <summary>
        /// Gets Google Analytics tracker
        /// </summary>
        public Tracker GoogleAnalyticsTracker
        {
            get
            {
                if (_googleAnalyticsTracker == null)
                {
                    GoogleAnalytics analytics = GoogleAnalytics.GetInstance(this);
                    _googleAnalyticsTracker = analytics.NewTracker("UA-XXXXXXX-XX");
                }

                return _googleAnalyticsTracker;
            }
        }

        /// <summary>
        /// The handle-based constructor lets the Xamarin runtime wrap an application object that
        /// Java has already created.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer) : base(handle, transer)
        {}

        public MainApplication()
        {}

        public override void OnCreate()
        {
            base.OnCreate();

            FB.AppEvents.AppEventsLogger.ActivateApp(this);

            RegisterActivityLifecycleCallbacks(this);

            CreateChannelForNotification();

            Fabric.Fabric.With(this, new Crashlytics.Crashlytics());
            Crashlytics.Crashlytics.HandleManagedExceptions(true);
        }

        public override void OnTerminate()
        {
            base.OnTerminate();

            UnregisterActivityLifecycleCallbacks(this);
        }

        /// <summary>
        /// The callbacks that do work all set the current activity, so the latest activity created,
        /// started or resumed wins; the others are empty but required by the interface.
        /// </summary>
        public void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityDestroyed(Activity activity)
        {
        }

        public void OnActivityPaused(Activity activity)
        {
        }

        public void OnActivityResumed(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
        }

        public void OnActivityStarted(Activity activity)
        {
            CrossCurrentActivity.Current.Activity = activity;
        }

        public void OnActivityStopped(Activity activity)
        {
        }

        public void CreateChannelForNotification()
        {
            // Notification channels exist only from API 26, so older devices skip this step and
            // post without a channel.
            if ((int)Build.VERSION.SdkInt < 26)
                return;
            NotificationChannel notificationChannel = new NotificationChannel("Renroren_Notification_Channel_ID", "Renroren Notification", NotificationImportance.Default)
            {
                Description = "Channel to send notification for Renroren App"
            };
            NotificationManager notificationManager = (NotificationManager)Application.Context.GetSystemService(Android.Content.Context.NotificationService);
            notificationManager.CreateNotificationChannel(notificationChannel);
        }
    }
}
