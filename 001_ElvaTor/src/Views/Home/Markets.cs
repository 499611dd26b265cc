/*
 * Shows exchange markets fetched from the coins API, with a search bar that filters them by target
 * coin name. The constructor sets the request options once, and every time the page appears
 * GetMarkets reloads the data. GetMarkets refills the shared cryptoCoinMarkets collection and then
 * reruns the search handler with the current text. As a result, the list shows either that
 * collection or a filtered copy of it. CheckAppVersion separately prompts the user to update when
 * Helper reports the installed version is not the latest.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Acr.UserDialogs;
using ElvaTor.Common;
using ElvaTor.OrdersApi;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.Net.Http;
using Plugin.LatestVersion;
using Newtonsoft.Json;
using Plugin.Connectivity;
using ElvaTor.Converter;

namespace ElvaTor.Views.Home
{
    public class Markets : ContentPage
    {


        /// <summary>
        /// Kept as a field so GetMarkets can read the current search text when it reapplies the
        /// filter after a reload.
        /// </summary>
        SearchBar searchBar;

        /// <summary>
        /// Reassigned each time the item template builds a cell, so it only ever refers to the
        /// label of the most recently created cell.
        /// </summary>
        private Label LabelLatestRate;

        private ListView ListViewMarkets;
        private Label LabelAvailableBalance;
        private Label LabelPendingBalance;
        private Grid GridMarkets;
        /// <summary>
        /// One options instance is reused for every request, so the values set in the constructor
        /// apply to each reload.
        /// </summary>
        private GetCoinExchangeTypeOptions GetCoinExchangeTypeOptions = new GetCoinExchangeTypeOptions();
        /// <summary>
        /// Holds the full result set; the search handler never modifies it and builds a separate
        /// collection for each filtered view.
        /// </summary>
        private ObservableCollection<CoinExchangeType> cryptoCoinMarkets = new ObservableCollection<CoinExchangeType>();
        public Markets()
        {

            // Requests page 0 with up to 200 entries, using USDT as the reference coin.
            GetCoinExchangeTypeOptions.PageNumber = 0;
            GetCoinExchangeTypeOptions.PageSize = 200;
            GetCoinExchangeTypeOptions.ApplyReferenceCoinType = true;
            GetCoinExchangeTypeOptions.ReferenceCoinType = CoinType.USDT;
            InitializeUI();
            var helpers = new Helper();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The returned task is not awaited, so the page finishes appearing while the load
            // runs, and GetMarkets reports its own failures.
            GetMarkets();
        }

        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");
            searchBar = new SearchBar()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            Grid.SetRow(searchBar, 0);
            Grid.SetColumn(searchBar, 0);
            Grid.SetColumnSpan(searchBar, 2);
            searchBar.TextChanged += SearchBar_TextChanged;

            ListViewMarkets = new ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
            };
            Grid.SetRow(ListViewMarkets, 1);
            Grid.SetColumn(ListViewMarkets, 0);
            Grid.SetColumnSpan(ListViewMarkets, 2);

            // The lambda runs once per created cell, so each cell gets its own labels bound to its
            // CoinExchangeType item.
            ListViewMarkets.ItemTemplate = new DataTemplate(() =>
            {
                var labelCoinType = new Label()
                {
                    Text = "Coin",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(labelCoinType, 0);
                Grid.SetColumn(labelCoinType, 0);

                var labelCoinName = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill

                };
                Grid.SetRow(labelCoinName, 0);
                Grid.SetColumn(labelCoinName, 1);

                LabelLatestRate = new Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill

                };
                Grid.SetRow(LabelLatestRate, 1);
                Grid.SetColumn(LabelLatestRate, 1);

                var labelLatestRateTitle = new Label()
                {
                    Text = "Latest Rate",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    FontAttributes = FontAttributes.Bold,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                };
                Grid.SetRow(labelLatestRateTitle, 1);
                Grid.SetColumn(labelLatestRateTitle, 0);

                // Rate is passed 8 as the converter parameter, and TargetCoin is turned into
                // display text by CoinNameConvertor.
                LabelLatestRate.SetBinding(Label.TextProperty, new Binding("Rate", converter:new OrderDecimalPlacesConverter(), converterParameter:8));
                labelCoinName.SetBinding(Label.TextProperty, new Binding("TargetCoin", converter:new CoinNameConvertor()));

                // Equal 5:5 star columns put the titles in the left half and the values in the
                // right half; both rows size to their content.
                GridMarkets = new Grid()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),

                    ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(5,GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(5,GridUnitType.Star) } },
                    RowDefinitions = { new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }, new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) } },
                    Children = { labelCoinType, labelCoinName, labelLatestRateTitle, LabelLatestRate }
                };

                var frameMarket = new Frame()
                {
                    Padding = 4,
                    Margin = new Thickness(5,3),
                    CornerRadius=7,
                    HasShadow = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    BorderColor=Color.LightGray,
                    Content = GridMarkets
                };

                return new ViewCell()
                {
                    View = frameMarket
                };
            });

            ListViewMarkets.ItemSelected += (a, e) =>
            {
                
                // Clearing the selection right away keeps a tapped row from staying highlighted
                // and lets the same row be tapped again.
                ListViewMarkets.SelectedItem = null;
            };

            var stackLayoutMarkets = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                 {
                     searchBar,
                    ListViewMarkets
                 }
            };

            this.Content = stackLayoutMarkets;
        }

        

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty or whitespace-only text shows the full collection. Clearing the property first
            // means reassigning the same instance still resets the list's source.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ListViewMarkets.ClearValue(ItemsView<Cell>.ItemsSourceProperty);
                ListViewMarkets.ItemsSource = cryptoCoinMarkets;

                return;
            }


            // Matching is a case-insensitive substring test on TargetCoin.CoinName. For example,
            // "BIT" becomes "bit" and matches "Bitcoin". A new collection is built on every text
            // change.
            var resultList = new ObservableCollection<CoinExchangeType>();
            foreach (var item in cryptoCoinMarkets)
            {
                if (item.TargetCoin.CoinName.ToLower().Contains(e.NewTextValue.ToLower()))
                {
                    resultList.Add(item);
                }
            }
            ListViewMarkets.ClearValue(ItemsView<Cell>.ItemsSourceProperty);
            ListViewMarkets.ItemsSource = resultList;

        }

        private async Task GetMarkets()
        {
            // Returns before the loading indicator is shown, so no HideLoading is needed on this
            // path.
            if (!Plugin.Connectivity.CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }
            CoinsClient client = Clients.GetCoinsClient();
            UserDialogs.Instance.ShowLoading();
            try
            {

                var helper = new Helper();
                var appKey = "YOUR_APP_KEY";

                var markets = await client.GetCoinExchangeTypesAsync(appKey, GetCoinExchangeTypeOptions);


               
                // On a null or empty result, the alert is shown and the existing list stays as it
                // was; the finally block still hides the loading indicator.
                if (markets == null || markets.Count == 0)
                {
                     await DisplayAlert("Oops!", "Unable to get markets, please try again", "Ok");
                    return;
                   
                }
                // The same instance is cleared and refilled rather than replaced, so a ListView
                // already bound to it receives the change notifications.
                cryptoCoinMarkets.Clear();
                foreach (var item in markets)
                {
                    cryptoCoinMarkets.Add(item);
                }
                // Reapplies the current search text so a reload keeps the user's filter; null text
                // falls into the show-everything branch.
                SearchBar_TextChanged(searchBar, new TextChangedEventArgs(null, searchBar.Text));
              
            }
            catch (Exception ee)
            {
                // Any exception from the request ends here and leaves the previously loaded
                // markets on screen.
                await DisplayAlert("Oops!", "Unable to markets, please try again", "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

   

        /// <summary>
        /// Asks Helper whether the installed version is the latest. If it is not, shows an alert
        /// and then opens the store page. Any exception is swallowed, so a failed check shows
        /// nothing.
        /// </summary>
        public async Task CheckAppVersion()
        {
            try
            {

                var isUsingLatestVersion = await Helper.IsUsingLatestVersion();
                if (!isUsingLatestVersion)
                {

                    await DisplayAlert("New Version", "There is a new version of this app available. Kindly update your app before continute.", "Ok");
                    // Runs only after the user dismisses the alert, because the alert is awaited
                    // first.
                    await CrossLatestVersion.Current.OpenAppInStore();

                }
            }
            catch (Exception e)
            {
            }
        }
    }
}
