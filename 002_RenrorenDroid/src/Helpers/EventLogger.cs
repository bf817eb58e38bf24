/*
 * Sends screen-view and event hits to the analytics Tracker held by the MainApplication, which is
 * reached through the current top activity resolved from the MvvmCross IoC container. Both
 * tracking methods read a device token from the package-named private shared preferences under
 * "FIREBASE_TOKEN" and attach it, with the caller's id, as custom dimensions 2 and 3.
 * TrackPageView also stores the id under "HYBRIS_ID" when it differs from the stored value, and
 * copies the token into cross-platform settings. Without a top activity, a MainApplication or a
 * tracker, no hit is sent.
 */
using System;
using Android.Content;
using Android.Gms.Analytics;
using Renroren.Interfaces;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Plugin.Settings;

namespace Renroren.Droid.Helpers
{
    public class EventLogger : IEventLogger
    {
        /// <summary>
        /// Any exception thrown while resolving, reading preferences or sending is caught and
        /// dropped, so a page view never throws to the caller.
        /// </summary>
        public void TrackPageView(string pageName, string hybrisId)
        {
            try
            {
                var currentActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity;

                // Get the MainApplication and the GoogleAnalyticsTracker within, whence this method was called
                if (currentActivity?.Application is MainApplication mainApplication)
                {
                    Tracker tracker = mainApplication.GoogleAnalyticsTracker;
                    if (tracker != null)
                    {
                        tracker?.SetScreenName(pageName);
                        var deviceToken = mainApplication.GetSharedPreferences(mainApplication.PackageName, FileCreationMode.Private).GetString("FIREBASE_TOKEN", null);
                        var hybrisIdStorage = mainApplication.GetSharedPreferences(mainApplication.PackageName, FileCreationMode.Private).GetString("HYBRIS_ID", null);
                        // The id is written only when it changes: a stored "A" with a new "B"
                        // writes "B", while "A" again skips the write; a null id against a missing
                        // entry also compares equal and skips.
                        if (hybrisId != hybrisIdStorage)
                        {
                            // The activity's package name is the application's, so this edits the
                            // same preferences file read just above.
                            ISharedPreferences setting = currentActivity.GetSharedPreferences(currentActivity.PackageName,
                                FileCreationMode.Private);
                            ISharedPreferencesEditor editor = setting.Edit();
                            editor.PutString("HYBRIS_ID", hybrisId);
                            // Apply updates the in-memory preferences at once and writes to disk
                            // in the background.
                            editor.Apply();
                        }

                        using (HitBuilders.ScreenViewBuilder screenViewBuilder = new HitBuilders.ScreenViewBuilder())
                        {
                            screenViewBuilder.SetCustomDimension(2, hybrisId);
                            screenViewBuilder.SetCustomDimension(3, deviceToken);
                            tracker?.Send(screenViewBuilder.Build());
                        }

                        // The token, possibly null, is copied into cross-platform settings under
                        // the key "deviceToken".
                        CrossSettings.Current.AddOrUpdateValue("deviceToken", deviceToken);
                    }                    
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike TrackPageView, this has no try/catch, so exceptions from resolving or sending
        /// reach the caller; a missing MainApplication or tracker just returns.
        /// </summary>
        public void TrackEvent(string eventName, string hybrisId)
        {
            // Get the MainApplication and the GoogleAnalyticsTracker within, whence this method was called
            var currentActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity;
            var mainApplication = currentActivity?.Application as MainApplication;
            if (mainApplication == null)
            {
                return;
            }
            Tracker tracker = mainApplication.GoogleAnalyticsTracker;
            if (tracker == null)
            {
                return;
            }
            var deviceToken = mainApplication.GetSharedPreferences(mainApplication.PackageName, FileCreationMode.Private).GetString("FIREBASE_TOKEN", null);
            using (HitBuilders.EventBuilder eventBuilder = new HitBuilders.EventBuilder())
            {
                eventBuilder.SetCustomDimension(2, hybrisId);
                eventBuilder.SetCustomDimension(3, deviceToken);
                // The category is always "Events" and the action is eventName, alongside the same
                // two custom dimensions a page view carries.
                HitBuilders.EventBuilder eventAction = eventBuilder.SetCategory("Events").SetAction(eventName);

                tracker.Send(eventAction.Build());
            }
        }
        
        /// <summary>
        /// Resolves the top activity the same way as the other methods and returns when there is
        /// none.
        /// </summary>
        public void TrackException(string exceptionType, string exceptionLocation, string hybrisId)
        {
            var currentActivity = Mvx.IoCProvider.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity;
            if (currentActivity == null)
            {
                return;
            }

            _ = currentActivity.Application;
        }
    }
}
