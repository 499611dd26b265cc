/*
 * Shows a form for bank name, account number, IFSC code and account holder name, and sends it
 * through the account service client. When opened with caller "Menu", it also fetches saved
 * details, fills the entries, shows an accepted or rejected icon, and keeps the record in
 * UserBankDetails and IsBankDetails; Save reads these to refuse edits to an accepted record. Both
 * service calls work through events: the call is started, a completion handler is attached, and
 * the handler switches to the main thread before touching controls or dialogs. After a successful
 * save or a Skip, PanCard and Caller decide the next page: "0" leads to UserIdCardDetails, and
 * other values lead to the dashboard or App.NavigateToHome.
 */
using System;
using ElvaTor.Common;
using ElvaTor.Services;
using Xamarin.Forms;

namespace ElvaTor.Views.Account
{
    public class BankDetails : ContentPage
    {
        /// <summary>
        /// These entries are fields because the fetch handler fills them and Save reads and then
        /// clears them.
        /// </summary>
        Entry EntryBankName, EntryAccountNumber, EntryIFSCCode, EntryAccountHolder;
        /// <summary>
        /// The status icon next to the hint text; it stays empty unless a fetched record is
        /// Accepted or Rejected.
        /// </summary>
        Image imageActive;
        Button ButtonSkip;

        /// <summary>
        /// One client per page instance, shared by GetBankDetails and Save, so both attach their
        /// completion handlers to this same object.
        /// </summary>
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// Set to true only after the fetch returns a non-null record; together with that record's
        /// Status it decides whether Save refuses to submit.
        /// </summary>
        private bool IsBankDetails;
        /// <summary>
        /// Compared with the string "0" to choose the page after a save or skip; an empty value
        /// counts as "not 0".
        /// </summary>
        string PanCard = "";
        /// <summary>
        /// Only the exact value "Menu" matters: it triggers the fetch, and it makes navigation push
        /// UserIdCardDetails instead of replacing the main page.
        /// </summary>
        string Caller = "";
        /// <summary>
        /// Starts as a new empty object so the null check in Save passes before any fetch; it is
        /// replaced by the fetched record when one arrives.
        /// </summary>
        UserBankDetails UserBankDetails = new UserBankDetails();
        /// <summary>
        /// BankDetailUIDesign must run before GetBankDetails because the fetch handler writes into
        /// the Entry fields and imageActive that it creates. With the default caller "", no fetch
        /// happens, IsBankDetails stays false, and Save is never blocked as an accepted record.
        /// </summary>
        public BankDetails(string pancard, string caller = "")
        {
            Title = "Account Verification";
            Caller = caller;
            PanCard = pancard;
            BankDetailUIDesign();
            if (caller == "Menu")
            {
                GetBankDetails();
            }
           
        }
        private void GetBankDetails()
        {
            // The call returns at once, and the outcome arrives through GetBankDetailsCompleted.
            // GetBankDetails is called only from the constructor, so one handler is attached per
            // page.
            accountClient.GetBankDetailsAsync(Helper.GetSetting("UserId").ToString(),Helper.GetSetting("Token").ToString());
            accountClient.GetBankDetailsCompleted += delegate (object o, GetBankDetailsCompletedEventArgs args)
            {
                string error = null;
               
                // Controls and alerts are updated on the main thread because the completion event
                // is not guaranteed to arrive on the UI thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // Closes the "Loading" overlay opened at the end of GetBankDetails, whatever
                    // the outcome.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    // Errors and cancellation both set a non-empty error, so one check covers
                    // both. The user sees a fixed connection message, not the error text.
                    if (args.Error != null)
                    {
                        error = args.Error.Message;
                    }
                    else if (args.Cancelled)
                    {
                        error = "Cancelled";
                    }

                    if (!String.IsNullOrEmpty(error))
                    {
                        await DisplayAlert("Oops!", "Unable to connect, please check your internet", "OK");
                    }
                    else
                    {
                        UserBankDetails result = args.Result;
                        // A null result means no saved details; IsBankDetails stays false, so Save
                        // can submit new ones.
                        if (result == null)
                        {
                            IsBankDetails = false;
                        }
                        else
                        {
                            
                            if (result != null)
                            {
                                // Keeps the record so Save can check its Status before allowing an
                                // edit.
                                UserBankDetails = result;
                                IsBankDetails = true;
                                this.EntryBankName.Text = result.BankName;
                                this.EntryAccountNumber.Text = result.AccountNumber;
                                this.EntryIFSCCode.Text = result.IFSCCode;
                                this.EntryAccountHolder.Text = result.OwnerName;
                                // Any status other than Accepted or Rejected leaves the icon empty
                                // and shows no alert.
                                if (result.Status == BankStatus.Accepted)
                                {
                                    imageActive.Source = Device.OnPlatform("Icons/greentick.png", "greentick.png", "Icons/greentick.png");
                                }
                                else if (result.Status == BankStatus.Rejected)
                                {
                                    imageActive.Source = Device.OnPlatform("Icons/redcross.png", "redcross.png", "Icons/redcross.png");
                                    await DisplayAlert("Your Bank details rejected !", "Please resubmit your bank details", "ok");
                                } 
                                // Stores the fetched status in settings under "BankStatus",
                                // whatever its value.
                                Helper.SetSetting("BankStatus", result.Status);
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                            }
                            Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        }
                    }
                });
            };
            // The overlay opens after the call and handler are in place; the handler's HideLoading
            // closes it.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Loading");


        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
        /// <summary>
        /// Builds the page in code. The order of the Children.Add calls at the end sets the
        /// top-to-bottom order: title, hint row, four label and entry pairs, Save, then Skip.
        /// </summary>
        private void BankDetailUIDesign()
        {
            ScrollView scrollView = new ScrollView();
            StackLayout stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#FBFBFB"),
                Padding = new Thickness(15)
            };

