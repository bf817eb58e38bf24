/*
 * Binding converter that shifts a Frame by the X and Y offsets carried in the binding parameter.
 */
using System;
using System.Globalization;
using Renroren.Droid.Helpers;
using Renroren.Models;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class FrameOffsetConverter : MvxValueConverter<Frame, Frame>
    {
        protected override Frame Convert(Frame value, Type targetType, object parameter, CultureInfo culture)
        {
            // The parameter must be a FrameOffsetHelper; anything else makes helper null and the
            // next line throws.
            var helper = parameter as FrameOffsetHelper;
            // The offsets are added to the incoming value, which is then returned.
            value.X += helper.XOffset;
            value.Y += helper.YOffset;
            return value;
        }
    }
}
