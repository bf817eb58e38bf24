// Stand-in for Plugin.Media (Plugin.Media.Abstractions): the camera and photo size the app asks for.
namespace Plugin.Media.Abstractions
{
    public enum CameraDevice
    {
        Rear,
        Front,
    }

    public enum PhotoSize
    {
        Small,
        Medium,
        Large,
        Full,
        Custom,
    }
}