            Label label1 = new Label
            {
                Text = "BANK DETAILS",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Color.FromHex("#757575"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Margin = new Thickness(0, 5, 0, 0)
            };

            Label label2 = new Label()
            {
                Text = "Bank account name and id card name should be the same !",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.FromHex("#757575"),
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = TextAlignment.Start,
                Opacity = 0.8
            };

            // An empty source means no icon shows until the fetch sets one.
            imageActive = new Image
            {
                Source = "",
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 25

            };
            // A horizontal row puts the word-wrapped hint on the left and the status icon on the
            // right.
            StackLayout stackLayoutHeader = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.Transparent,
                Orientation = StackOrientation.Horizontal,
                Padding = new Thickness(5)
            };
            stackLayoutHeader.Children.Add(label2);
            stackLayoutHeader.Children.Add(imageActive);

            Label label3 = new Label
            {
                Text = "BANK NAME",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#757575"),
                Margin = new Thickness(0, 7, 0, 0),
                Opacity = 0.6
            };

            EntryBankName = new Entry
            {
                Placeholder = "Enter bank name",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.FromHex("#757575"),
                PlaceholderColor = Color.FromHex("#757575"),
                BackgroundColor = Color.FromHex("#FBFBFB"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 60,                
            };

            Label label4 = new Label
            {
                Text = "ACCOUNT NUMBER",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#757575"),
                Margin = new Thickness(0, 10, 0, 0),
                Opacity = 0.6
            };

            // The numeric keyboard only changes the on-screen keyboard. The 16-character cap in
            // EntryAccountNumber_TextChanged and Helper.CheckNumber in Save still apply to
            // whatever text gets in.
            EntryAccountNumber = new Entry
            {
                Placeholder = "Enter account number",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                PlaceholderColor = Color.FromHex("#757575"),
                TextColor = Color.FromHex("#757575"),
                BackgroundColor = Color.FromHex("#FBFBFB"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 60,
                Keyboard = Keyboard.Numeric

            };
            // Attached here so the length cap applies to typing and to the text the fetch handler
            // sets.
            EntryAccountNumber.TextChanged += EntryAccountNumber_TextChanged;
            Label label5 = new Label
            {
                Text = "IFSC CODE",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#757575"),
                Margin = new Thickness(0, 10, 0, 0),
                Opacity = 0.6
            };

            EntryIFSCCode = new Entry
            {
                Placeholder = "Enter ifsc code",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                PlaceholderColor = Color.FromHex("#757575"),
                TextColor = Color.FromHex("#757575"),
                BackgroundColor = Color.FromHex("#FBFBFB"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 60
            };

            Label label6 = new Label
            {
                Text = "ACCOUNT HOLDER NAME",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#757575"),
                Margin = new Thickness(0, 10, 0, 0),
                Opacity = 0.6
            };

            EntryAccountHolder = new Entry
            {
                Placeholder = "Enter full name",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                PlaceholderColor = Color.FromHex("#757575"),
                TextColor = Color.FromHex("#757575"),
                BackgroundColor = Color.FromHex("#FBFBFB"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 60
            };

            // EndAndExpand makes Save take the spare vertical space and sit low when the form is
            // shorter than the screen.
            Button ButtonSave = new Button
            {
                Text = "Save",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.EndAndExpand,
                HeightRequest = 60,
                TextColor = Color.FromHex("#FFFFFF"),
                Margin = new Thickness(0,15, 0, 0),                   
                BackgroundColor = Color.FromHex("#0583e5")
            };

            ButtonSave.Clicked += ButtonSave_Clicked;


            ButtonSkip = new Button
            {
                Text = "Skip",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 60,
                BackgroundColor = Color.FromHex("#E6E6E6"),
                TextColor = Color.FromHex("#757575"),
                IsVisible = true                
            };

            ButtonSkip.Clicked += ButtonSkip_Clicked;

            stackLayout.Children.Add(label1);
            stackLayout.Children.Add(stackLayoutHeader);
            stackLayout.Children.Add(label3);
            stackLayout.Children.Add(EntryBankName);
            stackLayout.Children.Add(label4);
            stackLayout.Children.Add(EntryAccountNumber);
            stackLayout.Children.Add(label5);
            stackLayout.Children.Add(EntryIFSCCode);
            stackLayout.Children.Add(label6);
            stackLayout.Children.Add(EntryAccountHolder);
            stackLayout.Children.Add(ButtonSave);
            stackLayout.Children.Add(ButtonSkip);
            scrollView.Content = stackLayout;
            Content = scrollView;

        }

        /// <summary>
        /// Leaves without saving. PanCard "0" leads to UserIdCardDetails: it is pushed onto the
        /// stack when the caller is "Menu", so back navigation returns here, and otherwise it
        /// replaces the main page. Any other PanCard, including "", replaces the main page with the
        /// Dashboard. Exceptions from navigation are caught and ignored.
        /// </summary>
        private void ButtonSkip_Clicked(object sender, EventArgs e)
        {
            try
            {
                if (PanCard == "0")
                {
                    if (Caller == "Menu")
                    {
                        Navigation.PushAsync(new UserIdCardDetails("Menu"));
                    }
                    else
                    {
                        Xamarin.Forms.Application.Current.MainPage = new UserIdCardDetails("");
                    }
                }
                else
                {
                    Xamarin.Forms.Application.Current.MainPage = new Home.Dashboard();
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Caps the account number at 16 characters. For example, typing a 17th digit sets the text
        /// back to the previous 16-digit value; that assignment raises TextChanged again with 16
        /// characters, which passes.
        /// </summary>
        private void EntryAccountNumber_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (e.NewTextValue.Length > 16)
            {
                EntryAccountNumber.Text = e.OldTextValue;
            }
        }

        /// <summary>
        /// Save runs in this order: refuse edits to an accepted record, check that all fields are
        /// filled, check the account number, check connectivity, then send. The loading overlay
        /// opens before the checks, so each early exit hides it again.
        /// </summary>
        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // This only blocks when the fetch returned a record with status Accepted. Pages not
            // opened from the menu never fetch, so they never block here.
            if (IsBankDetails && UserBankDetails != null && UserBankDetails.Status == BankStatus.Accepted)
            {
                // The alert is started without waiting for it; the return happens at once.
                DisplayAlert("Alert", "You can't edit Bank Details", "Ok");
                return;
            }
                try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading("Loading");
                // Whitespace-only text counts as empty, so a field holding "   " fails this check.
                if (string.IsNullOrWhiteSpace(EntryBankName.Text) || string.IsNullOrWhiteSpace(EntryAccountNumber.Text) || string.IsNullOrWhiteSpace(EntryIFSCCode.Text) || string.IsNullOrWhiteSpace(EntryAccountHolder.Text))
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    Acr.UserDialogs.UserDialogs.Instance.Alert("All fields are mandatory", "Info", "Ok");
                    IsBusy = false;
                    return;
                }
                // Checks the untrimmed text; the value sent is trimmed later.
                if (!Helper.CheckNumber(EntryAccountNumber.Text))
                {
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Invalid account number");
                    IsBusy = false;
                    return;
                }
                // Offline devices get an alert and send nothing; the overlay is hidden first.
                if (Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
                {
                    try
                    {
                        // Each value is trimmed before sending. For example, " HDFC " becomes
                        // "HDFC".
                        var bankDetails = new UserBankDetails
                        {
                            BankName = EntryBankName.Text.Trim(),
                            OwnerName = EntryAccountHolder.Text.Trim(),
                            IFSCCode = EntryIFSCCode.Text.Trim(),
                            AccountNumber = EntryAccountNumber.Text.Trim()
                        };
                        
                        // The request starts before its handler is attached below. Any exception
                        // thrown while setting up the request is caught by the inner catch, which
                        // hides the overlay.
                        accountClient.AddBankDetailsAsync(Helper.GetSetting("UserId").ToString(), bankDetails, Helper.GetSetting("Token").ToString());
                        // The handler is declared as null first so the delegate can refer to
                        // itself; C# needs the variable assigned before the lambda can use it.
                        EventHandler<AddBankDetailsCompletedEventArgs> addBankDetailsHandler = null;
                        addBankDetailsHandler = delegate (object o, AddBankDetailsCompletedEventArgs args)
                        {
                            // The handler removes itself on its first run, so each Save adds one
                            // handler and each completion removes one from the shared client.
                            accountClient.AddBankDetailsCompleted -= addBankDetailsHandler;
                            string error = null;
                            Device.BeginInvokeOnMainThread(async () =>
                            {
                                if (args.Error != null)
                                {
                                    error = args.Error.Message;
                                }
                                else if (args.Cancelled)
                                {
                                    error = "Cancelled";
                                }

                                // Failed or cancelled calls show a fixed connection message and
                                // leave the entries as they are, so the user can retry.
                                if (!String.IsNullOrEmpty(error))
                                {
                                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                    await DisplayAlert("Oops!", "Unable to connect, please check your internet", "OK");
                                }
                                else
                                {

                                    // Only a true result counts as success. The entries are
                                    // cleared and the alert is awaited before navigating, so the
                                    // user confirms the message before the page changes.
                                    if (args.Result == true)
                                    {
                                        EntryBankName.Text = "";
                                        EntryAccountNumber.Text = "";
                                        EntryIFSCCode.Text = "";
                                        EntryAccountHolder.Text = "";
                                        await DisplayAlert("Info", "Bank details submitted successfully", "OK");
                                        // Same routing as Skip for "0": push when the caller is
                                        // "Menu", otherwise replace the main page. Null, empty or
                                        // any other PanCard goes to App.NavigateToHome instead of
                                        // the Dashboard page that Skip uses.
                                        if (!string.IsNullOrEmpty(PanCard))
                                        {
                                            if (PanCard == "0")
                                            {
                                                if (Caller == "Menu")
                                                {
                                                    await Navigation.PushAsync(new UserIdCardDetails("Menu"));
                                                    
                                                }
                                                else
                                                {
                                                    Xamarin.Forms.Application.Current.MainPage = new UserIdCardDetails("");
                                                }
                                            }
                                            else
                                            {
                                                App.NavigateToHome();
                                            }
                                        }
                                        else
                                        {
                                            App.NavigateToHome();
                                        }
                                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                    }
                                    else
                                    {
                                        // A false result keeps the entered values, so the user can
                                        // resubmit after the toast.
                                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                                        Acr.UserDialogs.UserDialogs.Instance.Toast("Something wrongs..");
                                    }
                                }
                                // Runs after every branch, so the overlay is closed whether the
                                // call succeeded, failed or returned false.
                                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                            });
                        };
                        accountClient.AddBankDetailsCompleted += addBankDetailsHandler;
                    
                    }
                    catch (Exception)
                    {
                        // Covers exceptions raised while building the request or starting the
                        // call.
                        Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                        Acr.UserDialogs.UserDialogs.Instance.Toast("Something wrongs..");
                    }
                }
                else
                {
                    // Reached only when the connectivity check reports no connection; nothing is
                    // sent.
                    Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                    Acr.UserDialogs.UserDialogs.Instance.Alert("Please Check Your Internet Connection", "Info", "Ok");
                }
            }
            catch(Exception)
            {
            }
        }
    }
}
