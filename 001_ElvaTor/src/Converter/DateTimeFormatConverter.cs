/*
 * Formats timestamps as day, short month, year and 12-hour time, e.g. 14:07 appears as "02:07 PM"
 * under an English culture; values that are not dates show "-".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class DateTimeFormatConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is DateTime dateTime)
                return dateTime == default(DateTime) ? "-" : dateTime.ToString("dd MMM yyyy hh:mm tt");
            if (value is DateTimeOffset dateTimeOffset)
                return dateTimeOffset.LocalDateTime.ToString("dd MMM yyyy hh:mm tt");
            return "-";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
