/*
 * Binding converter that gives a list cell its background: white when not selected and RGB (232,
 * 230, 231) when selected.
 */
using System;
using System.Globalization;
using Android.Graphics;
using Android.Graphics.Drawables;
using MvvmCross.Converters;

namespace Renroren.Droid.Converters
{
    public class SelectedCellBackgroundValueConverter : MvxValueConverter<bool, ColorDrawable>
    {
        protected override ColorDrawable Convert(bool value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new drawable is built on each call, so cells do not share one instance.
            if (value == false)
            {
                return new ColorDrawable(new Color(255, 255, 255));
            }
            return new ColorDrawable(new Color(232, 230, 231));
        }
    }
}
