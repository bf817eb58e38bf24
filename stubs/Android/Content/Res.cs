// Stand-in for Mono.Android (Android.Content.Res): Resources read the app's embedded values/strings.xml and raw
// files through its generated Resource class; display metrics describe a fixed 1080x1920 phone at 420 dpi.
using System;
using System.IO;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Internal;
using Android.Util;
using Android.Views;

namespace Android.Content.Res
{
    public class Resources : Java.Lang.Object
    {
        private readonly object _owner;

        internal Resources(object owner)
        {
            _owner = owner;
        }

        public Configuration Configuration { get; } = new Configuration();

        public DisplayMetrics DisplayMetrics { get; } = DisplayMetrics.Device();

        public string GetString(int id)
        {
            var table = ResourceTable.Resolve("String", id, _owner)
                ?? throw new NotFoundException($"String resource ID #0x{id:x}");
            return table.GetStringValue(table.NameOf("String", id))
                ?? throw new NotFoundException($"String resource '{table.NameOf("String", id)}' is not in values/strings.xml");
        }

        public string GetString(int id, params object[] formatArgs)
        {
            return Java.Util.StringFormat.Format(GetString(id), formatArgs);
        }

        public Stream OpenRawResource(int id)
        {
            var table = ResourceTable.Resolve("Raw", id, _owner)
                ?? throw new NotFoundException($"Raw resource ID #0x{id:x}");
            var name = table.NameOf("Raw", id);
            return table.OpenAnyExtension("raw", name) ?? throw new NotFoundException($"raw/{name} is not embedded");
        }

        // The embedded drawable/<name>.* or mipmap/<name>.* file of a drawable id, if the app embeds one.
        internal Stream OpenImageResource(int id)
        {
            foreach (var kind in new[] { "Drawable", "Mipmap" })
            {
                var table = ResourceTable.Resolve(kind, id, _owner);
                if (table != null)
                {
                    return table.OpenAnyExtension(kind.ToLowerInvariant(), table.NameOf(kind, id));
                }
            }

            return null;
        }

        public Drawable GetDrawable(int id)
        {
            return new ResourceDrawable(id);
        }

        public Color GetColor(int id)
        {
            // Every id, known or not, gives opaque black in this stub; Android returns the colour
            // stored for the id and throws Resources.NotFoundException for an unknown one.
            return Color.Black;
        }

        public Theme NewTheme() => new Theme();

        public class Theme : Java.Lang.Object
        {
            public TypedArray ObtainStyledAttributes(IAttributeSet set, int[] attrs, int defStyleAttr, int defStyleRes)
            {
                // All arguments are ignored here, so nothing from the attribute set, style or
                // theme reaches the caller; Android resolves them into the array it returns.
                return new TypedArray();
            }
        }

        public class NotFoundException : Exception
        {
            public NotFoundException(string message) : base(message)
            {
            }
        }
    }

    // No styled attributes are resolved: every lookup answers the caller's default.
    public class TypedArray : Java.Lang.Object
    {
        public bool GetBoolean(int index, bool defValue) => defValue;

        public int GetResourceId(int index, int defValue) => defValue;

        public int GetInt(int index, int defValue) => defValue;

        public string GetString(int index) => null;

        public void Recycle()
        {
        }
    }

    public class Configuration : Java.Lang.Object
    {
        public LayoutDirection LayoutDirection => LayoutDirection.Ltr;
    }

    public class AssetManager : Java.Lang.Object
    {
    }
}

namespace Java.Util
{
    internal static class StringFormat
    {
        // Java format strings (%s, %d, %1$s) turned into .NET ones.
        public static string Format(string format, object[] args)
        {
            var index = 0;
            // Only the s, d, f and S conversions are rewritten, and their flags, width and
            // precision are dropped. So "%.2f" prints the full value rather than two decimals as
            // in Java, "%S" is not upper-cased, and "%%" or "%x" are left as they are.
            var converted = System.Text.RegularExpressions.Regex.Replace(format, @"%(?:(\d+)\$)?[-#+ 0,(]*\d*(?:\.\d+)?([sdfS])", m =>
            {
                var position = m.Groups[1].Success ? int.Parse(m.Groups[1].Value) - 1 : index++;
                return "{" + position + "}";
            });
            return string.Format(converted, args);
        }
    }
}
