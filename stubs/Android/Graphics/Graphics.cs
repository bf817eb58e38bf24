// Stand-in for Mono.Android (Android.Graphics): colours, geometry, typefaces and bitmaps as values. Nothing is drawn:
// a Bitmap keeps the encoded image bytes it was decoded from (BitmapFactory answers null for bytes that are not a
// PNG, JPEG, GIF, WebP or BMP image, as Android does) and Compress writes them back.
using System;
using System.Globalization;
using System.IO;
using Android.Content.Res;

namespace Android.Graphics
{
    public struct Color : IEquatable<Color>
    {
        public Color(int r, int g, int b) : this(r, g, b, 255)
        {
        }

        public Color(int r, int g, int b, int a)
        {
            R = (byte)r;
            G = (byte)g;
            B = (byte)b;
            A = (byte)a;
        }

        public Color(int argb) : this((argb >> 16) & 0xff, (argb >> 8) & 0xff, argb & 0xff, (argb >> 24) & 0xff)
        {
        }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public byte A { get; set; }

        public static Color Black => new Color(0, 0, 0);

        public static Color White => new Color(255, 255, 255);

        public static Color Transparent => new Color(0, 0, 0, 0);

        public static Color LightGray => new Color(211, 211, 211);

        public static Color Gray => new Color(128, 128, 128);

        public static Color Red => new Color(255, 0, 0);

        // "#RRGGBB" or "#AARRGGBB"; anything else is an error, as on Android.
        public static Color ParseColor(string colorString)
        {
            // Only hex forms are accepted here; Android's parseColor also takes colour names such
            // as "red" or "gray".
            if (colorString == null || colorString.Length < 7 || colorString[0] != '#'
                || !uint.TryParse(colorString.Substring(1), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var value))
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }

            if (colorString.Length == 7)
            {
                value |= 0xff000000;
            }
            else if (colorString.Length != 9)
            {
                throw new ArgumentException("Unknown color: " + colorString);
            }

            return new Color(unchecked((int)value));
        }

        public int ToArgb() => (A << 24) | (R << 16) | (G << 8) | B;

