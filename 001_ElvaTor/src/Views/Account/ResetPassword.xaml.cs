/*
 * Builds a password-reset page in code. It collects either an email address or a phone number with
 * a country dial code, then asks the account service to send a one-time code to that contact. The
 * segmented control switches the page between the two modes: it shows or hides the dial-code
 * picker, rearranges the grid and records the contact type in a field. The submit handler reads
 * that field, validates the input, builds a UserContact and starts the asynchronous send. Its
 * completion handler, subscribed just before each send, returns to the main thread and either
 * shows an error or opens the verification page with the entered contact.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using Plugin.Segmented.Control;
using Plugin.Segmented.Event;
using System;
using System.Collections.Generic;
using System.Globalization;
using ElvaTor.Common;
using ElvaTor.Models;
using ElvaTor.Services;
using Xamarin.Forms;

namespace ElvaTor.Views.Account
{
    public class ResetPassword : ContentPage
    {
        /// <summary>
        /// Serves both as the picker's items and as the lookup table on submit, so the picker's
        /// SelectedIndex indexes straight into this list and the two must keep the same order.
        /// </summary>
        List<CountryDetail> ListOfCountries = Countries.GetListOfCountries();
        Entry EntryUserName;
        Button ButtonSubmit;
        SegmentedControl SegmentContactType;
        Picker PickerCountryDialCode;
        Grid GridContactRow;
        /// <summary>
        /// Assigned only in the segment handler; before the first segment change it holds the
        /// enum's default value, and the submit handler treats any value other than Email as a
        /// phone request.
        /// </summary>
        UserContactType UserContactType;

        /// <summary>
        /// One client for the page; its completed event is subscribed for each send and removed
        /// again inside the handler.
        /// </summary>
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);

        public ResetPassword()
        {
            Title = "Reset Password";
            InitializeUI();
        }

        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");

            Label LabelTitle = new Label
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Reset Password",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label))
            };

            EntryUserName = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Placeholder = "Enter Email or Phone"
            };

            PickerCountryDialCode = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Title = "Dial Code"
            };
            PickerCountryDialCode.ItemsSource = ListOfCountries;
            // Each row shows the country's DialCode, while the selected object stays a
            // CountryDetail from ListOfCountries.
            PickerCountryDialCode.ItemDisplayBinding = new Binding("DialCode");

            Grid.SetColumn(EntryUserName, 0);
            Grid.SetColumnSpan(EntryUserName, 2);

            // Hidden at start because the Email segment (index 0) is selected first; the segment
            // handler sets visibility and columns for both controls each time the mode changes.
            PickerCountryDialCode.IsVisible = false;
            Grid.SetColumn(PickerCountryDialCode, 0);
            Grid.SetColumn(EntryUserName, 1);

            GridContactRow = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Children =
                {
                    PickerCountryDialCode,
                    EntryUserName
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(1, GridUnitType.Star)
                    }
                },

                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        // Star widths 3 and 7 split the row 30/70 between the dial-code picker and
                        // the entry in phone mode; in email mode the entry spans both columns.
                        Width = new GridLength(3, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width= new GridLength(7,GridUnitType.Star)
                    }
                }


            };

            SegmentContactType = new SegmentedControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TintColor = Color.FromHex("#0583e5"),
                SelectedTextColor = Color.FromHex("#FFFFFF"),
                DisabledColor = Color.LightGray,
                Children =
                {
                    new Plugin.Segmented.Control.SegmentedControlOption
                    {
                        Text = "Email"
                    },
                    new Plugin.Segmented.Control.SegmentedControlOption
                    {
                        Text = "Phone"
                    }
                },
                SelectedSegment = 0
            };



            SegmentContactType.OnSegmentSelected += SegmentContactType_OnSegmentSelected;


            ButtonSubmit = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Submit",
                TextColor = Color.White,
                CornerRadius = 7,
                BackgroundColor = Color.FromHex("#0583e5")
            };
            ButtonSubmit.Clicked += ButtonSubmit_Clicked;

            StackLayout Template = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children =
                {
                    LabelTitle,
                    SegmentContactType,
                    GridContactRow,
                    ButtonSubmit
                }
            };

            StackLayout ContainerStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10.0),
                Children =
                {
                    new ScrollView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = ScrollOrientation.Vertical,
                        Content = Template
                    }
                }
            };


            Content = ContainerStackLayout;


            // Preselects the dial code whose CountryCode matches the device region's two-letter
            // ISO name, e.g. region "IN" picks the index of the entry whose CountryCode is "IN".
            try
            {
                string currenctRegion = RegionInfo.CurrentRegion.TwoLetterISORegionName;
                int idx = ListOfCountries.FindIndex(x => x.CountryCode == currenctRegion);
                // With no match FindIndex gives -1 and the picker stays unselected, which the
                // submit handler rejects in phone mode; an exception here leaves it unselected as
                // well.
                if (idx >= 0)
                {
                    PickerCountryDialCode.SelectedIndex = idx;
                }
            }
            catch (Exception ex)
            {

            }
        }

        private void SegmentContactType_OnSegmentSelected(object sender, SegmentSelectEventArgs e)
        {
            // Index 1 is the second option, Phone; every other value is handled as Email.
            if (e.NewValue == 1)//Phone Number
            {
                PickerCountryDialCode.IsVisible = true;
                Grid.SetColumn(PickerCountryDialCode, 0);
                Grid.SetColumn(EntryUserName, 1);

                // Span goes back to one column so the entry sits beside the picker instead of
                // covering it.
                Grid.SetColumnSpan(EntryUserName, 1);

                UserContactType = UserContactType.Phone;
                // Text is cleared on each switch so input typed in one mode is not submitted as
                // the other kind of contact.
                EntryUserName.Text = "";
                EntryUserName.Placeholder = "Enter phone number";
            }
            else
            {
                Grid.SetColumn(EntryUserName, 0);
                Grid.SetColumnSpan(EntryUserName, 2);

                PickerCountryDialCode.IsVisible = false;
                UserContactType = UserContactType.Email;
                EntryUserName.Text = "";
                EntryUserName.Placeholder = "Enter email address";
            }
        }

        private void ButtonSubmit_Clicked(object sender, EventArgs e)
        {
            // Checked first so that no validation alert or loading dialog appears while offline.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            UserContact userContact = new UserContact();

            if (UserContactType == UserContactType.Email)
            {
                if (string.IsNullOrWhiteSpace(EntryUserName.Text))
                {
                    DisplayAlert("Oops!", "Please enter valid register email address", "Ok");
                    return;
                }
                userContact.ContactType = UserContactType.Email;
                userContact.Contact = EntryUserName.Text.Trim();
            }
            else
            {
                if (string.IsNullOrWhiteSpace(EntryUserName.Text))
                {
                    DisplayAlert("Oops!", "Please enter valid register mobile number", "Ok");
                    return;
                }
                if (PickerCountryDialCode.SelectedIndex < 0)
                {
                    DisplayAlert("Oops!", "Please select dial code", "Ok");
                    return;
                }
                userContact.ContactType = UserContactType.Phone;

                // Valid only because ItemsSource is ListOfCountries and the check above ensures
                // SelectedIndex is at least 0; the dial code goes in its own field while Contact
                // holds only the trimmed number.
                userContact.DiallingCode = ListOfCountries[PickerCountryDialCode.SelectedIndex].DialCode;
                userContact.Contact = EntryUserName.Text.Trim();
            }

            // Removing before adding keeps at most one subscription on the shared client however
            // many times Submit is pressed.
            accountClient.SendOTPOnContactCompleted -= AccountClient_SendOTPOnContactCompleted;
            accountClient.SendOTPOnContactCompleted += AccountClient_SendOTPOnContactCompleted;
            accountClient.SendOTPOnContactAsync(userContact, "YOUR_APP_ID");
            // Hidden again only in the completion handler, on both the error and the success path.
            UserDialogs.Instance.ShowLoading();
        }

        private void AccountClient_SendOTPOnContactCompleted(object sender, SendOTPOnContactCompletedEventArgs e)
        {
            // Alerts, navigation and the loading dialog are UI work, so they are posted to the
            // main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A reply whose Result is false is handled the same as a failed call.
                if (e.Error != null || e.Result == false)
                {
                    await DisplayAlert("Oops!", "Unable to send OTP, please check your contact method", "Ok");
                }
                else
                {
                    // Passes only the trimmed entry text; in phone mode that is the number without
                    // its dial code.
                    await Navigation.PushAsync(new VerifyOtpCreatePassword(EntryUserName.Text.Trim()));
                }
                UserDialogs.Instance.HideLoading();

                // The handler removes itself, so the next send subscribes again through the submit
                // handler.
                accountClient.SendOTPOnContactCompleted -= AccountClient_SendOTPOnContactCompleted;
            });
        }
    }
}
