// Stand-in for Plugin.Media (Plugin.Media.Abstractions.MediaFile): a photo file on the device; GetStream opens it
// for reading. After Dispose, GetStream throws ObjectDisposedException.
using System;
using System.IO;

namespace Plugin.Media.Abstractions
{
    public sealed class MediaFile : IDisposable
    {
        private bool _disposed;

        public MediaFile(string path)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
        }

        public string Path { get; }

        public Stream GetStream()
        {
            if (_disposed)
            {
                throw new ObjectDisposedException(nameof(MediaFile));
            }

            return File.OpenRead(Path);
        }

        public void Dispose()
        {
            _disposed = true;
        }
    }
}
