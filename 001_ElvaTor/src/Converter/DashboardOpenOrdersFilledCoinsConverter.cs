/*
 * Reports how much of an order is filled, treating Coins as the unfilled remainder beside
 * FilledCoins, either as a percent string or, when a parameter is given, as that number scaled by
 * the filled fraction.
 */
using System;
using System.Globalization;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class DashboardOpenOrdersFilledCoinsConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            decimal filled = 0;
            // The sum guard avoids dividing by zero, so non-orders and empty orders count as 0
            // filled. Example: Coins 3 and FilledCoins 1 give 0.25, shown as "25.00%", or 50.0
            // with parameter 200.
            if (value is CoinOrder order && order.Coins + order.FilledCoins > 0)
                filled = order.FilledCoins / (order.Coins + order.FilledCoins);
            if (parameter != null)
                return System.Convert.ToDouble(parameter) * (double)filled;
            return (filled * 100).ToString("F2") + "%";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
