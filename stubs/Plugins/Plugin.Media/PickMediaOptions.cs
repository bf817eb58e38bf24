// Stand-in for Plugin.Media (Plugin.Media.Abstractions.PickMediaOptions): how to return a photo picked from the gallery.
namespace Plugin.Media.Abstractions
{
    public class PickMediaOptions
    {
        public PhotoSize PhotoSize { get; set; }
    }
}
