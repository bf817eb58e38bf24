// Stand-in for Plugin.Media (Plugin.Media.Abstractions.IMedia): camera and photo gallery.
using System.Threading.Tasks;

namespace Plugin.Media.Abstractions
{
    /// <summary>
    /// Plugin.Media's real interface also covers video and photo-pick support flags; this stub
    /// handles single photos only.
    /// </summary>
    public interface IMedia
    {
        bool IsCameraAvailable { get; }

        bool IsTakePhotoSupported { get; }

        Task<bool> Initialize();

        Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options);

        Task<MediaFile> PickPhotoAsync(PickMediaOptions options = null);
    }
}
