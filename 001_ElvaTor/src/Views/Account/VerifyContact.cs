/*
 * Sends a one-time code to a chosen contact and checks the code the user types. The constructor
 * builds the UI and calls SendOTP at once, so a code is requested as soon as the page is created.
 * The Resend label sends again and then runs a 30-second countdown, guarded by IsAbleToSend. The
 * Verify button validates the entry and calls VerifyContactAsync with the stored "UserId" setting.
 * On success the completion handler sets IsVerified and pops the page. Each service call starts a
 * request and shows a loading overlay; its handler then reports on the main thread, hides the
 * overlay and unsubscribes.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using Acr.UserDialogs;
using ElvaTor.Services;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ElvaTor.Common;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;

namespace ElvaTor.Views.Account
{
    public class VerifyContact: ContentPage
    {
        Xamarin.Forms.Entry EntryOtp;
        Xamarin.Forms.Button ButtonVerifyContact;

        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// The placeholder instance is replaced by the constructor argument. This object is sent
        /// both when requesting a code and when verifying one.
        /// </summary>
        UserContact Contact = new UserContact();

        /// <summary>
        /// Set to true only after the service confirms the code, and before the page is popped, so
        /// a caller reading it when this page disappears sees the result.
        /// </summary>
        public bool IsVerified = false;
        /// <summary>
        /// False during the resend countdown; taps on Resend are ignored until it returns to true.
        /// </summary>
        bool IsAbleToSend = true;


        public VerifyContact(UserContact contact)
        {
            Title = "Verify Contact";

            Contact = contact;

            InitializeUI();
            // The return value is ignored here. If the device is offline only a toast appears, and
            // the user can request a code with Resend.
            SendOTP();
        }

        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");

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
                VerticalOptions = LayoutOptions.Center,
                Placeholder = "Enter otp"
            };

            var labelResendOTP = new Xamarin.Forms.Label { Text = "Resend", HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label)) };

            labelResendOTP.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    // Taps during the countdown do nothing.
                    if (!IsAbleToSend)
                    {
                        return;
                    }

                    // When SendOTP returns false (offline), no countdown starts and Resend stays
                    // usable immediately.
                    if (!SendOTP())
                        return;
                    IsAbleToSend = false;
                    // Thirty one-second steps: the label reads "00:30", "00:29" and so on down to
                    // "00:1" (no zero padding, so i = 5 shows "00:5"), then goes back to "Resend".
                    for (int i = 30; i > 0; i--)
                    {
                        labelResendOTP.Text = "00:" + i.ToString();
                        // Awaiting the delay keeps the UI responsive; the method resumes on the
                        // captured UI context, where the label text is changed.
                        await Task.Delay(1000);
                    }
                    labelResendOTP.Text = "Resend";
                    IsAbleToSend = true;
                })
            });

            ButtonVerifyContact = new Xamarin.Forms.Button()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Verify",
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#0583e5"),
                CornerRadius = 7
            };

            ButtonVerifyContact.Clicked += ButtonSubmit_Clicked;

            StackLayout stackTop = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Children = {
                    LabelEnter,
                    new StackLayout()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Orientation = StackOrientation.Horizontal,
                        Margin = new Thickness(0, 80, 0, 0),
                        Children = {
                            EntryOtp,
                            labelResendOTP
                        }
                    } ,
                    ButtonVerifyContact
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
        /// The page's IsBusy property works as a re-entry guard. It is cleared on each early return
        /// and in the completion handler, so a second tap while a verification is running does
        /// nothing.
        /// </summary>
        private void ButtonSubmit_Clicked(object sender, EventArgs e)
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            // Empty or whitespace-only input is rejected locally; the alert is not awaited.
            if (string.IsNullOrWhiteSpace(EntryOtp.Text))
            {
                DisplayAlert("Oops!", "Please enter a valid OTP", "Ok");
                IsBusy = false;
                return;
            }

            if (!CrossConnectivity.Current.IsConnected)
            {
                DisplayAlert("Oops!", "Unable to connect, please check internet connection", "Ok");
                IsBusy = false;
                return;
            }

            accountClient.VerifyContactCompleted += AccountClient_VerifyContactCompleted;
            // The user id comes from the "UserId" app setting via Helper.GetSetting, not from the
            // contact. The typed code is trimmed before sending.
            accountClient.VerifyContactAsync(Helper.GetSetting("UserId").ToString(), Contact, EntryOtp.Text.Trim(), "YOUR_ACCESS_KEY");
            UserDialogs.Instance.ShowLoading("Verifying..");
        }

        private void AccountClient_VerifyContactCompleted(object sender, VerifyContactCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A false result is handled the same as an error: the page stays open for another
                // try.
                if (e.Error != null || e.Result == false)
                {
                    await DisplayAlert("Oops!", "Unable to verify contact, please try again", "ok");
                }
                else
                {
                    // Set before PopAsync so the flag is already true when the page disappears.
                    IsVerified = true;

                    await Navigation.PopAsync();
                }

                IsBusy = false;
                UserDialogs.Instance.HideLoading();
                // Unsubscribing means the next Verify tap adds exactly one handler.
                accountClient.VerifyContactCompleted -= AccountClient_VerifyContactCompleted;
            });
        }

        /// <summary>
        /// Returns true once the request has started, not once the code is delivered. The delivery
        /// outcome is reported only by AccountClient_SendOTPOnContactCompleted.
        /// </summary>
        private bool SendOTP()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return false;
            }

            // Removing before adding keeps at most one subscription. This matters when the
            // constructor's send has not completed before the first Resend tap.
            accountClient.SendOTPOnContactCompleted -= AccountClient_SendOTPOnContactCompleted;
            accountClient.SendOTPOnContactCompleted += AccountClient_SendOTPOnContactCompleted;
            accountClient.SendOTPOnContactAsync(Contact, "YOUR_ACCESS_KEY");
            UserDialogs.Instance.ShowLoading();
            return true;
        }

        private void AccountClient_SendOTPOnContactCompleted(object sender, SendOTPOnContactCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                // On success nothing is shown apart from the overlay closing.
                if (e.Error != null || e.Result == false)
                {
                    await DisplayAlert("Oops!", "Unable to send OTP, please try again", "ok");
                }

                UserDialogs.Instance.HideLoading();
                accountClient.SendOTPOnContactCompleted -= AccountClient_SendOTPOnContactCompleted;
            });
        }
    }
}
