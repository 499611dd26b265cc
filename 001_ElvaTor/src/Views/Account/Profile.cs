/*
 * Fetches the user's profile from the account service and fills the name, email and phone entries,
 * with a button that opens a password-change page. The constructor starts the fetch before it
 * builds the controls. The completion handler reaches the controls only through main-thread
 * callbacks, which run after construction finishes. The handler is attached for each request and
 * detached once the result has been processed.
 */
using System;
using ElvaTor.Common;
using ElvaTor.Services;
using Xamarin.Forms;
using Plugin.Connectivity;
using Acr.UserDialogs;

namespace ElvaTor.Views.Account
{
    public class Profile : ContentPage
    {
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        UserDetails userDetails = new UserDetails();

        public Profile()
        {
            Title = "Profile";
            GetUserProfile();
            InitializeComponent();
        }

        Label LabelFullName;
        Entry EntryFullName;
        Label LabelUserName;
        Entry EntryUserName;
        Label LabelPhone;
        Entry EntryPhone;
        Button ButtonChangePassword;
        Grid GridProfile;
        ScrollView ScrollViewProfile;

        void InitializeComponent()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");
            LabelFullName = new Label()
            {
                Text = "Name",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(LabelFullName, 0);
            Grid.SetColumn(LabelFullName, 0);

            EntryFullName = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            Grid.SetRow(EntryFullName, 1);
            Grid.SetColumn(EntryFullName, 0);

            LabelUserName = new Label()
            {
                Text = "Email Address",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(LabelUserName, 2);
            Grid.SetColumn(LabelUserName, 0);

            EntryUserName = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            Grid.SetRow(EntryUserName, 3);
            Grid.SetColumn(EntryUserName, 0);

            LabelPhone = new Label()
            {
                Text = "Phone Number",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            Grid.SetRow(LabelPhone, 4);
            Grid.SetColumn(LabelPhone, 0);

            EntryPhone = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            Grid.SetRow(EntryPhone, 5);
            Grid.SetColumn(EntryPhone, 0);

            ButtonChangePassword = new Button()
            {
                Text = "Change Password",
                BackgroundColor = Color.FromHex("#0583e5"),
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            ButtonChangePassword.Clicked += ButtonChangePassword_Clicked;
            Grid.SetRow(ButtonChangePassword, 6);
            Grid.SetColumn(ButtonChangePassword, 0);

            GridProfile = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(10, GridUnitType.Star) }
                },
                Children = {
                    LabelFullName, EntryFullName, LabelUserName, EntryUserName, LabelPhone, EntryPhone, ButtonChangePassword
                }
            };

            ScrollViewProfile = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Content = GridProfile
            };

            var stackMain = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { ScrollViewProfile }
            };

            this.Content = stackMain;
        }

        void GetUserProfile()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }
            accountClient.GetUserDetailsCompleted += AccountClient_GetUserDetailsCompleted;
            accountClient.GetUserDetailsAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());
            // The loading indicator is hidden by the completion handler, whatever the outcome.
            UserDialogs.Instance.ShowLoading();
        }

        void AccountClient_GetUserDetailsCompleted(object sender, GetUserDetailsCompletedEventArgs e)
        {
            // On an error or a null result, the loading indicator is hidden and an alert is shown.
            if (e.Error != null || e.Result == null)
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert("Oops!", "Unable to show profile, please try again", "Ok");
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    userDetails = e.Result;
                    EntryFullName.Text = userDetails.Name;
                    // The user's country is saved to app settings under "CountryName".
                    Helper.SetSetting("CountryName", userDetails.Country);
                    foreach (var i in userDetails.Contacts)
                    {
                        // Every contact that is not an email goes into the phone field. If there
                        // are several, the last one processed wins.
                        if (i.ContactType == UserContactType.Email)
                        {
                            EntryUserName.Text = i.Contact;
                        }
                        else
                        {
                            EntryPhone.Text = i.Contact;
                        }
                    }
                });
            }
            // This callback is queued on every outcome, so on the error path HideLoading runs a
            // second time.
            Device.BeginInvokeOnMainThread(() =>
            {
                UserDialogs.Instance.HideLoading();
                accountClient.GetUserDetailsCompleted -= AccountClient_GetUserDetailsCompleted;
            });
        }

        void ButtonChangePassword_Clicked(object sender, EventArgs e)
        {
            Navigation.PushAsync(new ChangePassword());
        }
    }
}
