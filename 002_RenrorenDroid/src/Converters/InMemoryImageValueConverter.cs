/*
 * Binding converter that decodes image bytes, such as a file's contents, into a Bitmap for
 * display.
 */
using Android.Graphics;
using MvvmCross.Converters;
using System;
using System.Globalization;
using Android.Runtime;

namespace Renroren.Droid.Converters
{
    [Preserve(AllMembers = true)]
    public class InMemoryImageValueConverter : MvxValueConverter<byte[], Bitmap>
    {
        protected override Bitmap Convert(byte[] value, Type targetType, object parameter, CultureInfo culture)
        {
            // No bytes gives no bitmap, so the bound image is cleared.
            if (value == null)
            {
                return null;
            }

            var options = new BitmapFactory.Options { InPurgeable = true };
            // BitmapFactory returns null when the bytes are not a decodable image.
            return BitmapFactory.DecodeByteArray(value, 0, value.Length, options);
        }
    }
}
