// Stand-in for the Facebook SDK (Xamarin.Facebook.AppEvents.AppEventsLogger): remembers that the app was
// activated and sends nothing.
using Android.App;

namespace Xamarin.Facebook.AppEvents
{
    public class AppEventsLogger : Java.Lang.Object
    {
        public static Application ActivatedApplication { get; private set; }

        public static void ActivateApp(Application application)
        {
            ActivatedApplication = application;
        }
    }
}

namespace Xamarin.Facebook.Share.Model
{
    // The app imports this namespace without using a type from it.
    internal static class NamespaceMarker
    {
    }
}
