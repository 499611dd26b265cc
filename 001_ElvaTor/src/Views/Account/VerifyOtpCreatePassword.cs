/*
 * Resets a password from a one-time code. The user enters the code and the new password twice. On
 * submit the input is checked in order: all fields filled, both passwords equal, device online. A
 * UserContact is then built from the user name and CreatePasswordAsync is called. The completion
 * handler runs on the main thread and either shows an alert or pushes a Login page with the same
 * user name; then it hides the overlay and unsubscribes. No code is requested from this page; the
 * typed one is sent as entered, trimmed.
 */
using System;
using System.Linq;

using Xamarin.Forms;
using Acr.UserDialogs;
using ElvaTor.Services;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ElvaTor.Common;
using Plugin.Connectivity;

namespace ElvaTor.Views.Account
{
    public class VerifyOtpCreatePassword: ContentPage
    {
        Xamarin.Forms.Entry EntryOtp;
        Xamarin.Forms.Entry EntryNewPassword;
        Xamarin.Forms.Entry EntryRetypePassword;
        Xamarin.Forms.Button ButtonSubmit;

        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// Used as a contact value: treated as an email when it contains "@", otherwise as an SMS
        /// number. It is also passed on to the Login page.
        /// </summary>
        string UserName;

        public VerifyOtpCreatePassword(string userName)
        {
            this.UserName = userName;

            InitializeUI();
        }

        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");

            Xamarin.Forms.Label LabelVerification = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "OTP Verification",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label))
            };

            Xamarin.Forms.Label LabelEnter = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Enter OTP sent to your contact method",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label))
            };

            EntryOtp = new Xamarin.Forms.Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Enter OTP"
            };


            // IsPassword masks both password entries, so a typing mismatch can only be caught by
            // the comparison on submit.
            EntryNewPassword = new Xamarin.Forms.Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Enter new password",
                IsPassword = true
            };

            EntryRetypePassword = new Xamarin.Forms.Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Placeholder = "Retype new password",
                IsPassword = true
            };

            ButtonSubmit = new Xamarin.Forms.Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Submit",
                TextColor = Color.White,
                CornerRadius = 7,
                BackgroundColor = Color.FromHex("#0583e5")
            };

            // The only action on the page; all validation and the service call happen in this
            // handler.
            ButtonSubmit.Clicked += ButtonSubmit_ClickedAsync;

            StackLayout stackTop = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    LabelVerification,
                    LabelEnter,
                    EntryOtp,
                    EntryNewPassword,
                    EntryRetypePassword,
                    ButtonSubmit
                }
            };

            StackLayout stack = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),
                Children = {
                    new ScrollView() {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = ScrollOrientation.Vertical,
                        Content = stackTop
                    }
                }
            };

            //Add StackLayout to the page
            Content = stack;
        }

        /// <summary>
        /// Each check that fails shows a message and returns before any service call, so the
        /// overlay is never left open by validation.
        /// </summary>
        private async void ButtonSubmit_ClickedAsync(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(EntryOtp.Text) || string.IsNullOrWhiteSpace(EntryNewPassword.Text) || string.IsNullOrWhiteSpace(EntryRetypePassword.Text))
            {
                await DisplayAlert("Oops!", "Please enter all details", "Ok");
                return;
            }

            // The comparison uses the untrimmed text, while the trimmed value is sent. So "abc "
            // and "abc" do not match, but "abc " typed twice matches and "abc" is sent.
            if (EntryNewPassword.Text != EntryRetypePassword.Text)
            {
                await DisplayAlert("Oops!", "Passwords do not match", "Ok");
                return;
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            var contact = new UserContact()
            {
                Contact = UserName,
                ContactType = UserName.Contains("@") ? UserContactType.Email : UserContactType.SmsNumber
            };

            // Remove-then-add keeps a single subscription when Submit is tapped again before an
            // earlier request completes.
            accountClient.CreatePasswordCompleted -= AccountClient_CreatePasswordCompleted;
            accountClient.CreatePasswordCompleted += AccountClient_CreatePasswordCompleted;
            accountClient.CreatePasswordAsync(contact, EntryOtp.Text.Trim(), EntryNewPassword.Text.Trim(), "YOUR_ACCESS_KEY");
            UserDialogs.Instance.ShowLoading();
        }

        private void AccountClient_CreatePasswordCompleted(object sender, CreatePasswordCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A false result is handled the same as an error, and the entered values stay in
                // place for another try.
                if (e.Error != null || !e.Result)
                {
                    await DisplayAlert("Oops!", "Unable to change password, please try again", "Ok");
                }
                else
                {
                    // Login is pushed on top rather than this page being popped, so this page
                    // remains below it in the navigation stack.
                    await Navigation.PushAsync(new Login(UserName));
                }

                UserDialogs.Instance.HideLoading();
                // Removed here so a later submit starts with no handler attached beyond the one it
                // adds.
                accountClient.CreatePasswordCompleted -= AccountClient_CreatePasswordCompleted;
            });
        }
    }
}
