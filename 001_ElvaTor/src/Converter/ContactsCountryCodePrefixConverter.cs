/*
 * Formats a user contact for display, putting the dialling code in front of phone-style contacts;
 * anything that is not a UserContact shows as empty text.
 */
using System;
using System.Globalization;
using ElvaTor.Services;
using Xamarin.Forms;

namespace ElvaTor.Converter
{
    public class ContactsCountryCodePrefixConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is UserContact contact))
                return "";
            // Emails, and contacts without a dialling code, show the bare contact; otherwise code
            // and contact are joined by one space, so code C and number N give "C N".
            if (contact.ContactType == UserContactType.Email || string.IsNullOrWhiteSpace(contact.DiallingCode))
                return contact.Contact;
            return contact.DiallingCode + " " + contact.Contact;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
