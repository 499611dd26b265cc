/*
 * Builds a login page in code and drives a chain of asynchronous account-service calls from it.
 * Pressing Login checks connectivity and input, subscribes to the shared client's completion event
 * and starts a login request. Each completion handler moves its work onto the main thread,
 * branches on the result, and removes itself from the client afterwards. A result needing two-step
 * verification opens a verification page. A result with a token clears stored settings and asks
 * for a PIN; after the PIN is created the session values are saved, and the user is routed to
 * contacts or, via identity and then bank-detail lookups, to home. IsBusy keeps a second login
 * attempt from starting while one is in progress.
 */
using System;
using Xamarin.Forms;
using ElvaTor.Common;
using ElvaTor.Views.Home;
using Acr.UserDialogs;
using System.Net.NetworkInformation;
using ElvaTor.Models;
using Plugin.Connectivity;
using Acr.Settings;
using ElvaTor.Services;

namespace ElvaTor.Views.Account
{
    public class Login : ContentPage
    {
        Image ImageLogo;
        Entry EntryUserName, EntryPassword;
        Button ButtonLogin;
        Image ImageResetPassword;
        Label LabelResetPassword, LabelCreateAccount;
        Button ButtonCreate;
        Grid GridLogin;
        ScrollView ScrollViewLogin;
        /// <summary>
        /// Becomes true only after two-step verification succeeds or a PIN is created after login;
        /// nothing here resets it.
        /// </summary>
        public bool LoggedIn = false;
        /// <summary>
        /// One client instance serves the login, identity and bank-detail requests, so all their
        /// completion events are subscribed on this same object.
        /// </summary>
        readonly AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// A non-blank userName pre-fills the email/phone entry.
        /// </summary>
        public Login(string userName = null)
        {
            Title = "Login";
            InitializeComponent(userName);
        }
        /// <summary>
        /// The version check runs every time the page shows, including on return from the sign-up
        /// or reset pages.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await new Dashboard().CheckAppVersion();
        }
        /// <summary>
        /// Children are placed by row in a three-column grid whose middle column is 1 unit wide.
        /// The email and password icons share rows 2 and 3 with their entries and are end-aligned
        /// to sit over them.
        /// </summary>
        private void InitializeComponent(string userName = null)
        {
            BackgroundColor = Color.FromHex("#FBFBFB");
            ImageLogo = new Image
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Margin = new Thickness(0, 3, 0, 0),
                Source = "logo"
            };
            Grid.SetRow(ImageLogo, 0);
            Grid.SetColumn(ImageLogo, 0);
            Grid.SetColumnSpan(ImageLogo, 3);
            EntryUserName = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Placeholder = "Email or Phone",
                Keyboard = Keyboard.Email,
                Text = (string.IsNullOrWhiteSpace(userName)) ? "" : userName
            };
            Grid.SetRow(EntryUserName, 2);
            Grid.SetColumn(EntryUserName, 0);
            Grid.SetColumnSpan(EntryUserName, 3);
            Image ImageUserName = new Image
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                
                Source = "email",
                Margin = new Thickness(0, 3, 5, 12)
            };
            Grid.SetRow(ImageUserName, 2);
            Grid.SetColumn(ImageUserName, 0);
            Grid.SetColumnSpan(ImageUserName, 3);
            EntryPassword = new Entry
			{
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Placeholder = "Password",
				IsPassword = true
			};
			Grid.SetRow(EntryPassword, 3);
			Grid.SetColumn(EntryPassword, 0);
			Grid.SetColumnSpan(EntryPassword, 3);

			Image ImagePassword = new Image
            {
                HorizontalOptions=LayoutOptions.EndAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                Source = "resetpassword",
                Margin= new Thickness(0, 3, 3, 12)
            };
			Grid.SetRow(ImagePassword, 3);
			Grid.SetColumn(ImagePassword, 0);
			Grid.SetColumnSpan(ImagePassword, 3);
			ButtonLogin = new Button
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				Text = "Login",
				TextColor = Color.FromHex("#FFFFFF"),
				BackgroundColor = Color.FromHex("#0583e5")
			};
			Grid.SetRow(ButtonLogin, 4);
			Grid.SetColumn(ButtonLogin, 0);
			Grid.SetColumnSpan(ButtonLogin, 3);
			ButtonLogin.Clicked += ButtonLogin_ClickedAsync;
			ImageResetPassword = new Image
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				VerticalOptions = LayoutOptions.StartAndExpand,
				Source = "resetpassword"
			};
			Grid.SetRow(ImageResetPassword, 5);
			Grid.SetColumn(ImageResetPassword, 0);
			Grid.SetColumnSpan(ImageResetPassword, 1);
			LabelResetPassword = new Label
			{
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				Text = "Reset Password?",
				TextColor = Color.FromHex("#757575"),
                Margin=new Thickness(0,5,0,0)
			};
			Grid.SetRow(LabelResetPassword, 5);
			Grid.SetColumn(LabelResetPassword, 0);
			Grid.SetColumnSpan(LabelResetPassword, 3);
			TapGestureRecognizer tapResetPassword = new TapGestureRecognizer();
			tapResetPassword.Tapped += ResetPasswordTapGesture;
			LabelResetPassword.GestureRecognizers.Add(tapResetPassword);

			LabelCreateAccount = new Label
			{
				HorizontalOptions = LayoutOptions.End,
				VerticalOptions = LayoutOptions.Center,
				Text = "Don't have an account?",
				TextColor = Color.FromHex("#757575"),
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
			};
			Grid.SetRow(LabelCreateAccount, 9);
			Grid.SetColumn(LabelCreateAccount, 0);
			Grid.SetColumnSpan(LabelCreateAccount, 2);
			ButtonCreate = new Button
			{
				HorizontalOptions = LayoutOptions.StartAndExpand,
				VerticalOptions = LayoutOptions.Center,
				Text = "Sign up",
				TextColor = Color.White,
				BackgroundColor = Color.FromHex("#0583e5"),
			};
			Grid.SetRow(ButtonCreate, 9);
			Grid.SetColumn(ButtonCreate, 2);
			ButtonCreate.Clicked += ButtonCreate_Clicked;
            GridLogin = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition{ Width=new GridLength(1)},
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)},
                },
                RowDefinitions =
                {
                    new RowDefinition { Height=new GridLength(100, GridUnitType.Absolute)},//Logo
                    new RowDefinition { Height=new GridLength(25, GridUnitType.Absolute)},
                    new RowDefinition { Height=new GridLength(10, GridUnitType.Absolute)},//10
                    new RowDefinition { Height=new GridLength(25, GridUnitType.Absolute)},
                    new RowDefinition { Height=new GridLength(10, GridUnitType.Absolute)},//10
                    new RowDefinition { Height=new GridLength(25, GridUnitType.Absolute)},
                    new RowDefinition { Height=new GridLength(25, GridUnitType.Absolute)},
                    new RowDefinition { Height=new GridLength(25, GridUnitType.Absolute)},
                    new RowDefinition {Height=new GridLength(25, GridUnitType.Absolute)}
                }
            };

            GridLogin.Children.Add(ImageLogo);
            GridLogin.Children.Add(EntryUserName);
            GridLogin.Children.Add(ImageUserName);

            GridLogin.Children.Add(EntryPassword);
            GridLogin.Children.Add(ImagePassword);

            GridLogin.Children.Add(ButtonLogin);

            GridLogin.Children.Add(ImageResetPassword);
            GridLogin.Children.Add(LabelResetPassword);

            GridLogin.Children.Add(LabelCreateAccount);
            GridLogin.Children.Add(ButtonCreate);
            ScrollViewLogin = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Content = GridLogin
            };

            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { ScrollViewLogin }
            };
        }
        private async void ButtonLogin_ClickedAsync(object sender, EventArgs e)
        {
            // Ignores taps while an earlier attempt has not yet reset IsBusy.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            // When offline, only a toast is shown; the loading dialog is never opened, so only
            // IsBusy needs resetting.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                return;
            }
            UserDialogs.Instance.ShowLoading();
            
			try
			{
				// Both fields must be non-blank; only the user name is trimmed before sending.
				if (string.IsNullOrWhiteSpace(EntryUserName.Text) || string.IsNullOrWhiteSpace(EntryPassword.Text))
				{
					UserDialogs.Instance.HideLoading();
					await DisplayAlert("Error", "Please enter a valid Email ID / Mobile Number and Password", "ok");
					IsBusy = false;
					return;
				}
				// Subscribes before starting the request so the result cannot be missed; the
				// handler unsubscribes itself when done.
				accountClient.LoginAccountCompleted += AccountClient_LoginAccountCompleted;
				accountClient.LoginAccountAsync(EntryUserName.Text.Trim(), EntryPassword.Text,Helper.GetIpAddress(),"YOUR_API_TOKEN");

			}
			catch (Exception)
			{
				// Clears the busy flag and loading dialog before rethrowing so the page can accept
				// another attempt.
				IsBusy = false;
				UserDialogs.Instance.HideLoading();
				throw;
			}
		}

		private void ResetPasswordTapGesture(object sender, EventArgs e)
		{
			Navigation.PushAsync(new ResetPassword());
		}

		private void ButtonCreate_Clicked(object sender, EventArgs e)
		{
			SignUp signUpPage = new SignUp();
			// When the sign-up page closes, any user name it holds is copied into the entry.
			signUpPage.Disappearing += (a, i) =>
			{
				if (!string.IsNullOrWhiteSpace(signUpPage.UserName))
					EntryUserName.Text = signUpPage.UserName;
			};
			Navigation.PushAsync(signUpPage);
		}

		void AccountClient_LoginAccountCompleted(object sender, LoginAccountCompletedEventArgs e)
		{
			try
			{
				// The event may arrive off the UI thread, so all result handling and navigation is
				// queued to the main thread.
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (e.Error != null || e.Result == null)
					{
						await DisplayAlert("Oops!", "Unable to login, please try again", "Ok");
					}
					else if (e.Result != null && e.Result.Status == "2STEPVERIFY")
					{
						Verification verificationPage = new Verification(e.Result.UserId);
						verificationPage.Disappearing += async (a, m) =>
						{
							// Pops this page only once verification has finished successfully; a
							// finished but failed check shows a toast, and a still-running one
							// does nothing.
							if (!verificationPage.IsVerifying && verificationPage.IsVerified)
							{
								LoggedIn = true;
								await Navigation.PopAsync();
							}
							else if (!verificationPage.IsVerifying)
								UserDialogs.Instance.Toast("Unable to verify, please try again");
						};
						await Navigation.PushAsync(verificationPage);
					}
					else
					{
						if (e.Result == null || string.IsNullOrWhiteSpace(e.Result.Token))//error occured
						{
							await DisplayAlert("Oops!", "Unable to login, please try again", "Ok");
						}
                        else
                        {
                            // Clears all stored settings so no values from an earlier session
                            // remain before the new ones are written.
                            CrossSettings.Current.Clear();
                            CreatePin createPin = new CreatePin();
                            createPin.Disappearing += async (a, o) =>
                                {
                                    // Session values are saved only after a PIN exists; otherwise
                                    // nothing is stored and the user is told a PIN is required.
                                    if (createPin.IsPinCreated)
                                    {
                                        Helper.SetSetting("UserId", e.Result.UserId);
                                        Helper.SetSetting("Token", e.Result.Token);
                                        Helper.SetSetting("Validity", e.Result.Validity);
                                        Helper.SetSetting("Name", e.Result.Name);
                                        LoggedIn = true;

                                        if (e.Result.Status == "CONTACTVERIFY")
                                        {
                                            App.NavigateToHome(new Contacts());
                                            await DisplayAlert("Oops!", "Kindly verify your contacts", "Ok");
                                        }
                                        else
                                        {
                                            // Loads the identity status using the just-saved
                                            // UserId and Token.
                                            accountClient.GetUserIdentityAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());
                                            accountClient.GetUserIdentityCompleted += AccountClient_GetUserIdentityCompleted;

                                        }

                                    }
                                    else
                                    {
                                        await DisplayAlert("Oops!", "Kindly create PIN to do transactions and to protect your wallet", "Ok");
                                    }
                                };
                            // Hides the loading dialog before the modal PIN page opens so it can
                            // take input.
                            UserDialogs.Instance.HideLoading();
                            await Navigation.PushModalAsync(createPin);
                        }
					}

					// Runs after every branch, even while the PIN or verification page is still
					// open.
					IsBusy = false;
                    UserDialogs.Instance.HideLoading();
					accountClient.LoginAccountCompleted -= AccountClient_LoginAccountCompleted;
				});
			}
			catch (Exception)
			{
				// Only failures in queueing the work reach here; errors inside the queued code do
				// not.
				UserDialogs.Instance.HideLoading();
				DisplayAlert("Oops!", "Unable to login, please try again", "Ok");
				accountClient.LoginAccountCompleted -= AccountClient_LoginAccountCompleted;
			}
		}
		void AccountClient_GetUserIdentityCompleted(object sender, GetUserIdentityCompletedEventArgs e)
		{
			try
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (e.Error != null)
					{
						await DisplayAlert("Oops!", "Check your internet connection", "Ok");
						UserDialogs.Instance.HideLoading();
						IsBusy = false;
					}
					else if (e.Result != null)
					{
						// Saves the identity status, then chains to the bank-details lookup.
						Helper.SetSetting("IdCardStatus", e.Result.Status);
						accountClient.GetBankDetailsAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());
						accountClient.GetBankDetailsCompleted += AccountClient_GetBankDetailsCompleted;
					}
					else
					{
						// With no identity result, the status is stored as "-1" and the app root
						// is replaced by the bank-details page.
						Helper.SetSetting("IdCardStatus", "-1");
						Application.Current.MainPage = new BankDetails("0","");
					}
					accountClient.GetUserIdentityCompleted -= AccountClient_GetUserIdentityCompleted;
				});
			}
			catch (Exception ex)
			{
				// Any exception is swallowed; the ToString result is discarded.
				ex.ToString();
			}

		}
		void AccountClient_GetBankDetailsCompleted(object sender, GetBankDetailsCompletedEventArgs e)
		{
			try
			{
				Device.BeginInvokeOnMainThread(async () =>
				{
					if (e.Error != null)
					{
						await DisplayAlert("Oops!", "Check your internet connection", "Ok");
						UserDialogs.Instance.HideLoading();
						IsBusy = false;
					}
					else if (e.Result != null)
					{
						// A bank-details result is stored and the user is sent home; a missing
						// result stores "-1" and opens the bank-details page as the root.
						Helper.SetSetting("BankStatus", e.Result.Status);
						App.NavigateToHome(null);
					}
					else
					{
						Helper.SetSetting("BankStatus", "-1");
						Application.Current.MainPage = new BankDetails("0","");
					}
					accountClient.GetBankDetailsCompleted -= AccountClient_GetBankDetailsCompleted;
				});
			}
			catch (Exception ex)
			{
				ex.ToString();
			}
		}
	}
}
