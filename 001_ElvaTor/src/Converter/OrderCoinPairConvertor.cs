/*
 * Shows an order's trading pair as target over reference using the CoinType names, e.g. target
 * USDT and reference INR give "USDT/INR"; non-orders show empty text.
 */
using System;
using System.Globalization;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class OrderCoinPairConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is CoinOrder order)
                return order.TargetCurrency + "/" + order.ReferenceCurrency;
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
