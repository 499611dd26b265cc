/*
 * Shows an exchange type as its target and reference coin abbreviations joined by a slash, such as
 * "USDT/INR" when those are the abbreviations.
 */
using System;
using System.Globalization;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class SelectCoinExchangeTypeTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Both coins must be present; if either is null, or the value is not a
            // CoinExchangeType, the text is empty rather than half a pair.
            if (value is CoinExchangeType exchangeType && exchangeType.TargetCoin != null && exchangeType.ReferenceCoin != null)
                return exchangeType.TargetCoin.CoinAbbreviation + "/" + exchangeType.ReferenceCoin.CoinAbbreviation;
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
