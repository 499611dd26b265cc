/*
 * Formats a number with a fixed count of decimals taken from the converter parameter, eight when
 * none is given; null shows empty text.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class OrderDecimalPlacesConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return "";
            int decimals = parameter == null ? 8 : System.Convert.ToInt32(parameter);
            // The value must be convertible to decimal and a string parameter is parsed as an
            // integer; e.g. 0.5 with parameter "2" gives "0.50".
            return System.Convert.ToDecimal(value).ToString("F" + decimals);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
