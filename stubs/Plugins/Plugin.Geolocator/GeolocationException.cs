// Stand-in for Plugin.Geolocator (Plugin.Geolocator.Abstractions.GeolocationException): location could not be had.
using System;

namespace Plugin.Geolocator.Abstractions
{
    public class GeolocationException : Exception
    {
        public GeolocationException(string message)
            : base(message)
        {
        }
    }
}
