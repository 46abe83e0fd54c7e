/*
 * Inverts a bool in both directions, so a two-way binding round-trips to the original value. A
 * non-bool value throws on the cast.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DravaRo.Client.Converters
{
    public class BooleanNegationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !((bool)value);
        }
    }
}
