/*
 * Colours an order side: Sell is red, while Buy and any value that is not an OrderSide, including
 * null, fall through to green.
 */
using System;
using System.Globalization;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class DashboardOrderSideColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is OrderSide side && side == OrderSide.Sell)
                return Color.FromHex("#E53935");
            return Color.FromHex("#43A047");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
