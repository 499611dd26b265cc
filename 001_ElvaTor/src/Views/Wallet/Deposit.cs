/*
 * Builds a deposit screen in code: a coin picker, two balance tiles, a segmented control for
 * networks or address kinds, the deposit address with copy and QR actions, and confirmation notes.
 * When the page appears it loads the coin list once through the coins client, then LoadWallet
 * starts the balance, wallet-list and confirmation requests side by side without awaiting them.
 * Each request copies SelectedCoin before its await and drops its result if the user has picked
 * another coin by then. SegmentItems also works as a cache: each segment's StyleId holds that
 * segment's wallet address. It is filled from the full wallet list, or fetched when a segment
 * without an address is tapped.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using Syncfusion.XForms.Buttons;
using ElvaTor.Common;
using ElvaTor.Dependency;
using ElvaTor.OrdersApi;
using ElvaTor.Views.Popups;
using Xamarin.Forms;

namespace ElvaTor.Views.Wallet
{
    public class Deposit : ContentPage
    {
        Picker PickerSelectCoin;
        Label AvailableBalance;
        Label PendingBalance;
        Label LabelImportant;
        /// <summary>
        /// Holds the address now on screen; the copy button, the QR button and the tap gesture all
        /// read its Text and do nothing while it is blank.
        /// </summary>
        Label LabelDepositAddress;
        Button ButtonShowQRCode;
        Button ButtonCopy;

        Grid GridFund;
        ScrollView ScrollViewFund;
        Label LabelBeforeDescription;

        SfSegmentedControl WalletSegment;

        /// <summary>
        /// Set by ShowWallets once a wallet request returns, even an empty one; while true,
        /// OnAppearing skips LoadWallet, so only a failed request is retried on the next
        /// appearance.
        /// </summary>
        bool WalletsLoaded;

        /// <summary>
        /// Filled by GetCryptoCoins and used as the picker's ItemsSource; OnAppearing fetches again
        /// only while it is empty.
        /// </summary>
        ObservableCollection<CryptoCoin> CryptoCoins = new ObservableCollection<CryptoCoin>();
        /// <summary>
        /// The coin that every request is made for; async methods compare it after awaiting to drop
        /// stale results, and its starting value decides which picker row is preselected.
        /// </summary>
        CoinType SelectedCoin = CoinType.Bitkin;
        /// <summary>
        /// Replaced by ShowWallets with the downloaded list and cleared on coin change;
        /// GetUserWallet and GetWalletNetwork search it.
        /// </summary>
        ObservableCollection<UserWallet> UserWallets = new ObservableCollection<UserWallet>();
        /// <summary>
        /// Bound as WalletSegment's ItemsSource, so changes here change the visible segments; each
        /// item's StyleId stores the wallet address for that segment, or null while it is unknown.
        /// </summary>
        ObservableCollection<SfSegmentItem> SegmentItems = new ObservableCollection<SfSegmentItem>();
        /// <summary>
        /// Chooses which warning ShowNetworkInfo writes; Own stands for the coin's own wallet
        /// rather than a token network.
        /// </summary>
        Network DepositWalletNetwork;

        /// <summary>
        /// Sent with the coins client calls that fetch the coin list and the required confirmation
        /// count.
        /// </summary>
        const string AppKey = "YOUR_APP_KEY";

        /// <summary>
        /// Only builds the views; no request is made until OnAppearing.
        /// </summary>
        public Deposit()
        {
            Title = "Deposit";
            InitializeUI();
        }

        /// <summary>
        /// async void, so callers do not wait for it; the loading indicator shown here is also
        /// hidden by the individual request methods.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            UserDialogs.Instance.ShowLoading();
            // CryptoCoins starts as an empty collection, so the count is what decides; a failed
            // fetch leaves it empty and it is tried again on the next appearance.
            if (CryptoCoins == null || CryptoCoins.Count <= 0)
            {
                await GetCryptoCoins();
            }
            // LoadWallet starts its requests without awaiting them, so the HideLoading below runs
            // while they are still in flight.
            if (!WalletsLoaded)
            {
                LoadWallet();
            }
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Lays out an 11-row, two-column grid inside a scroll view: row 0 picker, 1 balances, 2-4
        /// notice and title, 5 segments, 6 address, 7 the two buttons, 8-10 notes. Each view gets
        /// its Grid row and column before it is added to Children.
        /// </summary>
        void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");
            // Items arrive later from GetCryptoCoins, which sets ItemsSource and SelectedIndex;
            // ItemDisplayBinding shows each CryptoCoin's CoinName.
            PickerSelectCoin = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                SelectedItem = SelectedCoin,
                ItemDisplayBinding = new Binding("CoinName")
            };

            Grid.SetRow(PickerSelectCoin, 0);
            Grid.SetColumn(PickerSelectCoin, 0);
            Grid.SetColumnSpan(PickerSelectCoin, 2);

            // A new coin clears the address and reloads balance, wallets and confirmations for
            // that coin.
            PickerSelectCoin.SelectedIndexChanged += PickerSelectCoin_SelectedIndexChanged;

            // The balance labels start empty; GetUserBalance fills each with a caption span and an
            // amount span.
            AvailableBalance = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.FromHex("#FFFFFF"),
                BackgroundColor = Color.FromHex("#0583e5"),
                HeightRequest = 50,
            };

            var AvailableBalanceFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(7),
                CornerRadius = 5,
                HasShadow = true,
                BackgroundColor = Color.FromHex("#0583e5"),
                Content = AvailableBalance
            };

            Grid.SetRow(AvailableBalanceFrame, 1);
            Grid.SetColumn(AvailableBalanceFrame, 0);

            PendingBalance = new Label
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Color.FromHex("#FFFFFF"),
                BackgroundColor = Color.FromHex("#0583e5"),
                HeightRequest = 50,
            };
            var PendingBalanceFrame = new Frame
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                Padding = new Thickness(7),
                CornerRadius = 5,
                HasShadow = true,
                BackgroundColor = Color.FromHex("#0583e5"),
                Content = PendingBalance
            };

            Grid.SetRow(PendingBalanceFrame, 1);
            Grid.SetColumn(PendingBalanceFrame, 1);

            #region Important
            var LabelImportantTitle = new Label
            {
                Text = "Important",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };

            Grid.SetRow(LabelImportantTitle, 2);
            Grid.SetColumn(LabelImportantTitle, 0);

            // Starts with the default coin's name; ShowNetworkInfo rewrites it once a wallet and
            // network are known.
            LabelImportant = new Label
            {
                Text = "Send only " + SelectedCoin.ToString() + " to this deposite address. Sending any other coin or token to this address may result in the loss of your deposit.",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black
            };

            Grid.SetRow(LabelImportant, 3);
            Grid.SetColumn(LabelImportant, 0);
            Grid.SetColumnSpan(LabelImportant, 2);

            var LabelDepositAddressTitle = new Label
            {
                Text = "Deposit Address",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Black,
                FontAttributes = FontAttributes.Bold
            };
            Grid.SetRow(LabelDepositAddressTitle, 4);
            Grid.SetColumn(LabelDepositAddressTitle, 0);
            Grid.SetColumnSpan(LabelDepositAddressTitle, 2);

            #endregion
            #region Address segments
            // The segments come from SegmentItems, which PopulateWalletsSegment fills; ShowWallets
            // hides the control when the coin has a single wallet.
            WalletSegment = new SfSegmentedControl
            {
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(SfSegmentedControl)),
                Color = Color.FromHex("#FFFFFF"),
                SelectionTextColor = Color.FromHex("#FFFFFF"),
                DisabledTextColor = Color.FromHex("#0583e5"),
                SegmentBorderColor = Color.FromHex("#0583e5"),
                BorderColor = Color.FromHex("#0583e5"),
                FontColor = Color.FromHex("#0583e5"),
                SegmentPadding = 0,
                BorderThickness = 1.5,
                SegmentBorderThickness = 1.5,
                SelectionIndicatorSettings = new SelectionIndicatorSettings
                {
                    Color = Color.FromHex("#0583e5"),
                    Position = SelectionIndicatorPosition.Fill
                },
                ItemsSource = SegmentItems,
                HeightRequest = 60,
                DisplayMode = SegmentDisplayMode.Text
            };

            Grid.SetColumn(WalletSegment, 0);
            Grid.SetColumnSpan(WalletSegment, 2);
            Grid.SetRow(WalletSegment, 5);

            WalletSegment.SelectionChanged += WalletSegment_SelectionChanged;

            // Tapping the address copies it the same way ButtonCopy does, through the platform
            // IClipBoard service.
            LabelDepositAddress = new Label()
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
                GestureRecognizers = {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() =>
                        {
                            if (string.IsNullOrWhiteSpace(LabelDepositAddress.Text))
                                return;
                            DependencyService.Get<IClipBoard>().CopyToClipboard(LabelDepositAddress.Text);
                            UserDialogs.Instance.Toast("Address copied!");
                        })
                    }
                }
            };

            Grid.SetRow(LabelDepositAddress, 6);
            Grid.SetColumn(LabelDepositAddress, 0);
            Grid.SetColumnSpan(LabelDepositAddress, 2);

            ButtonShowQRCode = new Button
            {
                Text = "Show QR Code",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex("#0583e5")
            };

            Grid.SetRow(ButtonShowQRCode, 7);
            Grid.SetColumn(ButtonShowQRCode, 0);
            #endregion

            ButtonCopy = new Button()
            {
                Text = "Address Copy",
                TextColor = Color.Black,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                BorderColor = Color.FromHex("#0583e5"),
                BackgroundColor = Color.White
            };

            Grid.SetRow(ButtonCopy, 7);
            Grid.SetColumn(ButtonCopy, 1);

            ButtonShowQRCode.Clicked += ButtonShowQRCode_ClickedAsync;
            ButtonCopy.Clicked += ButtonCopy_Clicked;

            var LabelPleaseNote = new Label
            {
                Text = "Please Note",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
            };
            Grid.SetRow(LabelPleaseNote, 8);
            Grid.SetColumn(LabelPleaseNote, 0);

            // Empty until GetCoinConfirmations writes the confirmation count here.
            LabelBeforeDescription = new Label
            {
                Text = "",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
            };
            Grid.SetRow(LabelBeforeDescription, 9);
            Grid.SetColumn(LabelBeforeDescription, 0);
            Grid.SetColumnSpan(LabelBeforeDescription, 2);

            var LabelAfterDescription = new Label
            {
                Text = "After making a deposit you can tracks its progress on the history page.",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Black,
            };
            Grid.SetRow(LabelAfterDescription, 10);
            Grid.SetColumn(LabelAfterDescription, 0);
            Grid.SetColumnSpan(LabelAfterDescription, 2);

            // Two equal star columns split the width; every row is Auto-sized, so its height
            // follows its content.
            GridFund = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star)}
                },
                RowDefinitions = {
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(5, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(5, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                    new RowDefinition {Height = new GridLength(10, GridUnitType.Auto)},
                },
                Children = {
                    PickerSelectCoin,
                    AvailableBalanceFrame,
                    PendingBalanceFrame,
                    LabelImportantTitle,
                    LabelImportant,
                    LabelDepositAddressTitle,
                    WalletSegment,
                    LabelDepositAddress,
                    ButtonShowQRCode,
                    ButtonCopy,
                    LabelPleaseNote,
                    LabelBeforeDescription,
                    LabelAfterDescription
                }
            };

            ScrollViewFund = new ScrollView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Content = GridFund
            };

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ScrollViewFund
                }
            };

            this.Content = stackLayout;
        }

        /// <summary>
        /// Runs on each segment change and takes one of two paths: use the address already cached
        /// in the segment's StyleId, or download the wallet for the segment's network and cache it.
        /// </summary>
        private async void WalletSegment_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // With no segments there is nothing to index.
            if (SegmentItems == null || SegmentItems.Count <= 0)
                return;

            // A cached address needs no request; its network is looked up in UserWallets and
            // becomes Own when no wallet there matches.
            if (SegmentItems[e.Index].StyleId != null)
            {
                LabelDepositAddress.Text = SegmentItems[e.Index].StyleId;
                DepositWalletNetwork = GetWalletNetwork(LabelDepositAddress.Text);
                ShowNetworkInfo();
                return;
            }

            // Maps the segment label to its network; any other label leaves DepositWalletNetwork
            // as it was.
            if (SegmentItems[e.Index].Text == "BEP20")
                DepositWalletNetwork = Network.BinanceSC;
            else if (SegmentItems[e.Index].Text == "ERC20")
                DepositWalletNetwork = Network.Ethereum;
            else if (SegmentItems[e.Index].Text == "TRC20")
                DepositWalletNetwork = Network.Tron;
            else if (SegmentItems[e.Index].Text == "EvviRa")
                DepositWalletNetwork = Network.EvviRa;

            try
            {
                UserDialogs.Instance.ShowLoading();
                // If the user switches coin during the download, the result belongs to the old
                // coin and is discarded.
                var coin = SelectedCoin;
                var userWallet = await DownloadUserWallets(DepositWalletNetwork);
                if (coin != SelectedCoin)
                    return;

                // DownloadUserWallets turns a null reply into an empty collection, so this check
                // covers both cases.
                if (userWallet == null || userWallet.Count <= 0)
                {
                    UserDialogs.Instance.Toast("Unable to load wallet, try again after some time!");
                    return;
                }

                // Caching the address in StyleId makes the next selection of this segment take the
                // first path with no request.
                SegmentItems[e.Index].StyleId = userWallet[0].WalletAddress;
                LabelDepositAddress.Text = userWallet[0].WalletAddress;
                ShowNetworkInfo();
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to load wallet, try again after some time!");
            }
            finally
            {
                // Hides the indicator again; DownloadUserWallets already does so in its own
                // finally block.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Reads the CoinType of the chosen CryptoCoin. The address and wallet list are cleared
        /// before reloading so no old-coin address stays visible; the segments are rebuilt when the
        /// new wallets arrive.
        /// </summary>
        private void PickerSelectCoin_SelectedIndexChanged(object sender, EventArgs e)
        {
            SelectedCoin = ((CryptoCoin)PickerSelectCoin.SelectedItem).CoinType;
            LabelDepositAddress.Text = "";
            UserWallets.Clear();
            LoadWallet();
        }

        /// <summary>
        /// Fetches the available and pending balances for SelectedCoin with the stored UserId and
        /// Token and writes them into the two balance tiles.
        /// </summary>
        private async Task GetUserBalance()
        {
            var client = Clients.GetWalletsClient();

            try
            {
                var coin = SelectedCoin;
                var walletBalance = await client.GetUserWalletBalanceAsync(Helper.GetSetting("UserId").ToString(), SelectedCoin, Helper.GetSetting("Token").ToString());
                // A result for a coin that is no longer selected is dropped so it cannot overwrite
                // the new coin's tiles.
                if (coin != SelectedCoin)
                    return;

                // A null reply shows an alert and leaves the tiles with whatever they showed
                // before.
                if (walletBalance == null)
                {
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert("Oops!", "Unable to load wallet, please try again", "Ok");
                    return;
                }

                // Empties the old FormattedString before replacing it with a new one built from
                // two spans.
                if (AvailableBalance.FormattedText != null)
                    AvailableBalance.FormattedText.Spans.Clear();

                AvailableBalance.FormattedText = new FormattedString();

                AvailableBalance.FormattedText.Spans.Add(new Span
                {
                    Text = "Available\n",
                    TextColor = Color.FromHex("#FFFFFF"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                });

                // "F8" always prints eight decimals, for example 1.5 becomes 1.50000000, using the
                // current culture's decimal separator.
                AvailableBalance.FormattedText.Spans.Add(new Span
                {
                    Text = walletBalance.AvailableBalance.ToString("F8"),
                    TextColor = Color.FromHex("#FFFFFF"),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                });

                if (PendingBalance.FormattedText != null)
                    PendingBalance.FormattedText.Spans.Clear();

                PendingBalance.FormattedText = new FormattedString();

                PendingBalance.FormattedText.Spans.Add(new Span
                {
                    Text = "Pending\n",
                    TextColor = Color.FromHex("#FFFFFF"),
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                });

                PendingBalance.FormattedText.Spans.Add(new Span
                {
                    Text = walletBalance.PendingBalance.ToString("F8"),
                    TextColor = Color.FromHex("#FFFFFF"),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
                });

                UserDialogs.Instance.HideLoading();
            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Oops!", "Unable to load wallet, please try again", "Ok");
            }
        }

        /// <summary>
        /// Fetches how many network confirmations SelectedCoin needs and writes them into the note
        /// under "Please Note".
        /// </summary>
        private async Task GetCoinConfirmations()
        {
            var client = Clients.GetCoinsClient();
            try
            {
                var coin = SelectedCoin;
                var confirmations = await client.GetRequiredCoinConfirmationsAsync(SelectedCoin, AppKey);
                if (coin != SelectedCoin)
                    return;
                // A negative count is treated as failure; zero is accepted and shown as is.
                if (confirmations < 0)
                {
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert("Oops!!", "Unable to load data, please try again", "Ok");
                    return;
                }

                // For example a count of 12 gives "Coins will be deposited immediately after 12
                // network confirmations".
                LabelBeforeDescription.Text = string.Format("Coins will be deposited immediately after {0} network confirmations", confirmations);

                UserDialogs.Instance.HideLoading();
            } catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Oops!!", "Unable to load data, please try again", "Ok");
            }
        }

        /// <summary>
        /// Copies the shown address through the platform clipboard service and confirms with a
        /// toast.
        /// </summary>
        private void ButtonCopy_Clicked(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LabelDepositAddress.Text))
                return;

            DependencyService.Get<IClipBoard>().CopyToClipboard(LabelDepositAddress.Text);
            UserDialogs.Instance.Toast("Address copied!");
        }

        /// <summary>
        /// Opens the Barcode popup for the shown address through the Rg.Plugins.Popup navigation
        /// extension.
        /// </summary>
        private async void ButtonShowQRCode_ClickedAsync(object sender, EventArgs e)
        {
            if (string.IsNullOrWhiteSpace(LabelDepositAddress.Text))
                return;

            await Navigation.PushPopupAsync(new Barcode(LabelDepositAddress.Text));
        }

        /// <summary>
        /// Stops with a toast when there is no connection; otherwise starts three requests that run
        /// side by side and finish in any order. Each one catches its own errors and hides the
        /// loading indicator itself.
        /// </summary>
        void LoadWallet()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("No Internet Connection!");
                return;
            }

            GetUserBalance();
            ShowWallets();
            GetCoinConfirmations();
        }

        /// <summary>
        /// Downloads every wallet of SelectedCoin, with no network filter, then fills the segments
        /// and the warning text from them.
        /// </summary>
        private async Task ShowWallets()
        {
            try
            {
                var coin = SelectedCoin;
                var userWallets = await DownloadUserWallets();
                if (coin != SelectedCoin)
                    return;
                // An empty list still sets WalletsLoaded, so OnAppearing will not ask again; only
                // the exception path leaves it false.
                if (userWallets == null || userWallets.Count == 0)
                {
                    UserDialogs.Instance.HideLoading();
                    await DisplayAlert("Oops!", "Unable to load wallet, please try again", "Ok");
                    WalletsLoaded = true;
                    return;
                }

                UserWallets = userWallets;

                // With one wallet its address is shown directly and the segment bar is hidden;
                // PopulateWalletsSegment still runs and may set the address label again.
                if (UserWallets.Count == 1)
                {
                    LabelDepositAddress.Text = UserWallets[0].WalletAddress;
                    WalletSegment.IsVisible = false;
                }
                else
                    WalletSegment.IsVisible = true;

                PopulateWalletsSegment();

                ShowNetworkInfo();

                UserDialogs.Instance.HideLoading();
                WalletsLoaded = true;

            } catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                await DisplayAlert("Oops!", "Unable to load wallet, please try again", "Ok");
            }

        }

        /// <summary>
        /// Picks the warning for DepositWalletNetwork: Own uses the coin's name, and each token
        /// network uses its standard's name. Any other value leaves the text unchanged.
        /// </summary>
        void ShowNetworkInfo()
        {
            if (DepositWalletNetwork == Network.Own)
            {
                LabelImportant.Text = "Send only " + SelectedCoin.ToString() + " to this deposite address. Sending any other coin or token to this address may result in the loss of your deposit.";
                return;
            }

            if (DepositWalletNetwork == Network.Ethereum)
            {
                LabelImportant.Text = "Send only ERC20 to this deposite address. Sending any other coin or token to this address may result in the loss of your deposit.";
                return;
            }

            if (DepositWalletNetwork == Network.Tron)
            {
                LabelImportant.Text = "Send only TRC20 to this deposite address. Sending any other coin or token to this address may result in the loss of your deposit.";
                return;
            }

            if (DepositWalletNetwork == Network.BinanceSC)
            {
                LabelImportant.Text = "Send only BEP20 to this deposite address. Sending any other coin or token to this address may result in the loss of your deposit.";
                return;
            }
            if (DepositWalletNetwork == Network.EvviRa)
            {
                LabelImportant.Text = "Send only EvviRa to this deposite address. Sending any other coin or token to this address may result in the loss of your deposit.";
                return;
            }
        }

        /// <summary>
        /// Fetches the coin list and appends it to CryptoCoins without clearing it first, which is
        /// why OnAppearing calls this only while the list is empty.
        /// </summary>
        async Task GetCryptoCoins()
        {
            var client = Clients.GetCoinsClient();

            try
            {
                var cryptoCoins = await client.GetCryptoCoinsAsync(AppKey);
                if (cryptoCoins == null)
                {
                    UserDialogs.Instance.Toast("Unable to load data, please try again");
                    UserDialogs.Instance.HideLoading();
                    return;
                }

                // Defaults to row 0 when SelectedCoin is not in the list; with duplicates the last
                // match wins. For example, in [A, Bitkin, C] with Bitkin selected, index becomes
                // 1.
                int index = 0;
                for (int i = 0; i < cryptoCoins.Count; i++)
                {
                    CryptoCoins.Add(cryptoCoins[i]);

                    if (cryptoCoins[i].CoinType == SelectedCoin)
                        index = i;
                }

                PickerSelectCoin.ItemsSource = CryptoCoins;
                // Setting SelectedIndex raises SelectedIndexChanged when the index changes, and
                // that runs the coin handler, which loads the wallets.
                PickerSelectCoin.SelectedIndex = index;

            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to load data, please try again");
                UserDialogs.Instance.HideLoading();

            }
        }

        /// <summary>
        /// Returns the first CryptoCoins entry whose CoinType equals SelectedCoin, or null when
        /// none does.
        /// </summary>
        CryptoCoin GetSelectedCoin()
        {
            foreach (var cryptoCoin in CryptoCoins)
            {
                if (cryptoCoin.CoinType == SelectedCoin)
                    return cryptoCoin;
            }

            return null;
        }

        /// <summary>
        /// Rebuilds SegmentItems for the selected coin, either from the user's wallets or from the
        /// coin's networks, then selects a segment.
        /// </summary>
        void PopulateWalletsSegment()
        {
            var cryptoCoin = GetSelectedCoin();
            SegmentItems.Clear();
            // A coin that is unknown or has no networks gets one segment per wallet. A blank or
            // "new" AddressType, in any case, becomes "New" and anything else "Legacy". The
            // address label ends on the last "New" wallet.
            if (cryptoCoin?.Networks == null || cryptoCoin.Networks.Count <= 0)
            {
                foreach (var wallet in UserWallets)
                {
                    if (string.IsNullOrWhiteSpace(wallet.AddressType) || wallet.AddressType.ToLower() == "new")
                    {
                        SegmentItems.Add(new SfSegmentItem
                        {
                            Text = "New",
                            StyleId = wallet.WalletAddress
                        });
                        LabelDepositAddress.Text = wallet.WalletAddress;
                    }
                    else
                    {
                        SegmentItems.Add(new SfSegmentItem
                        {
                            Text = "Legacy",
                            StyleId = wallet.WalletAddress
                        });
                    }
                }
                // These wallets are on the coin's own chain, so the warning names the coin itself.
                DepositWalletNetwork = Network.Own;
                WalletSegment.VisibleSegmentsCount = SegmentItems.Count;
                WalletSegment.SelectedIndex = 0;
                return;
            }

            // One segment per supported network in Networks order, except that BEP20 is inserted
            // at the front. StyleId is null when the user has no wallet on that network yet, and
            // the selection handler downloads it on tap.
            foreach (var network in cryptoCoin.Networks)
            {
                if (network == Network.BinanceSC)
                {
                    SegmentItems.Insert(0, new SfSegmentItem
                    {
                        Text = "BEP20",
                        StyleId = GetUserWallet(network)?.WalletAddress
                    });
                }
                else if (network == Network.Ethereum)
                {
                    SegmentItems.Add(new SfSegmentItem
                    {
                        Text = "ERC20",
                        StyleId = GetUserWallet(network)?.WalletAddress
                    });
                }
                else if (network == Network.Tron)
                {
                    SegmentItems.Add(new SfSegmentItem
                    {
                        Text = "TRC20",
                        StyleId = GetUserWallet(network)?.WalletAddress
                    });
                }
                else if (network == Network.EvviRa)
                {
                    SegmentItems.Add(new SfSegmentItem
                    {
                        Text = "EvviRa",
                        StyleId = GetUserWallet(network)?.WalletAddress
                    });
                }
            }

            // Selects the first segment that has an address and shows it. If none has one, segment
            // 0 is selected and the label and network keep their earlier values. For example,
            // Networks [Ethereum, BinanceSC] with a wallet only on Ethereum gives [BEP20(null),
            // ERC20(addr)], so index becomes 1.
            var index = 0;

            for (int i = 0; i < SegmentItems.Count; i++)
            {
                if (!string.IsNullOrWhiteSpace(SegmentItems[i].StyleId))
                {
                    index = i;
                    LabelDepositAddress.Text = SegmentItems[i].StyleId;
                    DepositWalletNetwork = GetWalletNetwork(SegmentItems[i].StyleId);
                    break;
                }
            }

            WalletSegment.VisibleSegmentsCount = SegmentItems.Count;
            WalletSegment.SelectedIndex = index;

        }

        /// <summary>
        /// Requests the user's wallets for SelectedCoin, sending the network as its int value or -1
        /// when none is given. A null or empty reply becomes a new empty collection, so callers
        /// never get null. Errors propagate to the caller, and the loading indicator is hidden
        /// either way.
        /// </summary>
        async Task<ObservableCollection<UserWallet>> DownloadUserWallets(Network? network = null)
        {
            var client = Clients.GetWalletsClient();
            try
            {
                var userWallets = await client.GetUserWalletAsync(Helper.GetSetting("UserId").ToString(),
                                                                  network.HasValue ? (int)network.Value : -1,
                                                                  SelectedCoin,
                                                                  Helper.GetSetting("Token").ToString());
                if (userWallets == null || userWallets.Count == 0)
                {
                    return new ObservableCollection<UserWallet>();
                }

                return userWallets;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Returns the first wallet in UserWallets on the given network, or null when the list is
        /// empty or none matches.
        /// </summary>
        UserWallet GetUserWallet(Network network)
        {
            UserWallet selectedWallet = null;
            if (UserWallets != null && UserWallets.Count > 0)
            {
                foreach (var wallet in UserWallets)
                {
                    if (wallet.Network == network)
                    {
                        selectedWallet = wallet;
                        break;
                    }
                }

            }

            return selectedWallet;
        }

        /// <summary>
        /// Finds the network of the first wallet in UserWallets whose address matches exactly, and
        /// falls back to Own when none matches.
        /// </summary>
        Network GetWalletNetwork(string walletAddres)
        {
            Network selectedNetwork = Network.Own;
            foreach (var wallet in UserWallets)
            {
                if (wallet.WalletAddress == walletAddres)
                {
                    selectedNetwork = wallet.Network;
                    break;
                }
            }
            return selectedNetwork;
        }
    }
}
