/*
 * Collects a name and an id-card number and submits them as a UserIdentity through AccountClient,
 * or lets the user skip. The save handler checks connectivity and both fields, then subscribes a
 * one-time handler to the add-identity completion event, shows a loading message and starts the
 * call. That handler hides the message on the main thread and either alerts on failure or confirms
 * and leaves. Where the page leaves to depends on the caller string given to the constructor:
 * "Menu" pops back, and any other value goes to the home page.
 */
using System;
using Acr.UserDialogs;
using ElvaTor.Common;
using ElvaTor.Services;
using Plugin.Connectivity;
using Xamarin.Forms;

namespace ElvaTor.Views.Account
{
    public class UserIdCardDetails : ContentPage
    {
        Entry EntryName, EntryIdCardNumber;
        AccountClient AccountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        string Caller = "";

        public UserIdCardDetails(string caller)
        {
            Title = "Id Card Details";
            Caller = caller;
            InitializeUI();
        }

        private void InitializeUI()
        {
            EntryName = new Entry { Placeholder = "Name on id card", HorizontalOptions = LayoutOptions.FillAndExpand };
            EntryIdCardNumber = new Entry { Placeholder = "Id card number", HorizontalOptions = LayoutOptions.FillAndExpand };

            Button ButtonSave = new Button
            {
                Text = "Save",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex("#FFFFFF"),
                BackgroundColor = Color.FromHex("#0583e5")
            };
            ButtonSave.Clicked += ButtonSave_Clicked;

            Button ButtonSkip = new Button
            {
                Text = "Skip",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                BackgroundColor = Color.FromHex("#E6E6E6"),
                TextColor = Color.FromHex("#757575")
            };
            // Skip leaves the same way a successful save does, without sending anything.
            ButtonSkip.Clicked += async (s, e) => await GoBack();

            Content = new StackLayout
            {
                Padding = new Thickness(15),
                Children =
                {
                    new Label { Text = "ID CARD DETAILS", HorizontalOptions = LayoutOptions.Center, TextColor = Color.FromHex("#757575") },
                    EntryName, EntryIdCardNumber, ButtonSave, ButtonSkip
                }
            };
        }

        private async void ButtonSave_Clicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }
            // Input made only of whitespace counts as empty; the values sent are trimmed.
            if (string.IsNullOrWhiteSpace(EntryName.Text) || string.IsNullOrWhiteSpace(EntryIdCardNumber.Text))
            {
                await DisplayAlert("Oops!", "All fields are mandatory", "Ok");
                return;
            }

            var identity = new UserIdentity
            {
                Name = EntryName.Text.Trim(),
                IdCardNumber = EntryIdCardNumber.Text.Trim()
            };

            // The handler removes itself on its first call, so repeated saves do not pile up
            // handlers on the event.
            EventHandler<AddUserIdentityCompletedEventArgs> addCompleted = null;
            addCompleted = (s, args) =>
            {
                AccountClient.AddUserIdentityCompleted -= addCompleted;
                Device.BeginInvokeOnMainThread(async () =>
                {
                    UserDialogs.Instance.HideLoading();
                    // A transport error and a false result both keep the page open for another
                    // try.
                    if (args.Error != null || !args.Result)
                    {
                        await DisplayAlert("Oops!", "Unable to submit id card details, please try again", "Ok");
                        return;
                    }
                    await DisplayAlert("Info", "Id card details submitted successfully", "OK");
                    await GoBack();
                });
            };
            AccountClient.AddUserIdentityCompleted += addCompleted;
            // Shown after subscribing and before the call starts, so the completion handler finds
            // the message up and can hide it.
            UserDialogs.Instance.ShowLoading("Loading");
            AccountClient.AddUserIdentityAsync(Helper.GetSetting("UserId").ToString(), identity, Helper.GetSetting("Token").ToString());
        }

        private async System.Threading.Tasks.Task GoBack()
        {
            // Ordinal, case-sensitive comparison: "menu" would go to the home page.
            if (Caller == "Menu")
                await Navigation.PopAsync();
            else
                App.NavigateToHome();
        }
    }
}
