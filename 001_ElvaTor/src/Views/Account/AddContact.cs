/*
 * Shows a form that adds a new user contact or, when the constructor gets an existing contact,
 * edits it. InitializeUI builds the pickers and the entry, and in edit mode preselects them from
 * the contact; the type picker's change handler hides the dial code for email and switches the
 * keyboard. Saving checks connectivity and input, builds a fresh UserContact and calls
 * AccountClient's add or update method. That method's completion event runs ContactSaved on the
 * main thread, which closes the loading message and then either alerts or pops the page.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using ElvaTor.Common;
using ElvaTor.Models;
using ElvaTor.Services;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace ElvaTor.Views.Account
{
    public class AddContact : ContentPage
    {
        Picker PickerContactType, PickerDialCode;
        Entry EntryContact;
        Button ButtonSave;
        AccountClient AccountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// The dial-code picker binds to this same list, so a picker index is also an index into
        /// it; the save handler relies on that when it reads DialCode.
        /// </summary>
        List<CountryDetail> ListOfCountries = Countries.GetListOfCountries();
        /// <summary>
        /// Null means add mode. Otherwise this is the original contact, which the update call
        /// receives next to the new one.
        /// </summary>
        UserContact Contact;

        public AddContact(UserContact contact)
        {
            Contact = contact;
            Title = contact == null ? "Add Contact" : "Edit Contact";
            InitializeUI();
        }

        private void InitializeUI()
        {
            PickerContactType = new Picker { Title = "Contact Type", HorizontalOptions = LayoutOptions.FillAndExpand };
            foreach (var name in Enum.GetNames(typeof(UserContactType)))
            {
                PickerContactType.Items.Add(name);
            }
            // Subscribed before any SelectedIndex is set below, so the initial selection already
            // runs the handler and sets the dial-code visibility and keyboard.
            PickerContactType.SelectedIndexChanged += PickerContactType_SelectedIndexChanged;

            PickerDialCode = new Picker { Title = "Dial Code", HorizontalOptions = LayoutOptions.FillAndExpand };
            PickerDialCode.ItemsSource = ListOfCountries;
            PickerDialCode.ItemDisplayBinding = new Binding("DialCode");

            EntryContact = new Entry { Placeholder = "Contact", HorizontalOptions = LayoutOptions.FillAndExpand };

            ButtonSave = new Button
            {
                Text = "Save",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex("#FFFFFF"),
                BackgroundColor = Color.FromHex("#0583e5")
            };
            ButtonSave.Clicked += ButtonSave_Clicked;

            if (Contact != null)
            {
                // Array.IndexOf over the enum values gives the stored type's position, which
                // matches the picker items because both come from the enum in declaration order;
                // for example, SmsNumber gives 2.
                PickerContactType.SelectedIndex = Array.IndexOf(Enum.GetValues(typeof(UserContactType)), Contact.ContactType);
                // FindIndex gives -1 when no country has the stored code (an email contact has
                // none), which leaves the dial-code picker unselected.
                PickerDialCode.SelectedIndex = ListOfCountries.FindIndex(x => x.DialCode == Contact.DiallingCode);
                EntryContact.Text = Contact.Contact;
            }
            else
            {
                PickerContactType.SelectedIndex = 0;
            }

            Content = new StackLayout
            {
                Padding = new Thickness(15),
                Children = { PickerContactType, PickerDialCode, EntryContact, ButtonSave }
            };
        }

        private UserContactType SelectedContactType
        {
            // Parses the picker's text back into the enum. This needs an item to be selected,
            // because a null SelectedItem makes the ToString call fail.
            get { return (UserContactType)Enum.Parse(typeof(UserContactType), PickerContactType.SelectedItem.ToString()); }
        }

        private void PickerContactType_SelectedIndexChanged(object sender, EventArgs e)
        {
            PickerDialCode.IsVisible = SelectedContactType != UserContactType.Email;
            EntryContact.Keyboard = SelectedContactType == UserContactType.Email ? Keyboard.Email : Keyboard.Telephone;
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }
            if (string.IsNullOrWhiteSpace(EntryContact.Text))
            {
                await DisplayAlert("Oops!", "Please enter contact", "Ok");
                return;
            }
            var contactType = SelectedContactType;
            // Email needs no dial code. For other types the method stops here when no dial code is
            // chosen, since the lookup below would otherwise index the list at -1.
            if (contactType != UserContactType.Email && PickerDialCode.SelectedIndex < 0)
            {
                await DisplayAlert("Oops!", "Please select dial code", "Ok");
                return;
            }

            // A new object is built instead of changing Contact, so the update call receives the
            // original and the replacement separately.
            var newContact = new UserContact
            {
                ContactType = contactType,
                Contact = EntryContact.Text.Trim(),
                DiallingCode = contactType == UserContactType.Email ? null : ListOfCountries[PickerDialCode.SelectedIndex].DialCode
            };

            UserDialogs.Instance.ShowLoading("Saving..");
            if (Contact == null)
            {
                // Declared as null first so that the lambda can refer to itself and unsubscribe on
                // its first call; otherwise it would stay attached and run again on later
                // completions of this client.
                EventHandler<AddUserContactCompletedEventArgs> addCompleted = null;
                addCompleted = (s, args) =>
                {
                    AccountClient.AddUserContactCompleted -= addCompleted;
                    // ContactSaved works with dialogs and navigation, so it runs on the main
                    // thread; an error and a false result both count as not saved.
                    Device.BeginInvokeOnMainThread(async () => await ContactSaved(args.Error == null && args.Result));
                };
                AccountClient.AddUserContactCompleted += addCompleted;
                AccountClient.AddUserContactAsync(Helper.GetSetting("UserId").ToString(), newContact, Helper.GetSetting("Token").ToString());
            }
            else
            {
                EventHandler<UpdateUserContactCompletedEventArgs> updateCompleted = null;
                updateCompleted = (s, args) =>
                {
                    AccountClient.UpdateUserContactCompleted -= updateCompleted;
                    Device.BeginInvokeOnMainThread(async () => await ContactSaved(args.Error == null && args.Result));
                };
                AccountClient.UpdateUserContactCompleted += updateCompleted;
                AccountClient.UpdateUserContactAsync(Helper.GetSetting("UserId").ToString(), Contact, newContact, Helper.GetSetting("Token").ToString());
            }
        }

        private async System.Threading.Tasks.Task ContactSaved(bool saved)
        {
            UserDialogs.Instance.HideLoading();
            if (!saved)
            {
                await DisplayAlert("Oops!", "Unable to save contact, please try again", "Ok");
                return;
            }
            UserDialogs.Instance.Toast("Contact has been saved!");
            // Reached only on success; it returns to the page that pushed this one.
            await Navigation.PopAsync();
        }
    }
}
