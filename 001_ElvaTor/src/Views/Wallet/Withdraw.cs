/*
 * Lets a user withdraw a crypto coin. The user picks a coin and, where the coin has them, a
 * network; types an amount in coin or in a fiat currency; types or scans a receiver address; sees
 * the fee; confirms with a PIN; and the coins are sent through the wallet client. The constructor
 * builds the UI and starts loading currency rates. OnAppearing loads balances and the coin list,
 * then selects a coin, and that selection handler loads network options, balance labels, fee
 * settings and the coin rate. The two amount entries convert into each other using CoinRate and
 * the chosen currency's Rate, and two flags suppress the echoed TextChanged events.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ElvaTor.Common;
using ElvaTor.OrdersApi;
using ElvaTor.Views.Account;
using Xamarin.Forms;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace ElvaTor.Views.Wallet
{
    /// <summary>
    /// Page built in code; its controls are fields so the event handlers can read and update them
    /// after InitializeUi creates them.
    /// </summary>
    class Withdraw : ContentPage
    {
        /// <summary>
        /// Kept in a field so the scan-result handler can stop scanning on the same page instance
        /// it pushed.
        /// </summary>
        ZXingScannerPage scanPage;
        Entry EntryAmountInCurrency;
        Picker PickerSelectedWalletType, PickerSelectedNetworkType;
        StackLayout StackLayoutNetworkType;
        Label LabelConfirmedBalance, LabelUnconfirmedBalance;
        Entry EntryCoinAmount, EntryCoinAddress;
        Label LabelCommission;
        Image QRCodeLogo;
        Picker PickerSelectCurrency;
        /// <summary>
        /// Rate of the selected coin, multiplied into coin amounts to get currency amounts; stays 0
        /// until GetCoinRate first succeeds.
        /// </summary>
        decimal CoinRate;
        string QRCodeAddress;
        /// <summary>
        /// Rates in the same order as the PickerSelectCurrency items, so the picker's SelectedIndex
        /// indexes this list in the conversion handlers; ShowCurrencies replaces the instance.
        /// </summary>
        ObservableCollection<CurrencyRate> Currencies = new ObservableCollection<CurrencyRate>();
        /// <summary>
        /// Balances fetched by GetBalances; once this list is non-empty, later GetBalances calls
        /// return at once.
        /// </summary>
        ObservableCollection<CryptoCoinBalance> WalletBalances = new ObservableCollection<CryptoCoinBalance>();
        /// <summary>
        /// Item source of PickerSelectedWalletType, so that picker's SelectedIndex is an index into
        /// this list.
        /// </summary>
        ObservableCollection<CryptoCoin> CryptoCoins = new ObservableCollection<CryptoCoin>();
        Helper helper = new Helper();
        /// <summary>
        /// Set just before the currency handler writes EntryCoinAmount, so the TextChanged that
        /// write raises is swallowed instead of converting back; the coin handler clears it when it
        /// consumes that event.
        /// </summary>
        bool IsCoinAmountChanging = false;
        /// <summary>
        /// Mirror of IsCoinAmountChanging, set before EntryAmountInCurrency is written by code and
        /// cleared by the currency entry's handler.
        /// </summary>
        bool IsCurrencyChanging = false;

        /// <summary>
        /// Chosen coin, set by the wallet picker handler; it is cast to CoinType by underlying
        /// value for the fee, rate and send calls.
        /// </summary>
        WalletType WithdrawCoinType;
        /// <summary>
        /// Percentage fee and minimum fee for the chosen coin; null until GetCoinCommission first
        /// finishes, and ShowCommission does nothing while it is null.
        /// </summary>
        WithdrawFees CoinWithdrawFees;
        /// <summary>
        /// Network passed to SendCoinAsync; set from the network picker, or set to Own when the
        /// chosen coin lists no networks.
        /// </summary>
        Network Network;

        /// <summary>
        /// These three strings serve both as the network picker's item texts and as the keys the
        /// network handler compares against to map a selection back to a Network value.
        /// </summary>
        public string ERC20 { get; set; } = "ERC20";
        public string BEP20 { get; set; } = "BEP20";
        public string Evvira { get; set; } = "Evvira";

        /// <summary>
        /// Builds the controls, then loads currency rates only when online; ShowCurrencies is
        /// started without being awaited, so the constructor returns before the rates arrive.
        /// </summary>
        public Withdraw()
        {
            Title = "Withdraw";
            InitializeUi();
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
            }
            else
            {
                ShowCurrencies();
            }
        }
        /// <summary>
        /// Each appearance shows a spinner around GetBalances; that method fetches only while no
        /// balances are loaded, so coming back from the PIN or scanner page does not refetch after
        /// a successful load.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            UserDialogs.Instance.ShowLoading("Loading..");
            await GetBalances();
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Creates the controls held in fields, wires their events and assembles the layout:
        /// balance card, coin picker, a network row that stays hidden until a coin with networks is
        /// chosen, coin amount, currency amount with currency picker, address with QR icon, fee
        /// label and send button.
        /// </summary>
        public void InitializeUi()
        {
            // Both balance labels show "-" until a coin with a matching balance is selected.
            LabelConfirmedBalance = new Label
            {
                Text = "-",
                TextColor = Color.FromHex("#0583e5"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 7,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 12, 0, 0)
            };
            LabelUnconfirmedBalance = new Label
            {
                Text = "-",
                TextColor = Color.FromHex("#0583e5"),
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)) + 7,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(0, 12, 0, 0)
            };
            // ItemDisplayBinding shows each CryptoCoin's CoinName as the item text.
            PickerSelectedWalletType = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                WidthRequest = 60,
                HeightRequest = 60,
                TextColor = Color.Black,
                SelectedIndex = 0,
                Title = "Select coin",
                ItemDisplayBinding = new Binding("CoinName"),
                BackgroundColor = Color.FromHex("#FBFBFB"),
                Margin = new Thickness(1),
            };
            // Choosing a coin drives the loading of its networks, balances, fees and rate.
            PickerSelectedWalletType.SelectedIndexChanged += PickerSelectedWalletType_SelectedIndexChanged;
            EntryCoinAmount = new Entry
            {
                Placeholder = "Amount to withdraw",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                BackgroundColor = Color.FromHex("#FBFBFB"),
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 60,
                Margin = new Thickness(1),
                Keyboard = Keyboard.Numeric
            };
            // Editing the coin amount recalculates the currency amount; the currency entry does
            // the reverse.
            EntryCoinAmount.TextChanged += EntryCoinAmount_TextChanged;
            PickerSelectCurrency = new Picker
            {
                HorizontalOptions = LayoutOptions.Fill,
                WidthRequest = 60,
                VerticalOptions = LayoutOptions.Start,
                HeightRequest = 60,
                BackgroundColor = Color.FromHex("#FBFBFB"),
                TextColor = Color.Black,
                SelectedIndex = 0
            };
            // Also raised when ShowCurrencies sets the initial selection.
            PickerSelectCurrency.SelectedIndexChanged += PickerSelectCurrency_SelectedIndexChanged;
            PickerSelectedNetworkType = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 60,
                BackgroundColor = Color.FromHex("#FBFBFB"),
                TextColor = Color.Black,
            };
            PickerSelectedNetworkType.SelectedIndexChanged += PickerSelectedNetworkType_SelectedIndexChanged;
            EntryAmountInCurrency = new Entry
            {
                Placeholder = "Amount in currency",
                BackgroundColor = Color.FromHex("#FBFBFB"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Start,
                HorizontalTextAlignment = TextAlignment.Start,
                HeightRequest = 60,
                Keyboard = Keyboard.Numeric
            };
            EntryAmountInCurrency.TextChanged += EntryAmountInCurrency_TextChanged;
            EntryCoinAddress = new Entry
            {
                Placeholder = "Receiver's wallet address",
                BackgroundColor = Color.FromHex("#FBFBFB"),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Black,
                VerticalOptions = LayoutOptions.Fill,
                HorizontalTextAlignment = TextAlignment.Start,
            };
            LabelCommission = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                TextColor = Color.Gray,
                HorizontalTextAlignment = TextAlignment.Start,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            QRCodeLogo = new Image
            {
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Start,
                HeightRequest = 50,
                VerticalOptions = LayoutOptions.Center,
                Source = "qr.png",
                Margin = new Thickness(0, 0, 3, 0),
            };
            // Tapping the QR image opens the scanner, which fills the address entry.
            TapGestureRecognizer QRTapGesture = new TapGestureRecognizer();
            QRTapGesture.Tapped += QRTapGesture_Tapped;
            QRCodeLogo.GestureRecognizers.Add(QRTapGesture);
            // Hidden by default; the wallet picker handler shows it only for coins that list
            // networks.
            StackLayoutNetworkType = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0.8),
                Orientation = StackOrientation.Horizontal,
                HeightRequest = 60,
                Children = { PickerSelectedNetworkType },
                IsVisible = false,
            };
            Button ButtonSend = new Button
            {
                Text = "WITHDRAW",
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HeightRequest = 60,
                Margin = new Thickness(0, 30, 0, 0),
                BackgroundColor = Color.FromHex("#0583e5"),
                TextColor = Color.FromHex("#FFFFFF")
            };
            ButtonSend.Clicked += ButtonSend_Clicked;
            ScrollView scrollView = new ScrollView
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
                        new Frame
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(10,7),
                            Margin = new Thickness(0,15,0,0),
                            CornerRadius = 10,
                            BackgroundColor = Color.FromHex("#FBFBFB"),
                            Content = new StackLayout
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                Children =
                                {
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
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalOptions = LayoutOptions.Fill,
                                                HeightRequest = 30,
                                                Margin = new Thickness(-20,-17,-20,0),
                                                BackgroundColor = Color.FromHex("#0583e5"),
                                                Children =
                                                {
                                                    new Label
                                                    {
                                                        Text = "Bitkin Wallet Confirmed Balance",
                                                        TextColor = Color.FromHex("#FFFFFF"),
                                                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                                        VerticalOptions = LayoutOptions.Fill,
                                                        Margin = new Thickness(10, 0 )
                                                    }
                                                }
                                            },
                                            LabelConfirmedBalance
                                        }
                                    },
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
                                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                                VerticalOptions = LayoutOptions.Fill,
                                                HeightRequest = 30,
                                                Margin = new Thickness(-20,-17,-20,0),
                                                BackgroundColor = Color.FromHex("#0583e5"),
                                                Children =
                                                {
                                                    new Label
                                                    {
                                                        Text = "Bitkin Unconfirmed Balance",
                                                        TextColor = Color.FromHex("#FFFFFF"),
                                                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                                                        HorizontalOptions = LayoutOptions.StartAndExpand,
                                                        VerticalOptions = LayoutOptions.Fill,
                                                        Margin = new Thickness(10, 0 )
                                                    }
                                                }
                                            },
                                            LabelUnconfirmedBalance
                                        }
                                    }
                                }
                            }
                        },
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(0.8),
                            Orientation= StackOrientation.Horizontal,
                            HeightRequest = 60,
                            Children =
                            {
                                PickerSelectedWalletType
                            }
                        },
                        StackLayoutNetworkType,
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            Padding = new Thickness(2),
                            Orientation= StackOrientation.Horizontal,
                            HeightRequest = 60,
                            Children =
                            {
                                EntryCoinAmount
                            }
                        },
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            Orientation = StackOrientation.Horizontal,
                            HeightRequest = 60,
                            Padding = new Thickness(2),
                            Children =
                            {
                                EntryAmountInCurrency,
                                new StackLayout
                                {
                                    HorizontalOptions = LayoutOptions.End,
                                    VerticalOptions = LayoutOptions.Fill,
                                    Padding = new Thickness(0.8),
                                    Orientation= StackOrientation.Horizontal,
                                    HeightRequest = 60,
                                    Children =
                                    {
                                        PickerSelectCurrency
                                    }
                                }
                            }
                        },
                        new StackLayout
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            Orientation = StackOrientation.Horizontal,
                            HeightRequest = 60,
                            Padding = new Thickness(2),
                            Children =
                            {
                                EntryCoinAddress,
                                QRCodeLogo
                            }
                        },
                        LabelCommission,
                        ButtonSend
                    }
                }
            };
            Content = scrollView;
        }

        /// <summary>
        /// Index 0 is the "Select network type" placeholder, so only real choices change Network; a
        /// text that matches none of the three labels leaves Network unchanged.
        /// </summary>
        private void PickerSelectedNetworkType_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (PickerSelectedNetworkType.SelectedIndex > 0)
            {
                if (PickerSelectedNetworkType.SelectedItem.ToString() == ERC20)
                {
                    Network = Network.Ethereum;
                }
                else if (PickerSelectedNetworkType.SelectedItem.ToString() == BEP20)
                {
                    Network = Network.BinanceSC;
                }
                else if (PickerSelectedNetworkType.SelectedItem.ToString() == Evvira)
                {
                    Network = Network.EvviRa;
                }
            }
        }

        /// <summary>
        /// Runs whenever the coin selection changes, including the SelectedIndex = 1 set in code by
        /// GetBalances. It sets the coin type, rebuilds the network choices and shows the matching
        /// balances. It then awaits the fee and the rate in turn, and amounts typed before they
        /// arrive still use the previous coin's values.
        /// </summary>
        async void PickerSelectedWalletType_SelectedIndexChanged(object sender, EventArgs e)
        {
            // A negative index means nothing is selected, and Bitkin is then used as the coin
            // type.
            if (PickerSelectedWalletType.SelectedIndex < 0)
            {
                WithdrawCoinType = WalletType.Bitkin;
            }
            else
            {
                WithdrawCoinType = (WalletType)CryptoCoins[PickerSelectedWalletType.SelectedIndex].CoinType;
            }
            if (CryptoCoins != null && CryptoCoins.Count > 0)
            {
                CryptoCoin SelectedCryptoCoin = CryptoCoins[PickerSelectedWalletType.SelectedIndex];
                if (SelectedCryptoCoin != null && SelectedCryptoCoin.Networks != null && SelectedCryptoCoin.Networks.Count > 0)
                {
                    // Items are rebuilt from scratch each time: the placeholder at 0, then one
                    // label per recognised network in the coin's order. Networks other than the
                    // three known ones add no item.
                    StackLayoutNetworkType.IsVisible = true;
                    PickerSelectedNetworkType.Items.Clear();
                    PickerSelectedNetworkType.Items.Add("Select network type");
                    for (int i = 0; i < SelectedCryptoCoin.Networks.Count; i++)
                    {
                        if (SelectedCryptoCoin.Networks[i] == Network.Ethereum)
                        {
                            PickerSelectedNetworkType.Items.Add(ERC20);
                        }
                        else if (SelectedCryptoCoin.Networks[i] == Network.BinanceSC)
                        {
                            PickerSelectedNetworkType.Items.Add(BEP20);
                        }
                        else if (SelectedCryptoCoin.Networks[i] == Network.EvviRa)
                        {
                            PickerSelectedNetworkType.Items.Add(Evvira);
                        }
                    }
                    // Selecting the placeholder raises the network handler, which ignores index 0,
                    // so Network keeps its old value until the user picks one; ButtonSend_Clicked
                    // refuses to send while the visible picker is still at 0.
                    PickerSelectedNetworkType.SelectedIndex = 0;
                }
                else
                {
                    StackLayoutNetworkType.IsVisible = false;
                    // Coins without networks are sent on Own.
                    Network = Network.Own;
                }
            }
            // Takes the first balance whose Coin equals the chosen type; with no match the labels
            // keep their previous text.
            CryptoCoinBalance SelectedCryptoBalance = null;
            foreach (var CryptoBalance in WalletBalances)
            {
                if (CryptoBalance.Coin == WithdrawCoinType)
                {
                    SelectedCryptoBalance = CryptoBalance;
                    break;
                }
            }
            if (SelectedCryptoBalance != null)
            {
                // F8 prints eight decimals, so 1.5 becomes "1.50000000" before the coin
                // abbreviation is appended.
                LabelConfirmedBalance.Text = SelectedCryptoBalance.Balance.AvailableBalance.ToString("F8") + " "
             + SelectedCryptoBalance.CoinAbbreviation;
                LabelUnconfirmedBalance.Text = SelectedCryptoBalance.Balance.PendingBalance.ToString("F8") + " "
              + SelectedCryptoBalance.CoinAbbreviation;
            }
            await GetCoinCommission();
            await GetCoinRate();
        }

        /// <summary>
        /// Converts a typed currency amount into a coin amount: coin = currency / CoinRate / Rate
        /// of the chosen currency. With 100 typed, CoinRate 50 and Rate 2, the coin entry becomes
        /// 100 / 50 / 2 = "1.00000000".
        /// </summary>
        void EntryAmountInCurrency_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // This event came from a code write by another handler; the flag is consumed and
                // the event skipped so the two entries do not keep updating each other.
                if (IsCurrencyChanging)
                {
                    IsCurrencyChanging = false;
                    return;
                }
                // Nothing is converted when the text is blank or unchanged.
                if (e.OldTextValue == e.NewTextValue || string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    return;
                }
                double CurrencyAmount = Convert.ToDouble(e.NewTextValue);
                // Raised before writing EntryCoinAmount so that entry's TextChanged handler skips
                // this write.
                IsCoinAmountChanging = true;
                if (CurrencyAmount > 0)
                {
                    EntryCoinAmount.Text = (CurrencyAmount / 
                        Convert.ToDouble(CoinRate) / Currencies[PickerSelectCurrency.SelectedIndex].Rate).ToString("F8");
                }
                else
                {
                    // Zero or negative amounts set the coin entry to "0", which the send button
                    // rejects.
                    EntryCoinAmount.Text = "0";
                }
                ShowCommission();
            }
            catch (Exception Ex)
            {
                // Any parse or conversion failure ends here with an alert, for example non-numeric
                // text or a currency index of -1 when nothing is selected.
                DisplayAlert("Oops!", "Please enter correct amount", "Ok");
            }
        }

        /// <summary>
        /// Changing the currency recalculates the currency amount from the current coin amount as
        /// coin × CoinRate × Rate; with a blank coin entry nothing changes.
        /// </summary>
        void PickerSelectCurrency_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (!string.IsNullOrWhiteSpace(EntryCoinAmount.Text))
            {
                try
                {
                    double CoinAmount = Convert.ToDouble(EntryCoinAmount.Text);
                    // Suppresses the currency entry's TextChanged handler for this write.
                    IsCurrencyChanging = true;
                    // Uses plain ToString here, unlike the F8 format used for coin amounts.
                    EntryAmountInCurrency.Text = (CoinAmount * 
                        Convert.ToDouble(CoinRate) * Currencies[PickerSelectCurrency.SelectedIndex].Rate).ToString();
                    ShowCommission();
                }
                catch (Exception Ex)
                {
                    DisplayAlert("Oops!", "Unable to convert currency amount, please enter correct amount", "Ok");
                }
            }
        }
        /// <summary>
        /// Converts a typed coin amount into the currency amount: 0.5 coins with CoinRate 40000 and
        /// Rate 1 gives 0.5 × 40000 × 1 = 20000.
        /// </summary>
        void EntryCoinAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
            try
            {
                // Echo of EntryAmountInCurrency_TextChanged writing this entry; the flag is
                // consumed and the event skipped.
                if (IsCoinAmountChanging)
                {
                    IsCoinAmountChanging = false;
                    return;
                }
                if (e.OldTextValue == e.NewTextValue || string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    return;
                }
                double CoinAmount = Convert.ToDouble(e.NewTextValue);
                // Set before writing so the currency handler ignores this change.
                IsCurrencyChanging = true;
                EntryAmountInCurrency.Text = (CoinAmount * Convert.ToDouble(CoinRate) * Currencies
                    [PickerSelectCurrency.SelectedIndex].Rate).ToString();
                ShowCommission();
            }
            catch (Exception Ex)
            {
                DisplayAlert("Oops!", "Please enter correct amount", "Ok");
            }
        }
        /// <summary>
        /// The fee is a percentage of the coin amount, raised to at least the minimum: amount 2
        /// with Fees 0.5 gives 2 × 0.5 / 100 = 0.01, and with MinimumFees 0.02 the label shows
        /// 0.02. Convert.ToDecimal throws on non-numeric text, and each caller runs this inside a
        /// try block.
        /// </summary>
        void ShowCommission()
        {
            // Until fees are loaded the label keeps its old text.
            if (CoinWithdrawFees != null)
            {
                decimal WithdrawFees = Convert.ToDecimal(EntryCoinAmount.Text) * CoinWithdrawFees.Fees / 100;
                WithdrawFees = Math.Max(WithdrawFees, CoinWithdrawFees.MinimumFees);
                LabelCommission.Text = string.Format("Withdraw fee: {0} {1}", WithdrawFees,
                    CryptoCoins[PickerSelectedWalletType.SelectedIndex].CoinAbbreviation);
            }
        }
        /// <summary>
        /// Opens the ZXing scanner page and copies the scanned text into the address entry.
        /// </summary>
        async void QRTapGesture_Tapped(object sender, EventArgs e)
        {
            scanPage = new ZXingScannerPage();
            await Navigation.PushAsync(scanPage);
            // The handler is attached after the page is pushed. It stops scanning at once so later
            // frames raise no more results, then moves to the main thread for navigation and UI
            // updates.
            scanPage.OnScanResult += (result) => {
                scanPage.IsScanning = false;
                Device.BeginInvokeOnMainThread(async () =>{
                    // Pops the scanner before showing the scanned text; the address entry is
                    // filled only after the user dismisses that alert.
                    await Navigation.PopAsync();
                    await DisplayAlert("Scanned Barcode", result.Text, "OK");
                    QRCodeAddress = result.Text;
                    EntryCoinAddress.Text = result.Text;
                });
            };
        }
        /// <summary>
        /// Checks the form, then pushes a PIN page; the coins are sent from that page's
        /// Disappearing handler, and only when it reports a verified PIN.
        /// </summary>
        async void ButtonSend_Clicked(object sender, EventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                await DisplayAlert("Oops!", "Unable to connect, please check your internet connection", "Ok");
                return;
            }
            // IsBusy makes a second tap return at once while a send is in progress; it is set
            // after the network check and cleared on validation failure, after the send, and when
            // the PIN is not verified.
            if (IsBusy)
            {
                return;
            }
            try
            {
                // A visible network picker still on its placeholder means no network was chosen.
                if (StackLayoutNetworkType.IsVisible && PickerSelectedNetworkType.SelectedIndex == 0)
                {
                    await DisplayAlert("Oops!", "Kindly select the network type", "Ok");
                    return;
                }
                IsBusy = true;
                // Rejects a blank amount or address, a "0" in either amount entry, or the text
                // "Infinity" in the coin entry.
                if (string.IsNullOrWhiteSpace(EntryCoinAmount.Text) ||
                    string.IsNullOrWhiteSpace(EntryCoinAddress.Text) ||
                    EntryAmountInCurrency.Text == "0" || EntryCoinAmount.Text == "0"||
                    EntryCoinAmount.Text == "Infinity")
                {
                    await DisplayAlert("Oops!", "Please fill all the details", "Ok");
                    IsBusy = false;
                    UserDialogs.Instance.HideLoading();
                    return;
                }
            }
            catch (Exception Ex)
            {
                await DisplayAlert("Oops!", "Unable to withdraw coins, please try again", "Ok");
            }
            VerifyPin verifyPIN = new VerifyPin(false);
            // Disappearing fires when the PIN page leaves the screen; IsPinVerified then decides
            // between sending and showing an error.
            verifyPIN.Disappearing += async (a, b) =>
            {
                if (verifyPIN.IsPinVerified)
                {
                    // Connectivity is checked again because time may pass while the PIN page is
                    // open.
                    if (!CrossConnectivity.Current.IsConnected)
                    {
                        await DisplayAlert("Oops!", "Unable to connect, please check your internet connection", "Ok");
                        return;
                    }
                    var WalletClient = Clients.GetWalletsClient();
                    try
                    {             
                        UserDialogs.Instance.ShowLoading();
                        // Sends the trimmed address, the chosen Network, the coin type and the
                        // coin entry parsed as decimal, along with the stored user id and token; a
                        // null or empty transaction id counts as failure.
                        string TransactionId = await WalletClient.SendCoinAsync(Helper.GetSetting("UserId").ToString(), EntryCoinAddress.Text.Trim(),Network,
                        (CoinType)WithdrawCoinType, Convert.ToDecimal(EntryCoinAmount.Text), Helper.GetSetting("Token").ToString());
                        if (string.IsNullOrEmpty(TransactionId))
                        {
                            await DisplayAlert("Oops!", "Unable to withdraw coins, please try again", "OK");
                        }
                        else
                        {
                            await DisplayAlert("Success", "Coins sent successfully", "Ok");
                            IsBusy = false;
                            UserDialogs.Instance.HideLoading();
                            // On success the navigation stack is popped to the root page.
                            await Navigation.PopToRootAsync();
                        }
                    }
                    catch (Exception Ex)
                    {
                        await DisplayAlert("Oops!", "Unable to withdraw coins, please try again", "Ok");
                    }
                    finally
                    {
                        // Runs on every outcome of the send, so the busy state and the spinner are
                        // reset.
                        IsBusy = false;
                        UserDialogs.Instance.HideLoading();
                    }
                }
                else
                {
                    // Clearing IsBusy lets the user tap WITHDRAW again.
                    IsBusy = false;
                    await DisplayAlert("Oops!", "Unable to verify PIN, please try again", "Ok");
                    return;
                }
            };
            await Navigation.PushAsync(verifyPIN);
        }

        /// <summary>
        /// Loads wallet balances and the coin list, returning at once if balances are already
        /// loaded. On success it binds the coins to the coin picker and selects index 1, which
        /// raises the wallet picker handler to load that coin's details.
        /// </summary>
        public async Task GetBalances()
        {
            try
            {
                if (WalletBalances != null && WalletBalances.Count > 0)
                {
                    return;
                }
                var Balances = await Clients.GetWalletsClient().GetUserWalletBalancesAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());
                // CryptoCoins is replaced before the balance check, so it holds the fetched list
                // even when the balances come back null.
                CryptoCoins = await Clients.GetCoinsClient().GetCryptoCoinsAsync("YOUR_API_KEY"); 
                // A null result leaves WalletBalances empty, so the next OnAppearing tries again.
                if (Balances == null)
                {
                    UserDialogs.Instance.Toast("Unable to load, please try again!");
                    return;
                }
                WalletBalances = Balances;
                PickerSelectedWalletType.ItemsSource = CryptoCoins;
                PickerSelectedWalletType.SelectedIndex = 1;
            }
            catch (Exception Ex)
            {
                UserDialogs.Instance.Toast("Unable to load, please try again!");
                return;
            }
            finally
            {
                // The spinner is hidden here as well as in OnAppearing.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Fetches currency rates and adds their names to the currency picker in list order, so the
        /// picker items and Currencies share indexes.
        /// </summary>
        public async Task ShowCurrencies()
        {
            try
            {
                // When offline this only shows a toast; the fetch is still attempted, and if it
                // throws, the catch shows its own toast.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
                }
                Currencies = await Clients.GetCoinsClient().GetCurrencyRatesAsync();
                if (Currencies == null || Currencies.Count <= 0)
                {
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
                    return;
                }
                // Preferred currency is the stored SelectedCurrency setting, else the ISO currency
                // code of the device region, else USD.
                string CurrentCurrency = Helper.GetSetting("SelectedCurrency").ToString();
                if (string.IsNullOrWhiteSpace(CurrentCurrency))
                {
                    CurrentCurrency = System.Globalization.RegionInfo.CurrentRegion.ISOCurrencySymbol;
                }
                if (string.IsNullOrWhiteSpace(CurrentCurrency))
                {
                    CurrentCurrency = "USD";
                }
                for (int i = 0; i < Currencies.Count; i++)
                {
                    PickerSelectCurrency.Items.Add(Currencies[i].Currency);
                    if (Currencies[i].Currency == CurrentCurrency)
                    {
                        PickerSelectCurrency.SelectedIndex = i + 1;
                    }
                }
            }
            catch (Exception Ex)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
                return;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Fetches the percentage and minimum withdraw fees for WithdrawCoinType. A null reply
        /// becomes zero fees, so ShowCommission then shows a fee of 0. On an exception
        /// CoinWithdrawFees keeps its previous value.
        /// </summary>
        public async Task GetCoinCommission()
        {
            try
            {
                WithdrawFees WithdrawFees = await Clients.GetWalletsClient().GetCoinWithdrawFeesAsync(WithdrawCoinType,
                             Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());
                if(WithdrawFees == null)
                {
                    CoinWithdrawFees = new WithdrawFees
                    {
                        Fees = 0,
                        MinimumFees = 0
                    };
                    return;
                }
                CoinWithdrawFees = WithdrawFees;           
            }
            catch (Exception Ex)
            {
                await DisplayAlert("Oops!", "Unable to load, please try again!", "Ok");
            }
        }

        /// <summary>
        /// Fetches the rate of the chosen coin. A zero or negative result is rejected with an alert
        /// and an exception with a toast, and in both cases CoinRate keeps its previous value,
        /// which is 0 before the first success.
        /// </summary>
        public async Task GetCoinRate()
        {
            try
            {
                var Rate = await Clients.GetCoinsClient().GetCoinRateAsync((CoinType)WithdrawCoinType, "YOUR_API_KEY");
                if (Rate <= 0)
                {
                    await DisplayAlert("Oops!", "Unable to load, please try again!", "Ok");
                    return;
                }
                CoinRate = Rate;
            }
            catch (Exception Ex)
            {
                UserDialogs.Instance.Toast("Unable to load, please try again!");
            }
        }
    }
}
