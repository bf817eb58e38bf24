// Stand-in for Plugin.Geolocator (Plugin.Geolocator.Abstractions.IGeolocator): the device's location.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Plugin.Geolocator's real interface also has position listening, last-known location and
    /// address lookup; this stub has none of them.
    /// </summary>
    public interface IGeolocator
    {
        double DesiredAccuracy { get; set; }

        bool IsGeolocationEnabled { get; }

        bool IsGeolocationAvailable { get; }

        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }
}
