/*
 * Converts a nullable DateTime for controls that need a non-null date. A null value or any value
 * that is not a DateTime gives default(DateTime), which is DateTime.MinValue. ConvertBack passes
 * the value through unchanged.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace DravaRo.Client.Converters
{
    [ValueConversion(typeof(DateTime?), typeof(DateTime))]
    public class NullableToDateTimeConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is DateTime?))
            {
                return default(DateTime);
            }
            DateTime? valueInNullableDate = (DateTime?) value;
            return (valueInNullableDate.HasValue ? valueInNullableDate.GetValueOrDefault() : DateTime.Now);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }
    }
}
