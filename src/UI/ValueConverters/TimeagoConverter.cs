/*
 * Turns a local time into text on how long ago it was: whole days, else whole hours, else whole
 * minutes, each truncated toward zero.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace DravaRo.Client.UI.ValueConverters
{
    /// <summary>
    /// Tells how long ago a local time was, e.g. "5 minutes ago". One-way only.
    /// </summary>
    public class TimeagoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Example: 90 minutes ago gives TotalHours 1.5, so "1 hour ago"; 30 seconds ago gives
            // "0 minutes ago".
            var elapsed = DateTime.Now - (DateTime)value;
            if (elapsed.TotalDays >= 1)
            {
                return Ago((int)elapsed.TotalDays, "day");
            }

            return elapsed.TotalHours >= 1 ? Ago((int)elapsed.TotalHours, "hour") : Ago((int)elapsed.TotalMinutes, "minute");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }

        private static string Ago(int count, string unit)
        {
            // Only a count of exactly 1 drops the plural s.
            return $"{count} {unit}{(count == 1 ? string.Empty : "s")} ago";
        }
    }
}
