/*
 * A page, built entirely in code, that lets the signed-in user change their password and then
 * sends them back to the login page. Pressing submit checks connectivity, that no field is blank
 * and that the new and confirm values match. Only then does it attach the completion handler to
 * the shared account client, start the asynchronous request and show a loading indicator. The
 * completion handler posts all UI work to the main thread. On success it clears stored settings
 * and replaces the app's main page with a fresh login page; in every outcome it hides the loading
 * indicator and detaches itself.
 */
using System;

using Acr.UserDialogs;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTor.Common;
using ElvaTor.Services;

namespace ElvaTor.Views.Account
{
	public class ChangePassword : ContentPage
	{
        Entry EntryOldPassword, EntryNewPassword, EntryConfirmPassword;
        Button ButtonChangePassword;
        Grid GridChangePassword;
        ScrollView ScrollViewChangePassword;

        /// <summary>
        /// Obtained from ClientManager by service type when the page is constructed; both the click
        /// handler and the completion handler use this same instance, and the completion
        /// subscription is held on it.
        /// </summary>
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);

        public ChangePassword ()
		{
            Title = "Change Password";

            // Builds every control and assigns Content; the three entries must exist before the
            // click handler reads their Text.
            InitializeUI();
        }

        private void InitializeUI()
        {


            BackgroundColor = Color.FromHex("#FBFBFB");


            EntryOldPassword = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Placeholder = "Enter Old Password",
                FontAttributes = FontAttributes.None,
                IsPassword = true

            };

            // Rows 0 to 3 stack the three entries and the button top to bottom in the grid's
            // single column.
            Grid.SetRow(EntryOldPassword, 0);
            Grid.SetColumn(EntryOldPassword, 0);

            EntryNewPassword = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Placeholder = "Enter New Password",
                FontAttributes = FontAttributes.None,
                IsPassword = true

            };

            Grid.SetRow(EntryNewPassword, 1);
            Grid.SetColumn(EntryNewPassword, 0);

            EntryConfirmPassword = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Placeholder = "Enter Confirm Password",
                FontAttributes = FontAttributes.None,
                IsPassword = true

            };

            Grid.SetRow(EntryConfirmPassword, 2);
            Grid.SetColumn(EntryConfirmPassword, 0);

            ButtonChangePassword = new Button
            {
                Text = "Submit",
                TextColor = Color.White,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.FromHex("#0583e5")
            };

            // This handler is the only path that starts a password change request.
            ButtonChangePassword.Clicked += ButtonChangePassword_Clicked;

            Grid.SetRow(ButtonChangePassword, 3);
            Grid.SetColumn(ButtonChangePassword, 0);


            GridChangePassword = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(1, GridUnitType.Star)
                    }
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition
                    {
                        // All four rows weigh 10 stars, so each gets an equal quarter of the grid
                        // height (10 of 40).
                        Height = new GridLength(10, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Star)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Star)
                    },
                },
                Children = {
                    EntryOldPassword, EntryNewPassword, EntryConfirmPassword, ButtonChangePassword
                }
            };

            // Wrapping the grid lets the form scroll when it is taller than the space left for it.
            ScrollViewChangePassword = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,

                Content = GridChangePassword
            };

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,

                Children = {
                   ScrollViewChangePassword
                }
            };
        }


        void ButtonChangePassword_Clicked(object sender, EventArgs e)
        {
            // Checks run in order: connectivity, then blank fields, then match; each failing check
            // returns before anything is subscribed or sent.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            // Whitespace-only input counts as blank, so "   " in any field stops here.
            if (string.IsNullOrWhiteSpace(EntryOldPassword.Text) || string.IsNullOrWhiteSpace(EntryNewPassword.Text) || string.IsNullOrWhiteSpace(EntryConfirmPassword.Text))
            {
                DisplayAlert("Oops!", "Please enter all details", "Ok");
                return;
            }

            // The untrimmed texts are compared, so "abc" and "abc " are reported as not matching
            // even though trimmed values are what get sent.
            if(EntryNewPassword.Text != EntryConfirmPassword.Text)
            {
                DisplayAlert("Oops!", "Passwords do not match", "Ok");
                return;
            }
            // Subscribed right before the request; the completion handler removes itself, so each
            // request adds exactly one subscription.
            accountClient.ChangePasswordCompleted += AccountClient_ChangePasswordCompleted;
            // Both passwords are trimmed before sending, and the user id and token are read from
            // stored settings and converted with ToString.
            accountClient.ChangePasswordAsync(Helper.GetSetting("UserId").ToString(), EntryOldPassword.Text.Trim(), EntryNewPassword.Text.Trim(), Helper.GetSetting("Token").ToString());
            // The indicator stays up until the completion handler hides it.
            UserDialogs.Instance.ShowLoading();
        }

        void AccountClient_ChangePasswordCompleted(object sender, ChangePasswordCompletedEventArgs e)
        {
            try
            {
                // A transport error and a false result are both treated as failure; because of
                // short-circuiting, Result is read only when Error is null.
                if (e.Error != null || !e.Result)
                {
                    // Posted to the main thread so the alert runs on the UI thread, whatever
                    // thread raises the completion event.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await DisplayAlert("Oops!", "Unable to change password, please try again", "Ok");
                    });
                }
                else
                {
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        // Stored settings, including the UserId and Token read on submit, are
                        // cleared so the user must sign in again.
                        Helper.ClearSettings();
                        // Assigning MainPage discards the current navigation stack and shows
                        // Login, which is given null, inside a new NavigationPage.
                        Application.Current.MainPage = new NavigationPage(new Login(null));
                    });
                }



                // Posted after the success or failure action, so the indicator is hidden and the
                // handler detached on the main thread in both outcomes.
                Device.BeginInvokeOnMainThread(() =>
                {
                    UserDialogs.Instance.HideLoading();

                    accountClient.ChangePasswordCompleted -= AccountClient_ChangePasswordCompleted;
                });

            }
            catch (Exception)
            {
            }
        }


    }
}
