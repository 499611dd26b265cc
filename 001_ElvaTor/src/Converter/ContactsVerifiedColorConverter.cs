/*
 * Colours a contact's verification state: true gives green, while false, null or any non-bool
 * value gives the app's blue, the same hex used for the user chat bubble.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class ContactsVerifiedColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool verified && verified ? Color.Green : Color.FromHex("#0583e5");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
