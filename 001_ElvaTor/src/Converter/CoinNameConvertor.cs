/*
 * Renders a coin as its name followed by its abbreviation in parentheses, so name N and
 * abbreviation A give "N (A)"; non-coin values give empty text.
 */
using System;
using System.Globalization;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class CoinNameConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CryptoCoin coin)
                return coin.CoinName + " (" + coin.CoinAbbreviation + ")";
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
