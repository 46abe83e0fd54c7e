/*
 * Shows only the first error of a validation error collection. A value that is null, is not an
 * ICollection of strings, or is empty converts to null. Converting back is not supported.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Xamarin.Forms;

namespace DravaRo.Client.Converters
{
    public class FirstValidationErrorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var errorsList = value as ICollection<string>;
            if (errorsList == null || errorsList.Count <= 0)
            {
                return null;
            }

            return errorsList.ElementAt(0);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
