// Stand-in for Mono.Android (Android.Util): display metrics of a fixed 1080x1920 phone at 420 dpi, dimension
// conversion and Log (written to the debug output).
using System;
using System.Globalization;

namespace Android.Util
{
    public enum DisplayMetricsDensity
    {
        Medium = 160,
        Xhigh = 320,
        D420 = 420,
        Xxhigh = 480,
    }

    public enum ComplexUnitType
    {
        Px = 0,
        Dip = 1,
        Sp = 2,
        Pt = 3,
    }

    public class DisplayMetrics : Java.Lang.Object
    {
        public float Density { get; set; }

        public DisplayMetricsDensity DensityDpi { get; set; }

        public float ScaledDensity { get; set; }

        public int WidthPixels { get; set; }

        public int HeightPixels { get; set; }

        public float Xdpi { get; set; }

        public float Ydpi { get; set; }

        public void SetTo(DisplayMetrics o)
        {
            Density = o.Density;
            DensityDpi = o.DensityDpi;
            ScaledDensity = o.ScaledDensity;
            WidthPixels = o.WidthPixels;
            HeightPixels = o.HeightPixels;
            Xdpi = o.Xdpi;
            Ydpi = o.Ydpi;
        }

        internal static DisplayMetrics Device() => new DisplayMetrics
        {
            Density = 2.625f,
            DensityDpi = DisplayMetricsDensity.D420,
            ScaledDensity = 2.625f,
            WidthPixels = 1080,
            HeightPixels = 1920,
            Xdpi = 420f,
            Ydpi = 420f,
        };
    }

    public static class TypedValue
    {
        public static float ApplyDimension(ComplexUnitType unit, float value, DisplayMetrics metrics)
        {
            switch (unit)
            {
                case ComplexUnitType.Dip:
                    return value * metrics.Density;
                case ComplexUnitType.Sp:
                    return value * metrics.ScaledDensity;
                case ComplexUnitType.Pt:
                    return value * metrics.Xdpi / 72f;
                // Units not handled above return the value unchanged in this stub, unlike the
                // library, which returns 0 for an unknown unit.
                default:
                    return value;
            }
        }

        // "16dp", "12sp", "3px" in pixels of the stand-in display; other text is 0.
        internal static float ParseDimension(string text)
        {
            var metrics = DisplayMetrics.Device();
            foreach (var (suffix, unit) in new[] { ("dip", ComplexUnitType.Dip), ("dp", ComplexUnitType.Dip), ("sp", ComplexUnitType.Sp), ("pt", ComplexUnitType.Pt), ("px", ComplexUnitType.Px) })
            {
                if (text.EndsWith(suffix, StringComparison.Ordinal)
                    && float.TryParse(text.Substring(0, text.Length - suffix.Length), NumberStyles.Float, CultureInfo.InvariantCulture, out var value))
                {
                    return ApplyDimension(unit, value, metrics);
                }
            }

            return 0f;
        }
    }

    public static class Log
    {
        public static int Debug(string tag, string msg) => Write("D", tag, msg);

        public static int Info(string tag, string msg) => Write("I", tag, msg);

        public static int Warn(string tag, string msg) => Write("W", tag, msg);

        public static int Error(string tag, string msg) => Write("E", tag, msg);

        private static int Write(string level, string tag, string msg)
        {
            System.Diagnostics.Debug.WriteLine($"{level}/{tag}: {msg}");
            // Always 0 here, unlike the library's Log methods, which return the number of bytes
            // written.
            return 0;
        }
    }
}
