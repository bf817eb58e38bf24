// Stand-in for Plugin.Geolocator (Plugin.Geolocator.Abstractions.Position): a latitude/longitude fix.
namespace Plugin.Geolocator.Abstractions
{
    /// <summary>
    /// Plugin.Geolocator's Position also carries accuracy, altitude, heading, speed and a
    /// timestamp; this stub holds only latitude and longitude.
    /// </summary>
    public class Position
    {
        public Position()
        {
        }

        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }
    }
}
