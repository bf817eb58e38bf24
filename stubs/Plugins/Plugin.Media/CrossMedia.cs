// Stand-in for Plugin.Media (CrossMedia): camera and gallery as a test sets them up.
// Test hook: CameraPhotoPath is the file the camera returns and GalleryPhotoPath the file picked from the gallery
// (null = the user cancelled, the default); CameraAvailable (default true) drives IsCameraAvailable and
// IsTakePhotoSupported. TakePhotoAsync without a camera throws NotSupportedException.
using System;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new MediaImplementation();

        public static string CameraPhotoPath { get; set; }

        public static string GalleryPhotoPath { get; set; }

        public static bool CameraAvailable { get; set; } = true;

        private sealed class MediaImplementation : IMedia
        {
            public bool IsCameraAvailable => CameraAvailable;

            public bool IsTakePhotoSupported => CameraAvailable;

            public Task<bool> Initialize()
            {
                return Task.FromResult(true);
            }

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options)
            {
                if (!CameraAvailable)
                {
                    throw new NotSupportedException("No camera available.");
                }

                var path = CameraPhotoPath;
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }

            public Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null)
            {
                var path = GalleryPhotoPath;
                return Task.FromResult(path == null ? null : new MediaFile(path));
            }
        }
    }
}
