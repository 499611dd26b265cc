/*
 * Shows a wallet's total balance, available plus pending, with eight decimals; anything that is
 * not a WalletBalance shows as empty text.
 */
using System;
using System.Globalization;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class BalanceTotalAmountConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is WalletBalance balance)
                return (balance.AvailableBalance + balance.PendingBalance).ToString("F8");
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
