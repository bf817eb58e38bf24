namespace Renroren.Interfaces
{
    /// <summary>
    /// Access to files on the device (e.g. a script photo taken with the camera).
    /// The platform registers the implementation.
    /// </summary>
    public interface IFileStorage
    {
        /// <summary>
        /// Reads the whole file at <paramref name="path"/>; the bytes are sent base64 encoded.
        /// </summary>
        byte[] GetBase64ImageByteArrayFromFilePath(string path);
    }
}
