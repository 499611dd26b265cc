/*
 * Builds, in code only, a page that shows the user's balance for each coin as a framed card, with
 * a search box above the list that filters the cards by coin name. Each time the page appears it
 * checks connectivity and fetches the balances from the wallets client using the stored user id
 * and token. It then refills one shared collection and reruns the search filter with the current
 * text. That rerun is also what first gives the list its items source. After that, search input
 * either points the list back at the shared collection or gives it a new filtered copy.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using ElvaTor.OrdersApi;
using ElvaTor.Common;
using ElvaTor.Converter;

using Xamarin.Forms;
using Plugin.Connectivity;
using Plugin.Connectivity.Abstractions;
using Acr.UserDialogs;
using Xamarin.Forms.Xaml;

namespace ElvaTor.Views.Wallet
{
    /// <summary>
    /// User balance details
    /// </summary>
    public class Balance : ContentPage
    {
        /// <summary>
        /// The text-changed handler is attached in InitializeUI, so search filtering only works
        /// after the constructor has run.
        /// </summary>
        SearchBar searchBar;
        /// <summary>
        /// Reassigned each time the item template builds a cell, so it refers to the controls of
        /// the most recently created cell, not to one fixed label.
        /// </summary>
        Label LabelTotalBalance;
        ListView ListViewBalance;
        Label LabelAvailableBalance;
        Label LabelPendingBalance;
        Grid GridBalance;
        /// <summary>
        /// The full list from the last successful fetch. It is cleared and refilled in place, never
        /// replaced, so a list already bound to it sees the new items.
        /// </summary>
        ObservableCollection<CryptoCoinBalance> cryptoCoinBalances = new ObservableCollection<CryptoCoinBalance>();
      
        public Balance()
        {
            Title = "Balance";
            InitializeUI();
        }

        /// <summary>
        /// Runs on every appearance, so coming back to the page reloads the balances. The returned
        /// task is not awaited, so the base call and this method finish before the fetch does.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetUserBalances();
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

            ListViewBalance = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };

            Grid.SetRow(ListViewBalance, 1);
            Grid.SetColumn(ListViewBalance, 0);
            Grid.SetColumnSpan(ListViewBalance, 2);

            // The template runs once per cell. The binding context of each cell is its
            // CryptoCoinBalance item, which the bindings below resolve against.
            ListViewBalance.ItemTemplate = new DataTemplate(() =>
            {
                Label LabelWalletCoin = new Label
                {
                    Text = "Coin",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };
                
                Grid.SetRow(LabelWalletCoin, 0);
                Grid.SetColumn(LabelWalletCoin, 0);

                Label LabelCoinName = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,

                };
                Grid.SetRow(LabelCoinName, 0);
                Grid.SetColumn(LabelCoinName, 1);

                LabelTotalBalance = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill
                };
                Grid.SetRow(LabelTotalBalance, 1);
                Grid.SetColumn(LabelTotalBalance, 1);

                Label LabelTotBalance = new Label
                {
                    Text = "Total Balance",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold 
                };

                Grid.SetRow(LabelTotBalance, 1);
                Grid.SetColumn(LabelTotBalance, 0);

                Label LabelAvBalance = new Label
                {
                    Text = "Available balance",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold 
                };

                Grid.SetRow(LabelAvBalance, 2);
                Grid.SetColumn(LabelAvBalance, 0);

                LabelAvailableBalance = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,

                    
                };
                Grid.SetRow(LabelAvailableBalance, 2);
                Grid.SetColumn(LabelAvailableBalance, 1);

                Label LabelPBalance = new Label
                {
                    Text = "Pending balance",
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    FontAttributes = FontAttributes.Bold
                };

                Grid.SetRow(LabelPBalance, 3);
                Grid.SetColumn(LabelPBalance, 0);

                LabelPendingBalance = new Label
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill

                };
                Grid.SetRow(LabelPendingBalance, 3);
                Grid.SetColumn(LabelPendingBalance, 1);

                // Binds the whole Balance object rather than one field, so the converter receives
                // the full object and produces the total text from it.
                LabelTotalBalance.SetBinding(Label.TextProperty, new Binding("Balance", converter: new BalanceTotalAmountConverter()));
                // The parameter 8 is handed to the converter as its decimal-places argument. The
                // pending balance label below uses the same value.
                LabelAvailableBalance.SetBinding(Label.TextProperty, new Binding("Balance.AvailableBalance", converter: new OrderDecimalPlacesConverter(), converterParameter: 8));
                LabelPendingBalance.SetBinding(Label.TextProperty, new Binding("Balance.PendingBalance", converter: new OrderDecimalPlacesConverter(), converterParameter: 8));
                LabelCoinName.SetBinding(Label.TextProperty, new Binding("CoinName"));


                // Defines two equal star-width columns, giving label and value half the width
                // each. Only two row definitions are declared, although the children below use
                // rows 0 to 3.
                GridBalance = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },

                   },
                    RowDefinitions = {
                      new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                      new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    }
                };

                GridBalance.Children.Add(LabelWalletCoin);
                GridBalance.Children.Add(LabelCoinName);
                GridBalance.Children.Add(LabelTotalBalance);
                GridBalance.Children.Add(LabelTotBalance);
                GridBalance.Children.Add(LabelAvBalance);
                GridBalance.Children.Add(LabelAvailableBalance);
                GridBalance.Children.Add(LabelPBalance);
                GridBalance.Children.Add(LabelPendingBalance);


                // Wraps the grid in a rounded, shadowed, bordered frame. The margin keeps a small
                // gap between cards, since list separators are turned off.
                Frame frmBalance = new Frame
                {
                   Padding = new Thickness(4),
                   Margin = new Thickness(5, 3),
                    CornerRadius = 7,
                    HasShadow = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    BorderColor = Color.LightGray,
                    Content = GridBalance
                };

                return new ViewCell { View = frmBalance };

            });


            // Clearing the selection at once keeps a tapped card from staying highlighted. Setting
            // it to null raises ItemSelected again, but the second null assignment changes
            // nothing, so it does not loop.
            ListViewBalance.ItemSelected += (a, e) =>
            {
                ListViewBalance.SelectedItem = null;
            };

            // The page content is a vertical stack of the search bar above the list. The grid row
            // and column values set earlier on these two views do not place them here.
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    searchBar,
                    ListViewBalance,
                }
            };
            
        }

        /// <summary>
        /// Also called directly from GetUserBalances after each refill, so that the list reflects
        /// both new data and the current filter.
        /// </summary>
        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Empty, null or whitespace-only text shows the full shared collection. As a result,
            // later refills show up in the list without needing to filter again.
            if (string.IsNullOrWhiteSpace(e.NewTextValue))
            {
                ListViewBalance.ClearValue(ListView.ItemsSourceProperty);
                ListViewBalance.ItemsSource = cryptoCoinBalances;
            }
            else
            {
                // Builds a new collection on each keystroke. It is a snapshot, so changes to the
                // shared collection are not reflected until the filter runs again.
                ObservableCollection<CryptoCoinBalance> searchResult = new ObservableCollection<CryptoCoinBalance>();
                foreach (var item in cryptoCoinBalances)
                {
                    // Case-insensitive substring match on the coin name. For example, the text
                    // "Co" lowers to "co", and that keeps an item named "Alpha Coin" because
                    // "alpha coin" contains "co".
                    if (item.CoinName.ToLower().Contains(e.NewTextValue.ToLower()))
                    {
                        searchResult.Add(item);
                    }
                }

                // Clears the property before assigning, so the list resets its source even when
                // the new value is the same shared collection.
                ListViewBalance.ClearValue(ListView.ItemsSourceProperty);
                ListViewBalance.ItemsSource = searchResult;
            }
        }
        async Task GetUserBalances()
        {
            // Returns after a toast without a network call. The loading dialog has not been shown
            // yet, so nothing needs hiding on this path.
            if (!CrossConnectivity.Current.IsConnected)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            WalletsClient client = Clients.GetWalletsClient();

            // Shown only after the connectivity check. The finally block below hides it on both
            // success and failure.
            Acr.UserDialogs.UserDialogs.Instance.ShowLoading(null);

            try
            {
                // Both settings are read and turned into strings before the call. A failure here,
                // including a missing setting, goes to the catch below and shows the same alert as
                // a null result.
                var userWalletBalances = await client.GetUserWalletBalancesAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());

                if (userWalletBalances == null)
                {
                    // On a null result the shared collection is left as it was, so earlier
                    // balances stay visible.
                    await DisplayAlert("Oops!", "Unable to load wallet, please try again", "Ok");
                }
                else
                {
                    // Clears and refills in place rather than assigning a new collection, so the
                    // list stays bound to the same instance.
                    cryptoCoinBalances.Clear();
                    foreach (var uWalletBalance in userWalletBalances)
                    {
                        cryptoCoinBalances.Add(uWalletBalance);
                    }
                    // Reruns the filter with the current search text and a null old value. With an
                    // empty search box this assigns the shared collection to the list, which is
                    // how the list is first filled.
                    SearchBar_TextChanged(searchBar, new TextChangedEventArgs(null, searchBar.Text));
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Oops!", "Unable to load wallet, please try again", "Ok");
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
            }

        }
    }
}
