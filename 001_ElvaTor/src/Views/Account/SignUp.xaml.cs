/*
 * Builds a registration form in code, checks what the user typed, and sends a create-account
 * request through an account client that reports its outcome by event. The constructor calls
 * InitializeComponent to lay out the fields, preselect the country from the device region and wire
 * the QR referral scanner, the country picker and the submit button. Submit subscribes to
 * CreateAccountCompleted, starts the request and shows a loading dialog. The completion handler
 * shows the outcome on the main thread, hides the dialog and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Acr.UserDialogs;
using Plugin.Connectivity;
using ElvaTor.Dependency;
using ElvaTor.Models;
using ElvaTor.Services;
using ElvaTor.Views.Home;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace ElvaTor.Views.Account
{
    public class SignUp : ContentPage
    {
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        Image ImageLogo;
        Entry EntryFullName;
        Entry EntryPhone;
        Entry EntryEmail;
        Entry EntryPassword;
        Entry EntryConfirmPassword;
        Entry EntryReferenceId;
        Picker PickerCountry;
        Button ButtonSubmit;
        Picker PickerCountryDialCode;
        /// <summary>
        /// Both pickers are filled from this list in the same order, so one index selects the
        /// matching country in each.
        /// </summary>
        readonly List<CountryDetail> ListOfCountries = Countries.GetListOfCountries();

        public string CountryCode = string.Empty;
        public string UserName = "";
        public SignUp()
        {
            Title = "Register";
            InitializeComponent();
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // A new Dashboard runs the app version check every time this page appears.
            await new Dashboard().CheckAppVersion();
        }

        private void InitializeComponent()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");


            ImageLogo = new Image { HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center, Margin = new Thickness(0, 3, 0, 0) };
            ImageLogo.Source = "logo";

            EntryFullName = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Placeholder = "Full Name" };
            EntryPhone = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Keyboard = Keyboard.Telephone, Placeholder = "Phone" };
            PickerCountryDialCode = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Title = "Dial Code" };

            PickerCountryDialCode.ItemsSource = ListOfCountries;
            PickerCountryDialCode.ItemDisplayBinding = new Binding("DialCode");
            Grid.SetRow(PickerCountryDialCode, 0);
            Grid.SetRow(EntryPhone, 0);

            Grid.SetColumn(PickerCountryDialCode, 0);
            Grid.SetColumn(EntryPhone, 1);

            var gridPhonenumber = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Children =
                {
                    PickerCountryDialCode,
                    EntryPhone
                },
                RowDefinitions =
                    {
                        new RowDefinition {Height = new GridLength(1, GridUnitType.Star)}
                    }
                ,
                ColumnDefinitions =
                    {
                        new ColumnDefinition {Width = new GridLength(3, GridUnitType.Star)},
                        new ColumnDefinition {Width = new GridLength(7, GridUnitType.Star)}
                    }
            };

            EntryEmail = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Keyboard = Keyboard.Email, Placeholder = "Email" };
            EntryPassword = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, IsPassword = true, Keyboard = Keyboard.Text, Placeholder = "Password" };
            EntryConfirmPassword = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, IsPassword = true, Keyboard = Keyboard.Text, Placeholder = "Confirm Password" };


            PickerCountry = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Title = "Country" };
            foreach (var item in ListOfCountries)
            {
                PickerCountry.Items.Add(item.Name);
            }
            PickerCountry.SelectedIndexChanged += PickerCountry_SelectedIndexChanged;

            EntryReferenceId = new Entry { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Placeholder = "Enter Referral Id (Optional)" };
            try
            {
                string currenctRegion = System.Globalization.RegionInfo.CurrentRegion.TwoLetterISORegionName;
                int selected = ListOfCountries.FindIndex(x => x.CountryCode == currenctRegion);
                if (selected >= 0)
                {
                    PickerCountry.SelectedIndex = selected;
                    PickerCountryDialCode.SelectedIndex = selected;
                }
            }
            catch (Exception)
            {

            }

            var qrImage = new Image
            {
                Source = ImageSource.FromFile("qr"),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,

            };

            qrImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    var scanPage = new ZXingScannerPage();
                    await Navigation.PushAsync(scanPage);
                    scanPage.OnScanResult += (result) =>
                    {
                        scanPage.IsScanning = false;
                        Device.BeginInvokeOnMainThread(async () =>
                        {
                            await Navigation.PopAsync();
                            if (!(result.Text.Contains("http")))
                            {
                                EntryReferenceId.Text = result.Text;
                            }
                            else
                            {
                                EntryReferenceId.Text = result.Text.Substring(result.Text.IndexOf("=") + 1);
                            }
                        });
                    };
                })
            });

            var stackLayoutReference = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    EntryReferenceId,
                    qrImage
                }
            };

            ButtonSubmit = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, Text = "Submit", TextColor = Color.White, CornerRadius = 7, BackgroundColor = Color.FromHex("#0583e5") };
            ButtonSubmit.Clicked += ButtonSubmit_ClickedAsync;

            var stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Padding = new Thickness(0),
                Children =
                {
                    ImageLogo,
                    EntryFullName,
                    gridPhonenumber,
                    EntryEmail,
                    EntryPassword,
                    EntryConfirmPassword,
                    PickerCountry,
                    stackLayoutReference,
                    ButtonSubmit
                }
            };
            var main = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                Children = {
                    new ScrollView
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = ScrollOrientation.Vertical,
                        Content = stack
                    }
                    }
            };

            Content = main;


        }

        private void PickerCountry_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Finds the chosen country name, ignoring case, in Countries.CountryDetails and
                // uses that index for the dial code. A missing name gives -1, which clears the
                // dial code. Any exception leaves the dial code as it was.
                PickerCountryDialCode.SelectedIndex = Countries.CountryDetails.FindIndex(x => x.Name.ToLower() == PickerCountry.SelectedItem.ToString().ToLower());
            }
            catch (Exception)
            {
            }
        }


        async void ButtonSubmit_ClickedAsync(object sender, EventArgs e)
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check your internet");
                    return;
                }
                // Every field except the referral ID is required.
                if (string.IsNullOrWhiteSpace(EntryFullName.Text) || string.IsNullOrWhiteSpace(EntryPhone.Text) || string.IsNullOrWhiteSpace(EntryEmail.Text) || string.IsNullOrWhiteSpace(EntryPassword.Text) || string.IsNullOrWhiteSpace(EntryConfirmPassword.Text)
                    || PickerCountry.SelectedItem == null || PickerCountryDialCode.SelectedIndex < 0)
                {
                    await DisplayAlert("Oops!", "Please enter all details", "Ok");
                    return;
                }
                // Length is checked on the untrimmed text and digits on the trimmed text, so
                // "1234567" fails on length alone.
                if (EntryPhone.Text.Length < 8 || !Regex.IsMatch(EntryPhone.Text.Trim(), @"^[0-9]*$"))
                {
                    await DisplayAlert("Oops!", "Please enter a valid Mobile Number", "Ok");
                    return;
                }
                if (!Regex.IsMatch(EntryEmail.Text, @"^([a-zA-Z0-9_\-\.]+)@((([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$"))
                {
                    await DisplayAlert("Oops!", "Please enter a valid Email ID", "Ok");
                    return;
                }
                // Passwords are compared after trimming, and the trimmed value is the one sent.
                if (EntryPassword.Text.Trim() != EntryConfirmPassword.Text.Trim())
                {
                    await DisplayAlert("Oops!", "Confirm password do not match", "Ok");
                    return;
                }
                UserDetails userDetails = new UserDetails
                {
                    Country = PickerCountry.SelectedItem.ToString(),
                    Name = EntryFullName.Text.Trim(),
                    Password = EntryPassword.Text.Trim(),
                    Contacts = new System.Collections.ObjectModel.ObservableCollection<UserContact>{
                            new UserContact{
                              // The email and phone go out as two contacts. The phone's dialling
                              // code comes from the dial-code picker's index.
                              ContactType = UserContactType.Email,
                              Contact = EntryEmail.Text.Trim()
                            },
                            new UserContact{
                              ContactType = UserContactType.Phone,
                              Contact = EntryPhone.Text.Trim(),
                              DiallingCode = ListOfCountries[PickerCountryDialCode.SelectedIndex].DialCode,
                            } },
                    CreatedIp = DependencyService.Get<IDevice>().GetIdentifier(),
                    Reference = string.IsNullOrWhiteSpace(EntryReferenceId.Text) ? null : EntryReferenceId.Text.Trim()
                };
                // The handler is attached before the call starts and detaches itself after each
                // result.
                accountClient.CreateAccountCompleted += AccountClient_CreateAccountCompleted;
                accountClient.CreateAccountAsync(userDetails, "YOUR_API_KEY");
                // The loading dialog stays up until the completion handler hides it.
                UserDialogs.Instance.ShowLoading("Creating account..");
            }
            catch (Exception)
            {

                // Hides any loading dialog before rethrowing.
                UserDialogs.Instance.HideLoading();
                throw;
            }
        }

        void AccountClient_CreateAccountCompleted(object sender, CreateAccountCompletedEventArgs e)
        {
            try
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // A null result or an error counts as failure. "EXISTS" and "REFERENCE" map to
                    // specific messages, and any other result counts as success.
                    if (e.Error != null || e.Result == null)
                    {
                        await DisplayAlert("Oops!", "Unable to create account, please try again", "Ok");
                    }
                    else if (e.Result == "EXISTS")
                    {
                        await DisplayAlert("Oops!", "Account with same phone or email address already exists", "Ok");
                    }
                    else if (e.Result == "REFERENCE")
                    {
                        await DisplayAlert("Oops!", "Rererral ID is incorrect! Check if you've entered correct Referral ID", "Ok");
                    }
                    else
                    {
                        await DisplayAlert("Success", "Account has been created successfully", "Ok");
                        // The email is kept in the public UserName field before the page is
                        // popped.
                        UserName = EntryEmail.Text;
                        await Navigation.PopAsync();
                    }
                    // Runs after every branch, so the dialog is hidden and the handler removed
                    // whatever the outcome.
                    UserDialogs.Instance.HideLoading();
                    accountClient.CreateAccountCompleted -= AccountClient_CreateAccountCompleted;
                });
            }
            catch (Exception)
            {
                // Cleans up here too if scheduling the main-thread work throws.
                UserDialogs.Instance.HideLoading();
                accountClient.CreateAccountCompleted -= AccountClient_CreateAccountCompleted;
                throw;
            }
        }
    }
}
