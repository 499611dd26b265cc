/*
 * Displays any value through its ToString, so an enum shows its member name, e.g. CoinType.USDT as
 * "USDT"; null becomes empty text. The transaction type and withdrawal state converters reuse it
 * unchanged.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class CoinTypeTextConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : value.ToString();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
