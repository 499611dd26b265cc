/*
 * Labels a contact's verification state: true shows "Verified", while anything else, including
 * false, null or a non-bool value, shows "Verify".
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class ContactsVerifiedTextConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is bool verified && verified ? "Verified" : "Verify";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
