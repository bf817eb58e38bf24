// Stand-in for the retailer's REST API: the ClubCard barcode image (Code 128, PNG) the API returns base64-encoded.
using System;
using System.IO;
using System.IO.Compression;
using System.Text;
using ZXing;
using ZXing.OneD;

namespace RenrorenApi
{
    public static class Barcode
    {
        private static readonly uint[] CrcTable = BuildCrcTable();

        public static string Base64Png(string content)
        {
            var matrix = new Code128Writer().encode(content, BarcodeFormat.CODE_128, 400, 120);
            return Convert.ToBase64String(Png(matrix.Width, matrix.Height, (x, y) => matrix[x, y]));
        }

        /// <summary>
        /// An 8-bit greyscale PNG: black where dark(x, y), white elsewhere.
        /// </summary>
        internal static byte[] Png(int width, int height, Func<int, int, bool> dark)
        {
            var raw = new byte[(width + 1) * height];
            for (var y = 0; y < height; y++)
            {
                var row = y * (width + 1);
                raw[row] = 0;
                for (var x = 0; x < width; x++)
                {
                    raw[row + 1 + x] = dark(x, y) ? (byte)0 : (byte)255;
                }
            }

            byte[] compressed;
            using (var buffer = new MemoryStream())
            {
                using (var zlib = new ZLibStream(buffer, CompressionLevel.Optimal, true))
                {
                    zlib.Write(raw, 0, raw.Length);
                }

                compressed = buffer.ToArray();
            }

            using (var png = new MemoryStream())
            {
                png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);

                var header = new byte[13];
                WriteInt(header, 0, width);
                WriteInt(header, 4, height);
                header[8] = 8;
                header[9] = 0;
                WriteChunk(png, "IHDR", header);
                WriteChunk(png, "IDAT", compressed);
                WriteChunk(png, "IEND", Array.Empty<byte>());

                return png.ToArray();
            }
        }

        private static void WriteChunk(Stream stream, string type, byte[] data)
        {
            var length = new byte[4];
            WriteInt(length, 0, data.Length);
            stream.Write(length, 0, 4);

            var typeBytes = Encoding.ASCII.GetBytes(type);
            stream.Write(typeBytes, 0, 4);
            stream.Write(data, 0, data.Length);

            var crc = 0xFFFFFFFFu;
            foreach (var b in typeBytes)
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            foreach (var b in data)
            {
                crc = CrcTable[(crc ^ b) & 0xFF] ^ (crc >> 8);
            }

            var crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)(crc ^ 0xFFFFFFFFu));
            stream.Write(crcBytes, 0, 4);
        }

        private static void WriteInt(byte[] buffer, int offset, int value)
        {
            buffer[offset] = (byte)(value >> 24);
            buffer[offset + 1] = (byte)(value >> 16);
            buffer[offset + 2] = (byte)(value >> 8);
            buffer[offset + 3] = (byte)value;
        }

        private static uint[] BuildCrcTable()
        {
            var table = new uint[256];
            for (uint n = 0; n < 256; n++)
            {
                var c = n;
                for (var k = 0; k < 8; k++)
                {
                    c = (c & 1) != 0 ? 0xEDB88320u ^ (c >> 1) : c >> 1;
                }

                table[n] = c;
            }

            return table;
        }
    }
}
