using MvvmCross.ViewModels;
using Renroren.Models;

namespace Renroren.PresentationHints
{
    /// <summary>
    /// Asks the platform to show a place in the maps app.
    /// </summary>
    public class MapPresentationHint : MvxPresentationHint
    {
        /// <summary>
        /// Both values are fixed at construction; the platform presenter reads them to open the
        /// maps app.
        /// </summary>
        public MapPresentationHint(GeoPoint geoPoint, string label)
        {
            GeoPoint = geoPoint;
            Label = label;
        }

        public GeoPoint GeoPoint { get; }

        /// <summary>
        /// The name of the place, shown on the pin.
        /// </summary>
        public string Label { get; }
    }
}
