/*
 * Shows the signed-in user's wallet transactions as a paged, filterable list of cards. The coin
 * and transaction-type pickers write their choices into a shared GetTransactionOptions and restart
 * loading from page 0. Scrolling to the last card or refreshing the list also calls
 * GetTransactions, which reads those options. GetTransactions adds each returned page to one
 * observable collection, skipping transactions already present, and advances the page number.
 * OnAppearing fills the coin picker first, then resets paging and loads the first page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using ElvaTor.OrdersApi;
using ElvaTor.Common;
using Plugin.Connectivity;
using Acr.UserDialogs;
using ElvaTor.Converter;
using System.Collections.ObjectModel;

namespace ElvaTor.Views.Wallet
{
    public class Transactions : ContentPage
    {
        /// <summary>
        /// The controls are built here so that OnAppearing and the event handlers can use them.
        /// </summary>
        public Transactions()
        {
            Title = "Transaction";
            InitializeUI();
        }

        #region Fields
        Picker PickerCoinType;
        Picker PickerTransactionType;
        ListView ListViewTransactions;
        /// <summary>
        /// This is the backing list for the ListView. It is kept across page loads and filter
        /// changes and is only emptied where a handler calls Clear.
        /// </summary>
        ObservableCollection<Transaction> UserTransactions = new ObservableCollection<Transaction>();
        /// <summary>
        /// Holds the query state (page, page size and both filters) that the handlers change and
        /// GetTransactions sends with each request.
        /// </summary>
        GetTransactionOptions TransactionOptions = new GetTransactionOptions(); 
        /// <summary>
        /// The order matters: PickerTransactionType_SelectedIndexChanged turns an index into an
        /// enum value by subtracting one, so "All" must stay first.
        /// </summary>
        List<string> TransactionTypes = new List<string> { "All", "Deposit", "Withdraw" };
        Label LabelNodata;
        /// <summary>
        /// Each time the item template builds a cell, this field is reassigned, so it refers to the
        /// grid of the most recently built cell.
        /// </summary>
        Grid GridTransaction;
        #endregion

        #region Overriden Methods
        /// <summary>
        /// The coins load first so the coin picker is filled and its handler attached before any
        /// transaction request. Paging restarts at 0, but UserTransactions is not cleared here, so
        /// the check by TransactionId in GetTransactions stops items from being added twice when
        /// the page appears again.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            await GetCryptoCoins();
            TransactionOptions.PageNumber = 0;
            TransactionOptions.PageSize = 20;
            // When no type filter is active, a default TransactionType is still written, though
            // ApplyTransactionType stays false.
            if (!TransactionOptions.ApplyTransactionType)
                TransactionOptions.TransactionType = WalletTransactionType.Received;
            // Each appearance drops any coin filter. The coin picker was already set back to "All"
            // in GetCryptoCoins.
            TransactionOptions.ApplyTypeOfCoin = false;
            await GetTransactions();
        }
        #endregion

        #region UI    
        private void InitializeUI()
        {
            PickerCoinType = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Title = "Coin Types" };
            Grid.SetRow(PickerCoinType, 0);
            Grid.SetColumn(PickerCoinType, 0);

            PickerTransactionType = new Picker { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Title = "Transaction Types" };
            Grid.SetRow(PickerTransactionType, 0);
            Grid.SetColumn(PickerTransactionType, 1);
            foreach (var item in TransactionTypes)
            {
                PickerTransactionType.Items.Add(item);
            }
            // The index is set before the handler is attached, so choosing the default does not
            // trigger a load.
            PickerTransactionType.SelectedIndex = 0;

            PickerTransactionType.SelectedIndexChanged += PickerTransactionType_SelectedIndexChanged;

            LabelNodata = new Label { Text = "No Transactions yet", HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, IsVisible = false, FontAttributes = FontAttributes.Bold, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)) };
            Grid.SetRow(LabelNodata, 1);
            Grid.SetColumn(LabelNodata, 0);
            Grid.SetColumnSpan(LabelNodata, 2);

            ListViewTransactions = new ListView { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, HasUnevenRows = true, SeparatorVisibility = SeparatorVisibility.None };
            Grid.SetRow(ListViewTransactions, 1);
            Grid.SetColumn(ListViewTransactions, 0);
            Grid.SetColumnSpan(ListViewTransactions, 2);
            ListViewTransactions.ItemAppearing += ListViewTransactions_ItemAppearing;
            // A refresh clears the list and loads from page 0 with the current filters. The call
            // is not awaited, so errors are handled inside GetTransactions.
            ListViewTransactions.RefreshCommand = new Command(() =>
            {
                UserTransactions.Clear();
                TransactionOptions.PageNumber = 0;
                GetTransactions();
            });
            ListViewTransactions.ItemSelected += ListViewTransactions_ItemSelected;
            // Each cell is a card grid with three columns in a 1:2:1 ratio and five auto-height
            // rows: amount and type, transaction id, coin, date and address. Most values span the
            // two right-hand columns.
            ListViewTransactions.ItemTemplate = new DataTemplate(() =>
            {
                Label labelAmount = new Label { Text = "Amount:" };
                Grid.SetRow(labelAmount, 0);
                Grid.SetColumn(labelAmount, 0);

                Label labelAmountValue = new Label { HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold };
                Grid.SetRow(labelAmountValue, 0);
                Grid.SetColumn(labelAmountValue, 1);
                labelAmountValue.SetBinding(Label.TextProperty, "Amount");
                Grid.SetColumnSpan(labelAmountValue, 2);

                Label labelType = new Label { HorizontalOptions = LayoutOptions.End, FontAttributes = FontAttributes.Bold };
                Grid.SetRow(labelType, 0);
                Grid.SetColumn(labelType, 2);
                // The numeric or enum TransactionType is turned into display text by the converter
                // rather than shown as is.
                labelType.SetBinding(Label.TextProperty, new Binding("TransactionType", BindingMode.Default, new TransactionTypeConvertor(), null));


                Label labelCointType = new Label { Text = "Coin :", HorizontalOptions = LayoutOptions.Start };
                Grid.SetRow(labelCointType, 2);
                Grid.SetColumn(labelCointType, 0);
                Label labelTxnIdPre = new Label { Text = "Txn Id:" };
                Grid.SetColumn(labelTxnIdPre, 0);
                Grid.SetRow(labelTxnIdPre, 1);
                Label labelTxnId = new Label() { FontAttributes = FontAttributes.Bold };
                Grid.SetColumnSpan(labelTxnId, 2);
                Grid.SetRow(labelTxnId, 1);
                Grid.SetColumn(labelTxnId, 1);
                labelTxnId.SetBinding(Label.TextProperty, "TransactionId");
                Grid.SetColumnSpan(labelTxnId, 2);

                Label labelCointTypeValue = new Label { HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold };
                Grid.SetRow(labelCointTypeValue, 2);
                Grid.SetColumn(labelCointTypeValue, 1);
                labelCointTypeValue.SetBinding(Label.TextProperty, new Binding("TypeOfCoin", BindingMode.Default, new CoinTypeTextConvertor(), null));

                Grid.SetColumnSpan(labelCointTypeValue, 2);

                Label labelDate = new Label { Text = "Date:" };
                Grid.SetRow(labelDate, 3);
                Grid.SetColumn(labelDate, 0);

                Label labelDateValue = new Label() { HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold };
                Grid.SetRow(labelDateValue, 3);
                Grid.SetColumn(labelDateValue, 1);
                labelDateValue.SetBinding(Label.TextProperty, new Binding("TransactionTime", BindingMode.Default, new DateTimeFormatConverter()));
                Grid.SetColumnSpan(labelDateValue, 2);

                Label labelAddress = new Label { Text = "Address :", HorizontalOptions = LayoutOptions.Start, LineBreakMode = LineBreakMode.WordWrap };
                Grid.SetRow(labelAddress, 4);
                Grid.SetColumn(labelAddress, 0);

                Label labelAddressValue = new Label { HorizontalOptions = LayoutOptions.Start, FontAttributes = FontAttributes.Bold };
                Grid.SetRow(labelAddressValue, 4);
                Grid.SetColumn(labelAddressValue, 1);
                Grid.SetColumnSpan(labelAddressValue, 2);
                labelAddressValue.SetBinding(Label.TextProperty, "ReceiverAddress");

                GridTransaction = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, Padding = new Thickness(10), ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) }, new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) } }, RowDefinitions = { new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) }, new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },  new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) } }, Children = { labelAmount, labelAmountValue, labelType, labelTxnIdPre, labelTxnId, labelCointType, labelCointTypeValue, labelDate, labelDateValue, labelAddress, labelAddressValue } };

                // The card's background color depends on the transaction type, through its own
                // converter.
                GridTransaction.SetBinding(BackgroundColorProperty, new Binding("TransactionType", BindingMode.Default, new TransactionTypeColorConvertor()));

                Frame frameGrid = new Frame { Padding = new Thickness(0), Margin = new Thickness(3), CornerRadius = 7, HasShadow = true, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill, Content = GridTransaction };
                return new ViewCell { View = frameGrid };
            });

            Content = new Grid
            {

                RowDefinitions = new RowDefinitionCollection {  new RowDefinition {Height= new GridLength(1, GridUnitType.Auto)} },
                ColumnDefinitions = new ColumnDefinitionCollection {new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star)}, new ColumnDefinition {Width =  new GridLength(5, GridUnitType.Star) } },
                Children =
                {
                PickerCoinType,
                PickerTransactionType,
                ListViewTransactions,
                LabelNodata
                }
            };

        }

        /// <summary>
        /// Setting the selection back to null removes the highlight after a tap, so the list acts
        /// as read-only.
        /// </summary>
        private void ListViewTransactions_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            ListView list = sender as ListView;
            if (list != null)
            {
                list.SelectedItem = null;
            }
        }

        /// <summary>
        /// Infinite scroll: the next page is requested only when the last loaded item comes into
        /// view. Nothing is requested while a refresh or load is running, or while the list holds
        /// less than one full page. For example, with a PageSize of 20, a list of 15 items means
        /// the server had no more, so no request is made.
        /// </summary>
        private void ListViewTransactions_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {

            if (e.Item is Transaction)
            {
                var item = e.Item as Transaction;
                if (UserTransactions.Last() == item)
                {
                    if (!ListViewTransactions.IsRefreshing && !IsBusy)
                        if (UserTransactions.Count >= TransactionOptions.PageSize)
                            GetTransactions();
                }
            }
        }

        /// <summary>
        /// Index 0 ("All") turns the type filter off. Any other index is cast to
        /// WalletTransactionType and then reduced by one, so "Deposit" (1) gives enum value 0 and
        /// "Withdraw" (2) gives 1.
        /// </summary>
        private void PickerTransactionType_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                if (PickerTransactionType.SelectedIndex == 0)
                {
                    TransactionOptions.ApplyTransactionType = false;
                }
                else
                {
                    TransactionOptions.TransactionType = (WalletTransactionType)PickerTransactionType.SelectedIndex - 1;
                    TransactionOptions.ApplyTransactionType = true;

                }
                // Any filter change starts over: paging is reset and the old items are removed
                // before loading again.
                TransactionOptions.PageNumber = 0;
                UserTransactions.Clear();
                GetTransactions();

            }
            catch (Exception){
                UserDialogs.Instance.Toast("Unable to load transactions");
            }
        }
        /// <summary>
        /// Picker position k, for k above 0, is cast straight to CoinType value k. This depends on
        /// the coin list order, after the "All" entry added at position 0, lining up with the
        /// enum's numbering.
        /// </summary>
        private void PickerCoinType_SelectedIndexChanged(object sender, EventArgs e)
        {
            TransactionOptions.PageNumber = 0;
            if (PickerCoinType.SelectedIndex > 0)
            {
                TransactionOptions.ApplyTypeOfCoin = true;
                TransactionOptions.TypeOfCoin = (CoinType)PickerCoinType.SelectedIndex;
                
            }
            else
            {
                TransactionOptions.ApplyTypeOfCoin = false;
            }
            UserTransactions.Clear();
            GetTransactions();
        }
        #endregion

        #region APIS

        /// <summary>
        /// IsBusy is the single guard against loads running at the same time: each exit path sets
        /// it back to false. A call made while a load is running simply returns without queuing.
        /// </summary>
        private async Task GetTransactions()
        {
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                return;
            }
            var walletsClient = Clients.GetWalletsClient();
            UserDialogs.Instance.ShowLoading();
            try
            {
                // The user id and token are read from stored settings on every call and sent with
                // the current TransactionOptions.
                var transactions = await walletsClient.GetWalletTransactionsAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString(), TransactionOptions);
                // An empty or null result on page 0 means there is nothing at all for these
                // filters, so the list is swapped for the "No Transactions yet" label. On a later
                // page it only means the end of the data has been reached.
                if (transactions == null || transactions.Count <= 0)
                {
                    IsBusy = false;
                    if (TransactionOptions.PageNumber == 0)
                    {
                        ListViewTransactions.IsVisible = false;
                        LabelNodata.IsVisible = true;
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("No more data to load");
                    }
                    return;
                }
                IsBusy = false;
                ListViewTransactions.IsVisible = true;
                LabelNodata.IsVisible = false;
                // The scan by TransactionId stops duplicates when a page is fetched again, for
                // example after OnAppearing resets PageNumber without clearing the collection.
                // Each incoming item is compared with every stored one.
                foreach (var transaction in transactions)
                {
                    bool itemExists = false;
                    for (int i = 0; i < UserTransactions.Count; i++)
                    {
                        if (UserTransactions[i].TransactionId == transaction.TransactionId){
                            itemExists = true;
                            break;
                        }
                    }
                    if (!itemExists){
                        UserTransactions.Add(transaction);
                    }
                }

                // The same collection instance is assigned each time, and new items show through
                // its change notifications.
                ListViewTransactions.ItemsSource = UserTransactions;
                // The page number goes up only after a non-empty page loads without error, so a
                // failed or empty request retries the same page next time.
                TransactionOptions.PageNumber++;
            }
            catch (Exception)
            {
                IsBusy = false;
                await DisplayAlert("Oops!", "Unable to load data, please try again", "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Fills the coin picker from the coins service, with an extra "All" entry at index 0
        /// meaning no coin filter.
        /// </summary>
        private async Task GetCryptoCoins()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }
            var coinsClient = Clients.GetCoinsClient();
            try
            {
                var cryptoCoins = await coinsClient.GetCryptoCoinsAsync("YOUR_API_KEY");
                if (cryptoCoins == null || cryptoCoins.Count <= 0)
                {
                    await DisplayAlert("Oops!", "Unable to load data, please try again", "Ok");
                    return;
                }
                cryptoCoins.Insert(0, new CryptoCoin { CoinName = "All" });
                PickerCoinType.ItemsSource = cryptoCoins;
                PickerCoinType.ItemDisplayBinding = new Binding("CoinName");
                // Index 0 is selected before the handler is attached, so this does not start a
                // load.
                PickerCoinType.SelectedIndex = 0;
                // The handler is removed before being added again because this method runs on
                // every OnAppearing, and adding it each time would otherwise attach it more than
                // once.
                PickerCoinType.SelectedIndexChanged -= PickerCoinType_SelectedIndexChanged;
                PickerCoinType.SelectedIndexChanged += PickerCoinType_SelectedIndexChanged;
            }
            catch (Exception)
            {
                await DisplayAlert("Oops!", "Unable to load data, please try again", "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }
        #endregion



    }
}