        public bool Equals(Color other) => ToArgb() == other.ToArgb();

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => ToArgb();

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);

        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";
    }

    public class Point : Java.Lang.Object
    {
        public Point()
        {
        }

        public Point(int x, int y)
        {
            X = x;
            Y = y;
        }

        public int X { get; set; }

        public int Y { get; set; }
    }

    public class Rect : Java.Lang.Object
    {
        public Rect()
        {
        }

        public Rect(int left, int top, int right, int bottom)
        {
            Set(left, top, right, bottom);
        }

        public int Left { get; set; }

        public int Top { get; set; }

        public int Right { get; set; }

        public int Bottom { get; set; }

        public int Width() => Right - Left;

        public int Height() => Bottom - Top;

        public void Set(int left, int top, int right, int bottom)
        {
            Left = left;
            Top = top;
            Right = right;
            Bottom = bottom;
        }
    }

    [Flags]
    public enum PaintFlags
    {
        AntiAlias = 1,
        UnderlineText = 8,
        StrikeThruText = 16,
    }

    public class Paint : Java.Lang.Object
    {
        public Paint()
        {
        }

        public Paint(PaintFlags flags)
        {
            Flags = flags;
        }

        public PaintFlags Flags { get; set; }

        public Color Color { get; set; } = Color.Black;

        public float StrokeWidth { get; set; }

        public float TextSize { get; set; } = 14f;

        public bool AntiAlias { get; set; }

        public Typeface Typeface { get; set; }

        /// <summary>
        /// The style is discarded in this stub; Android keeps it on the paint and uses it when
        /// drawing.
        /// </summary>
        public void SetStyle(Style style)
        {
        }

        // No font metrics here: a glyph is taken to be 0.6 em wide and 0.7 em tall above the baseline.
        public void GetTextBounds(string text, int start, int end, Rect bounds)
        {
            bounds.Set(0, -(int)(TextSize * 0.7f), (int)(TextSize * 0.6f * (end - start)), 0);
        }

        public enum Style
        {
            Fill = 0,
            Stroke = 1,
            FillAndStroke = 2,
        }
    }

    public class Canvas : Java.Lang.Object
    {
        public Canvas()
        {
        }

        public Canvas(Bitmap bitmap)
        {
            Width = bitmap.Width;
            Height = bitmap.Height;
        }

        public int Width { get; }

        public int Height { get; }

        public void DrawLine(float startX, float startY, float stopX, float stopY, Paint paint)
        {
        }
    }

    public enum TypefaceStyle
    {
        Normal = 0,
        Bold = 1,
        Italic = 2,
        BoldItalic = 3,
    }

    public class Typeface : Java.Lang.Object
    {
        private Typeface(string source, TypefaceStyle style)
        {
            Source = source;
            Style = style;
        }

        public static Typeface Default { get; } = new Typeface("sans-serif", TypefaceStyle.Normal);

        public TypefaceStyle Style { get; }

        // The asset path or family the typeface came from.
        public string Source { get; }

        public static Typeface CreateFromAsset(AssetManager mgr, string path) => new Typeface(path, TypefaceStyle.Normal);

        public static Typeface Create(Typeface family, TypefaceStyle style) => new Typeface((family ?? Default).Source, style);
    }

    public class Bitmap : Java.Lang.Object
    {
        internal Bitmap(byte[] encoded, int width, int height)
        {
            Encoded = encoded;
            Width = width;
            Height = height;
        }

        public int Width { get; }

        public int Height { get; }

        internal byte[] Encoded { get; }

        public static Bitmap CreateScaledBitmap(Bitmap src, int dstWidth, int dstHeight, bool filter)
        {
            if (src == null)
            {
                throw new NullReferenceException("Attempt to invoke Bitmap.getWidth() on a null object reference");
            }

            // The scaled bitmap reuses the source's encoded bytes, so Compress later writes the
            // image at its original size; Android's scaled bitmap has its own pixels at the new
            // size.
            return new Bitmap(src.Encoded, dstWidth, dstHeight);
        }

        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            // Format and quality are ignored, and the bytes the bitmap was decoded from are
            // written as they are; Android re-encodes in the requested format. A bitmap with no
            // bytes writes nothing and still answers true.
            stream.Write(Encoded, 0, Encoded.Length);
            return true;
        }

        public enum CompressFormat
        {
            Jpeg = 0,
            Png = 1,
            Webp = 2,
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap DecodeByteArray(byte[] data, int offset, int length) => DecodeByteArray(data, offset, length, null);

        public static Bitmap DecodeByteArray(byte[] data, int offset, int length, Options opts)
        {
            // An offset or length outside the array gives null here, where Android throws
            // ArrayIndexOutOfBoundsException. The options are ignored, so InJustDecodeBounds and
            // InSampleSize have no effect.
            if (data == null || offset < 0 || length <= 0 || offset + length > data.Length)
            {
                return null;
            }

            var bytes = new byte[length];
            Array.Copy(data, offset, bytes, 0, length);
            return Decode(bytes);
        }

        public static Bitmap DecodeFile(string pathName)
        {
            return pathName != null && File.Exists(pathName) ? Decode(File.ReadAllBytes(pathName)) : null;
        }

        public static Bitmap DecodeResource(Resources res, int id) => DecodeResource(res, id, null);

        public static Bitmap DecodeResource(Resources res, int id, Options opts)
        {
            using var stream = res.OpenImageResource(id);
            if (stream == null)
            {
                // When no file is embedded, and at the next line when the bytes do not decode,
                // this stub returns a 1x1 bitmap; Android's decodeResource gives null in both
                // cases.
                return new Bitmap(Array.Empty<byte>(), 1, 1);
            }

            using var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            return Decode(buffer.ToArray()) ?? new Bitmap(buffer.ToArray(), 1, 1);
        }

        private static Bitmap Decode(byte[] bytes)
        {
            bool Starts(params int[] magic)
            {
                if (bytes.Length < magic.Length)
                {
                    return false;
                }

                for (var i = 0; i < magic.Length; i++)
                {
                    if (magic[i] >= 0 && bytes[i] != magic[i])
                    {
                        return false;
                    }
                }

                return true;
            }

            if (Starts(0x89, 'P', 'N', 'G') && bytes.Length >= 24)
            {
                int Int32At(int i) => (bytes[i] << 24) | (bytes[i + 1] << 16) | (bytes[i + 2] << 8) | bytes[i + 3];
                return new Bitmap(bytes, Int32At(16), Int32At(20));
            }

            if (Starts('G', 'I', 'F', '8') && bytes.Length >= 10)
            {
                return new Bitmap(bytes, bytes[6] | (bytes[7] << 8), bytes[8] | (bytes[9] << 8));
            }

            if (Starts(0xff, 0xd8) || Starts('B', 'M') || Starts('R', 'I', 'F', 'F', -1, -1, -1, -1, 'W', 'E', 'B', 'P'))
            {
                // JPEG, BMP and WebP images are always reported as 1x1; Android reports their real
                // dimensions.
                return new Bitmap(bytes, 1, 1);
            }

            return null;
        }

        public class Options : Java.Lang.Object
        {
            public bool InPurgeable { get; set; }

            public int InSampleSize { get; set; }

            public bool InJustDecodeBounds { get; set; }
        }
    }

    // An animated GIF as a value: its bytes and the frame-less facts the app asks for.
    public class Movie : Java.Lang.Object
    {
        private Movie(byte[] bytes)
        {
            Bytes = bytes;
        }

        internal byte[] Bytes { get; }

        public static Movie DecodeStream(Stream inputStream)
        {
            if (inputStream == null)
            {
                return null;
            }

            using var buffer = new MemoryStream();
            inputStream.CopyTo(buffer);
            // Any bytes make a Movie here; Android's Movie.decodeStream gives null when the stream
            // cannot be decoded.
            return new Movie(buffer.ToArray());
        }

        /// <summary>
        /// Always 0 in this stub, where Android gives the animation's length in milliseconds.
        /// </summary>
        public int Duration() => 0;

        public int Width() => Bytes.Length >= 10 ? Bytes[6] | (Bytes[7] << 8) : 0;

        public int Height() => Bytes.Length >= 10 ? Bytes[8] | (Bytes[9] << 8) : 0;

        public bool SetTime(int relativeMilliseconds) => true;

        public void Draw(Canvas canvas, float x, float y)
        {
        }
    }
}
