/*
 * Plain longitude and latitude pair in doubles, without JSON attributes.
 */
namespace Renroren.Models
{
    public class GeoPoint
    {
        public double Longitude { get; set; }

        public double Latitude { get; set; }
    }
}
