/*
 * Picks a pale background per wallet transaction: Received gets light green, while Sent and
 * anything that is not a WalletTransactionType, including null, get light red.
 */
using System;
using System.Globalization;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class TransactionTypeColorConvertor : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is WalletTransactionType type && type == WalletTransactionType.Received)
                return Color.FromHex("#E8F5E9");
            return Color.FromHex("#FFEBEE");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
