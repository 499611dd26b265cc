/*
 * Builds a page in code for withdrawing a chosen fiat coin to the user's bank account. It fetches
 * the coin list and fills a picker whose item order matches `FiatCoins`, so the selected index
 * picks the coin everywhere. Each selection change reloads bank details, balance and withdrawal
 * fees and clears the amount entry. Typing an amount previews the fee and the net amount. The
 * Transfer button checks approval, contact verification, fees and balance, then submits the net
 * amount. Bank details and contact verification arrive through completion events that are
 * marshalled to the UI thread and write shared fields that the Transfer button reads later.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;

using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using ElvaTor.OrdersApi;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTor.Views.Wallet
{
    /// <summary>
    /// Code-built page with no XAML layout; `InitializeUi` creates every control and assigns
    /// `Content`.
    /// </summary>
    class CreateBankWithdrawal : ContentPage
    {
        /// <summary>
        /// Starts as an empty instance and is replaced only when `GetBalances` gets a non-null
        /// result. The Transfer button compares the entered amount against its `AvailableBalance`.
        /// </summary>
        WalletBalance FiatWalletBalance = new WalletBalance();
        /// <summary>
        /// Picker items are added in this collection's order, so
        /// `PickerSelectedWalletType.SelectedIndex` indexes straight into it when reading
        /// `CoinType` and `CoinAbbreviation`.
        /// </summary>
        ObservableCollection<CryptoCoin> FiatCoins = new ObservableCollection<CryptoCoin>();

        /// <summary>
        /// Created in `InitializeUi` after the connectivity check, so it stays null if the device
        /// is offline when the page is built.
        /// </summary>
        Picker PickerSelectedWalletType;
        Label LabelConfirmedBalance;
        Entry EntryCoinAmount;

        /// <summary>
        /// Value labels for the live preview, written by `EntryCoinAmount_TextChanged` and reset to
        /// "0" on empty, zero, negative or unparsable input.
        /// </summary>
        Label LabelAmountRecieved;
        Label LabelFees;
        Label LabelCoinsToWithdraw;
        /// <summary>
        /// Null until `GetCoinFees` succeeds for the selected coin. `Fees` is used as a percentage
        /// and `MinimumFees` as a floor in both fee calculations.
        /// </summary>
        WithdrawFees WithdrawFees;

        /// <summary>
        /// Value labels for the bank account, filled only by the handler in `GetUserBankDetails`
        /// when it gets a result.
        /// </summary>
        Label LabelOwnerName;
        Label LabelBankName;       
        Label LabelAccountNumber;      
        Label LabelIfscCode;      
        Label LabelBankStatus;

        /// <summary>
        /// Set or cleared by the bank-details completion handler. Transfer is refused unless it is
        /// non-null with status `Accepted`, and a stored account number makes later
        /// `GetUserBankDetails` calls return early.
        /// </summary>
        Services.UserBankDetails UserBankAccountDetails;

        /// <summary>
        /// Defaults to false and is set only by the contact-check completion handler, which runs
        /// only after bank details load successfully.
        /// </summary>
        bool IsUserContactVerified;
        public CreateBankWithdrawal()
        {
            // The returned task is not awaited, so the constructor returns while the coin list is
            // still being fetched and the page has no content until it arrives.
            InitializeUi();
        }
        /// <summary>
        /// Runs each time the page is shown, including on return from the history page, so the
        /// selection is reset and the balance refetched on every appearance.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // `GetBalances` also hides this indicator in its `finally` block.
            UserDialogs.Instance.ShowLoading(message: "Loading..");
            // Make initial Selection On picker   
            if (this.PickerSelectedWalletType != null)
                this.PickerSelectedWalletType.SelectedIndex = 0;
            // When the picker is unselected, `GetBalances` writes "0" to the balance label instead
            // of calling the server.
            await GetBalances();
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Represents UI items of page   
        /// </summary> 
        public async Task InitializeUi()
        {
            // Any exception from building the page, including the coin fetch, ends in the
            // connectivity toast in the `catch` block.
            try
            {
                // Returns before any control is created, so `Content` is never set and every
                // control field stays null.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsBusy = false;
                    return;
                }
                //  Picker to select  coin type  
                PickerSelectedWalletType = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, WidthRequest = 60, HeightRequest = 60, TextColor = Color.Black, SelectedIndex = 0, Title = "Select", BackgroundColor = Color.FromHex("#FBFBFB"), Margin = new Thickness(1) };

                // Fetches coins from server    
                this.FiatCoins = await Common.Clients.GetCoinsClient().GetFiatCoinsAsync("YOUR_COIN_API_KEY");

                // Returning here leaves the page without content and without the selection handler
                // attached.
                if (FiatCoins == null || FiatCoins.Count == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Toast("Unable to get coin types, kindly try again");
                    return;
                }
                else
                {
                    // Iterates for each coin which user can redrawn and adds to picker    
                    foreach (var CryptoCoin in this.FiatCoins)
                    {
                        // Adding names in collection order keeps picker index i pointing at
                        // `FiatCoins[i]`.
                        this.PickerSelectedWalletType.Items.Add(CryptoCoin.CoinName);
                    };

                    // Event for selected index changed     
                    PickerSelectedWalletType.SelectedIndexChanged += new EventHandler(PickerSelectedWalletType_SelectedIndexChanged);

                }

                // Shows "-" until `GetBalances` writes the available balance, or "0" when no coin
                // is selected.
                this.LabelConfirmedBalance = new Label
                {
                    Text = "-",
                    TextColor = Color.FromHex("#0583e5"),
                    FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 7,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.CenterAndExpand,
                    HorizontalTextAlignment = TextAlignment.Center,
                    Margin = new Thickness(0, 12, 0, 0)
                };

                // The page title label doubles as a link: tapping it opens the withdrawal history
                // page.
                var LabelBankWithdrawals = new Label
                {
                    Text = "Bank Withdrawals",
                    FontAttributes = FontAttributes.Bold,
                    HorizontalOptions = LayoutOptions.End,
                    HorizontalTextAlignment = TextAlignment.End

                };
                var TapGestureRecognizer = new TapGestureRecognizer();
                TapGestureRecognizer.Tapped += TapGestureRecognizer_Tapped;
                LabelBankWithdrawals.GestureRecognizers.Add(TapGestureRecognizer);

                // Captions and value labels come in pairs, and each pair is placed one after the
                // other in the layout below.
                var LabelAccountHolderName = new Label
                {
                    Text = "Account holder name :",                    
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelOwnerName = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold                   
                };
                // This local caption shares its name with the `LabelBankName` field; the layout
                // uses `this.LabelBankName` for the value label the bank handler writes.
                var LabelBankName = new Label
                {
                    Text = "Bank name :",
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelBankName = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                var LabelAccountNo = new Label
                {
                    Text = "Account number:",
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelAccountNumber = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                // Same naming overlap as the bank name: the local is the caption,
                // `this.LabelIfscCode` is the value label.
                var LabelIfscCode = new Label
                {
                    Text = "Ifsc code:",
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelIfscCode = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                var LabelStatus = new Label
                {
                    Text = "Status:",
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelBankStatus = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };

                // Entry to get   coin amount     
                this.EntryCoinAmount = new Entry
                {
                    Placeholder = "Amount to transfer",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    TextColor = Color.Black,
                    BackgroundColor = Color.FromHex("#FBFBFB"),
                    VerticalOptions = LayoutOptions.Start,
                    HorizontalTextAlignment = TextAlignment.Start,
                    HeightRequest = 60,
                    Margin = new Thickness(1),
                    Keyboard = Keyboard.Numeric
                };

                // Recomputes the fee and net preview on every edit, including when the selection
                // handler clears the text.
                EntryCoinAmount.TextChanged += EntryCoinAmount_TextChanged;

                var LabelRecieving = new Label
                {
                    Text = "Amount you'll recieve :",
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelAmountRecieved = new Label
                {

                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold,
                };

                var LabelFeesTitle = new Label
                {
                    Text = "Fees :",
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelFees = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                // Caption text says coins, but the preview writes the entered fiat amount plus the
                // coin abbreviation into the matching value label.
                var LabelCoinsToWithdraw = new Label
                {
                    Text = "Coins to withdraw  :",
                    HorizontalOptions = LayoutOptions.Start,
                    LineBreakMode = LineBreakMode.WordWrap
                };
                this.LabelCoinsToWithdraw = new Label
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold,
                };               

                // Button TO create withdrawal request.      
                var ButtonCreateWithdrawal = new Button
                {
                    Text = "Transfer",
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    HeightRequest = 60,
                    Margin = new Thickness(0, 30, 0, 0),
                    BackgroundColor = Color.FromHex("#0583e5"),
                    TextColor = Color.FromHex("#FFFFFF")
                };
                // All validation and submission happens in `ButtonCreateWithdrawal_Clicked`.
                ButtonCreateWithdrawal.Clicked += ButtonCreateWithdrawal_Clicked;

                // Main view that holds all items  
                var MainContainer = new ScrollView
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Content = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10),

                        Children =
                        {
                             LabelBankWithdrawals,
                             PickerSelectedWalletType,
                             new StackLayout
                             {
                                 HorizontalOptions = LayoutOptions.FillAndExpand,
                                 VerticalOptions = LayoutOptions.FillAndExpand,
                                 HeightRequest = 140,
                                 Padding = new Thickness(10),
                                 Children =
                                 {
                                     new StackLayout
                                     {
                                         // Negative left, right and top margins pull the blue
                                         // header band over the parent's 10-unit padding so it
                                         // spans the box edge to edge.
                                         HorizontalOptions = LayoutOptions.FillAndExpand,
                                         VerticalOptions = LayoutOptions.Fill,
                                         HeightRequest = 30,
                                         Margin = new Thickness(-10, -17, -10, 0),
                                         BackgroundColor = Color.FromHex("#0583e5"),
                                         Children =
                                         {
                                             new Label
                                             {
                                                 Text = "Wallet Available Balance",
                                                 TextColor = Color.FromHex("#FFFFFF"),
                                                 FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                 HorizontalOptions = LayoutOptions.StartAndExpand,
                                                 VerticalOptions = LayoutOptions.Fill,
                                                 Margin = new Thickness(10,0)
                                             }
                                         }
                                     },

                                     LabelConfirmedBalance
                                 }
                             },                             
                             LabelFeesTitle,
                             LabelFees,
                             LabelRecieving,
                             LabelAmountRecieved,
                             LabelCoinsToWithdraw,     
                             EntryCoinAmount,
                             LabelAccountHolderName,
                             LabelOwnerName,
                             LabelBankName,
                             this.LabelBankName,
                             LabelAccountNo,
                             LabelAccountNumber,
                             LabelIfscCode,
                             this.LabelIfscCode,
                             LabelStatus,
                             LabelBankStatus,
                             ButtonCreateWithdrawal
                        }
                    }

                };

                // Displays inner content  
                this.Content = MainContainer;

                // Reapplies the first selection now that items exist and the handler is attached;
                // if the index changes, the bank, balance and fee loads run.
                PickerSelectedWalletType.SelectedIndex = 0;
                // Not awaited; the request is only started here, and the labels fill in when its
                // completion event fires.
                GetUserBankDetails();
            }
            catch(Exception ey)
            {
                // Every failure while building the page produces this same connectivity message,
                // whatever the real cause.
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
            }
        }

        /// <summary>
        /// Method to navigate to withdrawal history page   
        /// </summary> 
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // Pushes onto the page's navigation stack; failures, such as a missing navigation
            // host, become a toast.
            try
            {
                await Navigation.PushAsync(new BankWithdrawals());
            }
            catch (Exception ey)
            {
                UserDialogs.Instance.Toast("Unable to load page, try again");
            }
        }


        /// <summary>
        /// Method to create withdraw request Manually.   
        /// </summary> 
        private async void ButtonCreateWithdrawal_Clicked(object sender, EventArgs e)
        {
            // `IsBusy` blocks a second tap while a request is in flight. The `finally` block
            // resets it even after the early returns below.
            if (IsBusy)
                return;
            IsBusy = true;
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsBusy = false;
                    return;
                }

                // Bank details must have loaded and have status `Accepted`. A failed or
                // still-pending load leaves the field null, which also lands here.
                if (UserBankAccountDetails == null || UserBankAccountDetails.Status != Services.BankStatus.Accepted)
                {
                    await DisplayAlert("Your bank details must be approved", "before initiating bank withdrawal", "Ok");
                    IsBusy = false;
                    return;
                }
                //Validates if amount is entered by user     
                if (string.IsNullOrEmpty(EntryCoinAmount.Text))
                {
                    // Checked before the coin selection, so an empty amount is reported first.
                    UserDialogs.Instance.Toast("Enter amount to withdraw");
                    return;
                }

                //Validates if user has selected Coin Type     
                if (PickerSelectedWalletType.SelectedIndex == -1)
                {
                    UserDialogs.Instance.Toast("Select coin type");
                    return;
                }

                //Validates if amount is numeric    
                decimal EnteredAmount = 0.0m;
                // `TryParse` follows the device's current culture for decimal and group
                // separators.
                bool IsAmount = Decimal.TryParse(EntryCoinAmount.Text, out EnteredAmount);
                if (!IsAmount)
                {
                    UserDialogs.Instance.Toast("Enter valid amount to withdraw");
                    return;
                }
                //Fees Calculation      
                decimal FeesCalculation = (EnteredAmount * WithdrawFees.Fees) / 100;
                // Percentage fee with a minimum. With `Fees` 2 and `MinimumFees` 10: entering 100
                // gives 2, raised to 10, net 90; entering 1000 gives 20, net 980.
                FeesCalculation = Math.Max(FeesCalculation, WithdrawFees.MinimumFees);

                //Validation if amount after fees is greater than zero     
                if ((EnteredAmount - FeesCalculation) <= 0)
                {
                    // Rejects amounts the fee would swallow. With minimum fee 10, entering 10
                    // leaves a net of 0 and is refused here.
                    UserDialogs.Instance.Toast("Enter valid amount to withdraw");
                    return;
                }

                //Verifies whether user has enough balance before initiating request     
                if (FiatWalletBalance.AvailableBalance < EnteredAmount)
                {
                    // The full entered amount is checked against the balance, because the net sent
                    // plus the fee adds up to it.
                    UserDialogs.Instance.Toast("Balance is low to process the request");
                    return;
                }
                              

                var WithdrawClient = Common.Clients.GetWalletsClient();
                // The picker index maps directly into `FiatCoins` because both were filled in the
                // same order.
                var CoinType = FiatCoins[PickerSelectedWalletType.SelectedIndex].CoinType;


                // The flag is set only by the contact check that follows a successful bank-details
                // load, so it stays false if that chain has not finished or has failed.
                if (!IsUserContactVerified)
                {
                    UserDialogs.Instance.Toast("Kindly verify your contacts before placing a withdrawal request");
                    return;
                }
                // Sends the net amount after the fee. `UserId` and `Token` come from stored
                // settings and are converted with `ToString`.
                bool IsSuccessResult = await WithdrawClient.CreatewithdrawalRequestAsync(Common.Helper.GetSetting("UserId").ToString(), Common.Helper.GetSetting("Token").ToString(),
                    new WithdrawalRequest
                    {
                        Amount = EnteredAmount - FeesCalculation,
                        CoinType = CoinType,
                        UserId = Common.Helper.GetSetting("UserId").ToString()
                    });
                if (IsSuccessResult)
                {
                    UserDialogs.Instance.Toast("Withdraw request has been initiated, it may take upto 2 hrs for completion.");
                    // Refreshes the stored and displayed balance so a repeated Transfer checks
                    // against the new figure.
                    await GetBalances();
                }
                else
                {
                    UserDialogs.Instance.Toast("Unable to create withdrawl request, kindly try again.");
                }
            }
            catch (Exception ey)
            {
                // Network or service exceptions from the request end here; `finally` still clears
                // `IsBusy`.
                UserDialogs.Instance.Toast("Unable to create request, kindly try again");
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Method to calculate coins amount and process text change event.   
        /// </summary> 
        private void EntryCoinAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Empty text or a literal "0" resets all three preview labels without parsing or
                // needing fees.
                if (String.IsNullOrEmpty(e.NewTextValue)||(e.NewTextValue =="0"))
                {
                    LabelCoinsToWithdraw.Text = "0";
                    LabelAmountRecieved.Text = "0";
                    LabelFees.Text = "0"; 
                    return;
                }
               
                // `Convert.ToDecimal` throws on text like "." or "1.2.3"; the `catch` block then
                // zeroes the labels and shows a toast.
                decimal EntredFiatAmount = Convert.ToDecimal(e.NewTextValue);            
                // Covers negative input and forms of zero such as "0.00", which pass the string
                // check above.
                if(EntredFiatAmount <= 0)
                {
                    LabelCoinsToWithdraw.Text = "0";
                    LabelAmountRecieved.Text = "0";
                    LabelFees.Text = "0";
                    return;
                }
                
                // Fees load only after a selection change, so typing before `GetCoinFees` finishes
                // or after it fails gives this prompt instead of a preview.
                if (PickerSelectedWalletType.SelectedIndex == -1 || WithdrawFees == null)
                {
                    UserDialogs.Instance.Toast("Select coin type");
                    return;
                }

                // Same formula as the Transfer handler: with `Fees` 2 and `MinimumFees` 10, typing
                // 250 shows fee 10 and receives 240; typing 1000 shows fee 20 and receives 980.
                decimal FeesCalculation = (EntredFiatAmount * WithdrawFees.Fees) / 100;
                FeesCalculation = Math.Max(FeesCalculation, WithdrawFees.MinimumFees);

                // Each label adds the selected coin's `CoinAbbreviation`. The net can show as zero
                // or negative here, because only Transfer rejects it.
                LabelCoinsToWithdraw.Text = EntredFiatAmount + " " + FiatCoins[PickerSelectedWalletType.SelectedIndex].CoinAbbreviation;
                LabelFees.Text = (FeesCalculation) + " " + FiatCoins[PickerSelectedWalletType.SelectedIndex].CoinAbbreviation;
                LabelAmountRecieved.Text = (EntredFiatAmount-FeesCalculation) + " " + FiatCoins[PickerSelectedWalletType.SelectedIndex].CoinAbbreviation;
            }
            catch (Exception ey)
            {
                // Clears the preview so stale figures are never shown after a parse or lookup
                // failure.
                LabelCoinsToWithdraw.Text = "0";
                LabelAmountRecieved.Text = "0";
                LabelFees.Text = "0";
                UserDialogs.Instance.Toast("Unable to process, kindly try again");
            }
        }

        /// <summary>
        /// Event occurs on Picker Selected Index Changed    
        /// </summary> 
        private async void PickerSelectedWalletType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Order matters: details, balance and fees load for the new coin first. Clearing the
            // entry then fires `TextChanged` with empty text, which zeroes the preview.
            try
            {
                UserDialogs.Instance.ShowLoading(message: "Loading..");
                // Returns early once an account number is cached, so switching coins normally does
                // not refetch bank details.
                await GetUserBankDetails();
                // `GetBalances` hides the loading indicator in its `finally` block, so the
                // indicator closes before the fee lookup finishes.
                await GetBalances();
                await GetCoinFees();
                EntryCoinAmount.Text = "";
                UserDialogs.Instance.HideLoading();
            }
            catch (Exception ex)
            {
                // A failure in any of the three loads produces this same balance message.
                UserDialogs.Instance.Toast("Unable to get balance, kindly try again");
            }
        }
        /// <summary>
        /// Uses the event-based async pattern: the method subscribes a completion handler, starts
        /// the request and returns at once, so awaiting it does not wait for the bank data.
        /// </summary>
        public async Task GetUserBankDetails()
        {

            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                return;
            }

            // Caches the result: once an account number is stored, later calls skip the server. A
            // null or blank account number triggers a fresh request.
            if(UserBankAccountDetails != null &&  ! string.IsNullOrEmpty(UserBankAccountDetails.AccountNumber))
            {
                return;
            }

            // The same client instance must be used for subscribing, starting and unsubscribing,
            // which is why it is captured in the lambda.
            var accountClient = Common.Clients.GetAccountsClient();
            // Declared as null first so the lambda can refer to its own variable when it
            // unsubscribes.
            EventHandler<Services.GetBankDetailsCompletedEventArgs> bankDetailsHandler = null;
            bankDetailsHandler = (sender, e) =>
            {
                // Completion may arrive off the UI thread, and the handler updates labels and
                // shows alerts, so the work is marshalled to the main thread.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    try
                    {
                        if (e.Error != null)
                        {
                            // Clearing the field makes Transfer show the approval alert rather
                            // than use stale details.
                            UserBankAccountDetails = null;
                            await DisplayAlert("Oops!", "Unable to get bank details, kindly try again", "OK");
                        }
                        else if (e.Cancelled || e.Result == null)
                        {
                            UserBankAccountDetails = null;
                            await DisplayAlert("Oops!", "Unable to get bank details, kindly try again", "OK");
                        }
                        else
                        {
                            UserBankAccountDetails = e.Result;
                            LabelOwnerName.Text = UserBankAccountDetails.OwnerName;
                            LabelBankName.Text = UserBankAccountDetails.BankName;
                            LabelAccountNumber.Text = UserBankAccountDetails.AccountNumber;
                            LabelIfscCode.Text = UserBankAccountDetails.IFSCCode;
                            // Only `Accepted` is shown as "Approved"; any other status is shown by
                            // its enum name.
                            if(UserBankAccountDetails.Status != Services.BankStatus.Accepted)
                            {
                                LabelBankStatus.Text = UserBankAccountDetails.Status.ToString();
                            }
                            else
                            {
                                LabelBankStatus.Text = "Approved";
                            }
                            
                            // Not awaited; the contact check runs only after bank details load
                            // successfully, which is the only way `IsUserContactVerified` can
                            // become true.
                            CheckUserContactVerification();
                            // The handler removes itself after a successful result.
                            accountClient.GetBankDetailsCompleted -= bankDetailsHandler;
                        }
                    }
                    catch (Exception ex)
                    {
                        UserDialogs.Instance.Toast("Unable to get bank details, kindly try again");
                    }
                });
            };
            // Subscribes before starting the request so the completion event cannot fire before a
            // handler is attached.
            accountClient.GetBankDetailsCompleted += bankDetailsHandler;
            accountClient.GetBankDetailsAsync(Common.Helper.GetSetting("UserId").ToString(), Common.Helper.GetSetting("Token").ToString());
        }

        /// <summary>
        /// Same event pattern as bank details: it starts the request and returns before
        /// `IsUserContactVerified` is set.
        /// </summary>
        public async Task CheckUserContactVerification()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsBusy = false;
                    return;
                }

                var accountClient = Common.Clients.GetAccountsClient();
                EventHandler<Services.CheckUserContactsIfVerifiedCompletedEventArgs> contactsHandler = null;
                contactsHandler = (sender, e) =>
                {
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        try
                        {
                            // On error or cancellation the flag keeps its previous value and the
                            // handler stays subscribed.
                            if (e.Error != null || e.Cancelled)
                            {
                                await DisplayAlert("Oops!", "Unable to get contact details, kindly try again", "OK");
                            }
                            else
                            {
                                // The service's boolean answer becomes the gate checked by the
                                // Transfer button.
                                IsUserContactVerified = e.Result;
                                accountClient.CheckUserContactsIfVerifiedCompleted -= contactsHandler;
                            }
                        }
                        catch (Exception ex)
                        {
                            UserDialogs.Instance.Toast("Unable to get contact details, kindly try again");
                        }
                    });
                };
                accountClient.CheckUserContactsIfVerifiedCompleted += contactsHandler;

                // Called with the stored `UserId` and `Token` plus an API key argument; the result
                // comes back through `contactsHandler`.
                accountClient.CheckUserContactsIfVerifiedAsync(Common.Helper.GetSetting("UserId").ToString(), Common.Helper.GetSetting("Token").ToString(), "YOUR_API_KEY");
            }

            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
            }
        }

        /// <summary>
        /// Method to get balance of selected coin  
        /// </summary> 
        public async Task GetBalances()
        {
            // Called from `OnAppearing`, the selection handler and after a successful withdrawal.
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsBusy = false;
                    return;
                }
                //Validates if user has selected Coin Type    
                if (PickerSelectedWalletType.SelectedIndex == -1)
                {
                    // With no selection there is no coin to query, so the label shows "0" while
                    // `FiatWalletBalance` keeps its previous value.
                    LabelConfirmedBalance.Text = "0";                   
                    return;
                }
                //Fetches fiat balance for current user     
                var FiatCoin = FiatCoins[PickerSelectedWalletType.SelectedIndex];
                var CoinType = FiatCoin.CoinType;

                // Arguments are user id, coin type and token, in that order.
                var Result = await Common.Clients.GetWalletsClient().GetUserWalletBalanceAsync(Common.Helper.GetSetting("UserId").ToString(), CoinType, Common.Helper.GetSetting("Token").ToString());
                // A null result leaves both `FiatWalletBalance` and the label unchanged, so an
                // earlier coin's figures can remain.
                if (Result == null)
                {
                    UserDialogs.Instance.Toast("Unable to load, please try again!");

                }
                else
                {
                    //Stores wallet balance for operations   
                    FiatWalletBalance = Result;

                    //Displays Wallet Balance on UI  
                    LabelConfirmedBalance.Text = Result.AvailableBalance.ToString();
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("Unable to load, please try again!");
            }
            finally
            {
                // Runs on every path, so it closes any loading indicator the caller opened.
                UserDialogs.Instance.HideLoading();

            }


        }

        /// <summary>
        /// Method to get Withdraw fees for selected fiat coins    
        /// </summary> 
        public async Task GetCoinFees()
        {
            try
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsBusy = false;
                    return;
                }

                var walletsClient = Common.Clients.GetWalletsClient();
                //Validates if user has selected Coin Type    
                if (PickerSelectedWalletType.SelectedIndex == -1)
                {
                    // Writes the balance label rather than any fee field; `WithdrawFees` keeps
                    // whatever it held before.
                    LabelConfirmedBalance.Text = "0";
                    return;
                }

                // `CoinType` is cast to `WalletType` here, while the balance and withdrawal calls
                // pass it without a cast.
                var CoinType = (WalletType)FiatCoins[PickerSelectedWalletType.SelectedIndex].CoinType;

                //Fetches withdraw fees and updates properties     
                this.WithdrawFees = await walletsClient.GetCoinWithdrawFeesAsync(CoinType, Common.Helper.GetSetting("UserId").ToString(), Common.Helper.GetSetting("Token").ToString());

                // The null result is stored, so until a later selection change succeeds, the
                // preview prompts to select a coin type.
                if (WithdrawFees == null)
                {
                    UserDialogs.Instance.Toast("Unable to get coin fees, kindly try again");
                }
            }
            catch (Exception ex)
            {
                // Exceptions leave `WithdrawFees` as it was before the call, which may be fees for
                // the previously selected coin.
                UserDialogs.Instance.Toast("Unable to get coin fees, kindly try again");
            }

        }




    }
}
