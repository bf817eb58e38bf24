// Stand-in for Google Play services Analytics (Android.Gms.Analytics): a tracker records the hits the app builds
// (Tracker.Hits, with the measurement-protocol keys) and sends nothing.
using System.Collections.Generic;
using Android.Content;

namespace Android.Gms.Analytics
{
    public class GoogleAnalytics : Java.Lang.Object
    {
        private static GoogleAnalytics _instance;

        private GoogleAnalytics()
        {
        }

        public static GoogleAnalytics GetInstance(Context context)
        {
            return _instance ??= new GoogleAnalytics();
        }

        public Tracker NewTracker(string trackingId) => new Tracker(trackingId);
    }

    public class Tracker : Java.Lang.Object
    {
        private readonly List<IDictionary<string, string>> _hits = new List<IDictionary<string, string>>();

        internal Tracker(string trackingId)
        {
            TrackingId = trackingId;
        }

        public string TrackingId { get; }

        public string ScreenName { get; private set; }

        public IReadOnlyList<IDictionary<string, string>> Hits
        {
            get
            {
                lock (_hits)
                {
                    return _hits.ToArray();
                }
            }
        }

        public void SetScreenName(string screenName) => ScreenName = screenName;

        public void Send(IDictionary<string, string> parameters)
        {
            // Only the screen name is merged into the hit here. The real tracker also adds its own
            // fields, such as its tracking ID and client ID, and dispatches the hit over the
            // network.
            var hit = new Dictionary<string, string>(parameters);
            if (ScreenName != null && !hit.ContainsKey("&cd"))
            {
                hit["&cd"] = ScreenName;
            }

            lock (_hits)
            {
                _hits.Add(hit);
            }
        }
    }

    public static class HitBuilders
    {
        public abstract class HitBuilder<T> : Java.Lang.Object where T : HitBuilder<T>
        {
            private readonly Dictionary<string, string> _parameters = new Dictionary<string, string>();

            protected HitBuilder(string hitType)
            {
                _parameters["&t"] = hitType;
            }

            public T SetCustomDimension(int index, string dimension) => Set("&cd" + index, dimension);

            public IDictionary<string, string> Build() => new Dictionary<string, string>(_parameters);

            protected T Set(string key, string value)
            {
                if (value == null)
                {
                    _parameters.Remove(key);
                }
                else
                {
                    _parameters[key] = value;
                }

                return (T)this;
            }
        }

        public class ScreenViewBuilder : HitBuilder<ScreenViewBuilder>
        {
            public ScreenViewBuilder() : base("screenview")
            {
            }
        }

        public class EventBuilder : HitBuilder<EventBuilder>
        {
            public EventBuilder() : base("event")
            {
            }

            public EventBuilder SetCategory(string category) => Set("&ec", category);

            public EventBuilder SetAction(string action) => Set("&ea", action);
        }
    }
}

namespace Android.Gms.Common
{
    // The app imports this namespace without using a type from it.
    internal static class NamespaceMarker
    {
    }
}
