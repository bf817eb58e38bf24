// Stand-in for Plugin.Media (Plugin.Media.Abstractions.StoreCameraMediaOptions): how to take and store a camera photo.
namespace Plugin.Media.Abstractions
{
    public class StoreCameraMediaOptions
    {
        public CameraDevice DefaultCamera { get; set; }

        public PhotoSize PhotoSize { get; set; }

        public int CompressionQuality { get; set; }

        public int CustomPhotoSize { get; set; }

        public string Directory { get; set; }

        public string Name { get; set; }
    }
}
