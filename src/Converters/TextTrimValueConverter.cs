/*
 * Flattens text onto one line for display by turning each "\n" into a space. Null becomes an empty
 * string. ConvertBack only casts the value to string.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DravaRo.Client.Converters
{
    public class TextTrimValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return "";
            }

            return ((string)value).Replace("\n", " ");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (string)value;
        }
    }
}
