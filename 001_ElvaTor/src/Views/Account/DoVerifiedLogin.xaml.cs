/*
 * Shows a one-time-password page that requests a code for the given contact as soon as it is
 * built, and on submit asks the account service to verify the entered code. Both service calls
 * follow one pattern: subscribe a completion handler, start the async call, then show a loading
 * overlay. Each handler moves to the main thread, reports any failure, hides the overlay and
 * unsubscribes itself. A successful verification clears stored settings and opens a PIN-creation
 * page modally, and the returned session values are saved and the app sent home only when that
 * page closes with a PIN created. IsBusy guards submits and IsAbleToSend throttles resend taps.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using ElvaTor.Services;
using Acr.UserDialogs;
using Plugin.Connectivity;
using ElvaTor.Common;

namespace ElvaTor.Views.Account
{
    public class DoVerifiedLogin : ContentPage
    {

        private Entry EntryOtp;
        private Button ButtonVerifyContact;

        /// <summary>
        /// Client taken from ClientManager for the account service type; shared by the send and
        /// verify calls, whose completion events are subscribed and removed around each request.
        /// </summary>
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        private readonly string UserId = "";

        private UserContact Contact = new UserContact();

        /// <summary>
        /// Set true only in the PIN page's Disappearing handler, once a PIN exists after a
        /// successful verification.
        /// </summary>
        public bool IsVerified;
        /// <summary>
        /// Cleared while the resend countdown runs so taps during it are ignored.
        /// </summary>
        private bool IsAbleToSend = true;
        public DoVerifiedLogin(string userId, UserContact contact)
        {
            Title = "OTP Verification";
            // Contact must be assigned before SendOTP below, because it is the value sent in the
            // OTP request.
            this.Contact = contact;
            this.UserId = userId;
            InitializeUI();
            SendOTP();
        }

        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");


            Label LabelMessage = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Enter OTP sent to your contact method",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

            EntryOtp = new Entry()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Placeholder = "Enter otp"
            };



            Label labelResendOTP = new Label()
            {
                Text = "Resend",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))

            };
            labelResendOTP.GestureRecognizers.Add(
                new TapGestureRecognizer()
                {
                    Command = new Command(async () =>
                    {
                        // A tap during the countdown returns here without sending.
                        if (!IsAbleToSend)
                        {
                            return;
                        }
                        SendOTP();
                        IsAbleToSend = false;
                        // Counts from 30 down to 1 at one-second steps, so the label reads "00:30"
                        // … "00:10", then "00:9" … "00:1" since the number is not zero-padded, and
                        // resend is allowed again after about 30 seconds.
                        for (int i = 30; i > 0; i--)
                        {
                            labelResendOTP.Text = "00:" + i;
                            await Task.Delay(1000);
                        }

                        labelResendOTP.Text = "Resend";
                        IsAbleToSend = true;
                    })
                });

            ButtonVerifyContact = new Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Verify",
                TextColor = Color.White,

                BackgroundColor = Color.FromHex("#0583e5"),
                CornerRadius = 7
            };

            ButtonVerifyContact.Clicked += ButtonSubmit_Clicked;

            var MainLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,

                Children =
                {
                    LabelMessage,

                    new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0,80,0,0),

                        Children =
                        {
                            EntryOtp,
                            labelResendOTP
                        }
                    },
                   
                    ButtonVerifyContact
                }
            };
            // Wraps the form in a padded vertical scroll view that fills the page.
            var stackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Padding = new Thickness(10),

                Children =
                {
                    new ScrollView()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Orientation = ScrollOrientation.Vertical,

                        Content = MainLayout
                    }
                }
            };
            Content = stackLayout;
        }


        private void ButtonSubmit_Clicked(object sender, EventArgs e)
        {
            // IsBusy stays true until the verify completion handler resets it, so taps while a
            // request is in flight return here.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            // Each early exit resets IsBusy; otherwise every later tap would return at the guard
            // above.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                return;
            }
            if (string.IsNullOrWhiteSpace(EntryOtp.Text))
            {
                DisplayAlert("Error", "Please enter a valid OTP", "ok");
                IsBusy = false;
                return;
            }
            // Subscribed per submit and removed in the handler, so one request triggers one
            // handler run.
            accountClient.DoVerifiedLoginCompleted += AccountClient_DoVerifiedLoginCompleted;
            accountClient.DoVerifiedLoginAsync(UserId, Contact, EntryOtp.Text.Trim(), "YOUR_API_KEY");
            UserDialogs.Instance.ShowLoading();

        }

        private void AccountClient_DoVerifiedLoginCompleted(object sender, DoVerifiedLoginCompletedEventArgs e)
        {

            // The completion event may arrive off the UI thread, so alerts, navigation and overlay
            // calls are marshalled to the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {

                // An error, a null result or a blank token all count as failure.
                if (e.Error != null || e.Result == null || string.IsNullOrWhiteSpace(e.Result.Token))
                {
                    await DisplayAlert("Oops!", "Unable to verify contact, please try again", "ok");
                }


                else
                {
                    // All stored settings are cleared before the new session's values are written.
                    Acr.Settings.CrossSettings.Current.Clear();
                    CreatePin createPin = new CreatePin();
                    // Runs when the modal PIN page closes; IsPinCreated decides whether the
                    // session is kept or the user is only warned.
                    createPin.Disappearing += async (a, i) =>
                    {
                        if (createPin.IsPinCreated)
                        {
                            Helper.SetSetting("UserId", e.Result.UserId);
                            Helper.SetSetting("Token", e.Result.Token);
                            Helper.SetSetting("Validity", e.Result.Validity);
                            Helper.SetSetting("Name", e.Result.Name);
                            IsVerified = true;
                            // A CONTACTVERIFY status sends the user home with the Contacts page
                            // and a prompt; any other status goes home with null.
                            if (e.Result.Status == "CONTACTVERIFY")
                            {
                                App.NavigateToHome(new Contacts());
                                await DisplayAlert("Oops!", "Kindly verify your contacts", "Ok");
                            }
                            else
                                App.NavigateToHome(null);
                        }
                        else
                        {
                            await DisplayAlert("Oops!", "Kindly create PIN to do transactions and to protect your wallet", "Ok");
                        }
                    };
                    // The overlay is hidden before the modal opens so it does not cover the PIN
                    // page.
                    UserDialogs.Instance.HideLoading();
                    await Navigation.PushModalAsync(createPin);
                }

                // Reached on both branches once the modal push completes, not when the PIN page
                // closes.
                IsBusy = false;
                UserDialogs.Instance.HideLoading();
                accountClient.DoVerifiedLoginCompleted -= AccountClient_DoVerifiedLoginCompleted;
            });
        }



        private void SendOTP()
        {
            // Without connectivity only a toast is shown and no request or loading overlay starts.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }
            accountClient.SendOTPOnContactCompleted += AccountClient_SendOTPOnContactCompleted;
            accountClient.SendOTPOnContactAsync(Contact, "YOUR_API_KEY");
            UserDialogs.Instance.ShowLoading();
        }

        private void AccountClient_SendOTPOnContactCompleted(object sender, SendOTPOnContactCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // The result is a boolean; false is reported the same way as a transport error.
                if (e.Error != null || !e.Result)
                {
                    await DisplayAlert("Oops!", "Unable to send OTP, please try again", "ok");
                }
                UserDialogs.Instance.HideLoading();
                accountClient.SendOTPOnContactCompleted -= AccountClient_SendOTPOnContactCompleted;
            });
        }
    }
}
