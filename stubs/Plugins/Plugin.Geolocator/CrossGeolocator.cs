// Stand-in for Plugin.Geolocator (CrossGeolocator): the location as a test sets it.
// Test hook: CurrentPosition is the fix GetPositionAsync returns (null = no fix, the default); PositionError, when set,
// is thrown instead (e.g. a GeolocationException or TaskCanceledException); GeolocationEnabled and GeolocationAvailable
// (default true) drive IsGeolocationEnabled/IsGeolocationAvailable. With location off, GetPositionAsync throws
// GeolocationException; with a cancelled token it is cancelled.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();

        public static Position CurrentPosition { get; set; }

        public static Exception PositionError { get; set; }

        public static bool GeolocationEnabled { get; set; } = true;

        public static bool GeolocationAvailable { get; set; } = true;

        private sealed class GeolocatorImplementation : IGeolocator
        {
            public double DesiredAccuracy { get; set; } = 50;

            public bool IsGeolocationEnabled => GeolocationEnabled;

            public bool IsGeolocationAvailable => GeolocationAvailable;

            public Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
            {
                if (token.HasValue && token.Value.IsCancellationRequested)
                {
                    return Task.FromCanceled<Position>(token.Value);
                }

                if (PositionError != null)
                {
                    return Task.FromException<Position>(PositionError);
                }

                if (!GeolocationEnabled)
                {
                    return Task.FromException<Position>(new GeolocationException("Location services are turned off."));
                }

                return Task.FromResult(CurrentPosition);
            }
        }
    }
}
