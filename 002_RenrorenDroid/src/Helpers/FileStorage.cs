/*
 * Reads a whole file from a path into a byte array.
 */
using System.IO;
using Renroren.Enumerations;
using Renroren.Interfaces;

namespace Renroren.Droid.Helpers
{
    public class FileStorage : IFileStorage
    {
        public byte[] GetBase64ImageByteArrayFromFilePath(string path)
        {
            var bytes = new byte[] { };
            using (var inputStream = new StreamReader(path))
            {
                using (var memoryStream = new MemoryStream())
                {
                    // The raw bytes of the underlying stream are copied without any text decoding,
                    // so binary files come back unchanged.
                    inputStream.BaseStream.CopyTo(memoryStream);
                    bytes = memoryStream.ToArray();
                }
            }

            return bytes;
        }
    }
}
