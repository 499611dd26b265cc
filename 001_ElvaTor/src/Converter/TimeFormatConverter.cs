/*
 * Formats a time of day with seconds on a 12-hour clock, e.g. 14:07:09 as "02:07:09 PM" under an
 * English culture.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class TimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unlike DateTimeFormatConverter, a default DateTime is still formatted and non-date
            // values give empty text rather than "-"; only DateTimeOffset is shifted to local
            // time.
            if (value is DateTime dateTime)
                return dateTime.ToString("hh:mm:ss tt");
            if (value is DateTimeOffset dateTimeOffset)
                return dateTimeOffset.LocalDateTime.ToString("hh:mm:ss tt");
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
