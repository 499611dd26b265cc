/*
 * Shows a searchable list of coin exchange pairs loaded from the API server in pages of 1000, and
 * stores the tapped pair's coins as settings before going to the home page. OnAppearing starts the
 * first download, and ItemAppearing asks for the next page when the last loaded row scrolls into
 * view. GetCoinExchangeTypes appends each page to the shared ExchangeTypes collection, and the
 * IsDownloading flag keeps two downloads from running at once. Search text swaps the list's
 * ItemsSource for a filtered copy, and an empty search shows every item.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Plugin.Connectivity;
using ElvaTor.Common;
using ElvaTor.Converter;
using ElvaTor.OrdersApi;
using Xamarin.Forms;

namespace ElvaTor.Views.Home
{
    public class SelectCoinExchangeType : ContentPage
    {
        #region Private
        private SearchBar searchBar;
        private ListView ListViewExchangeTypes;
        /// <summary>
        /// Holds every pair downloaded so far, across all pages. It is the list's ItemsSource until
        /// a search replaces it.
        /// </summary>
        private ObservableCollection<CoinExchangeType> ExchangeTypes = new ObservableCollection<CoinExchangeType>();
        /// <summary>
        /// The same options object is sent on every request. Only PageNumber changes, when the
        /// paging handler advances it, so each call asks for the next block of up to 1000 pairs.
        /// </summary>
        private GetCoinExchangeTypeOptions Options = new GetCoinExchangeTypeOptions()
        {
            PageSize = 1000,
            PageNumber = 0,
            ApplyReferenceCoinType = false,
            ApplyTargetCoinType = false,
            TargetCoinType = CoinType.Bitcoin,
            ReferenceCoinType = CoinType.Bitkin
        };
        /// <summary>
        /// Set while a request is running. GetCoinExchangeTypes checks it on entry because its
        /// callers do not await it.
        /// </summary>
        private bool IsDownloading;
        #endregion Private

        #region Constructor
        public SelectCoinExchangeType()
        {
            InitializeUI();
        }
        #endregion Constructor

        #region Override
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // get all coin options from api server
            if (ExchangeTypes.Count <= 0)
                GetCoinExchangeTypes();
        }
        #endregion Override

        #region Private
        private void InitializeUI()
        {
            this.BackgroundColor = Color.FromHex("#FBFBFB");

            searchBar = new SearchBar()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Placeholder = "Search eg. BTK/USDT",
            };

            searchBar.TextChanged += SearchBar_TextChanged;

            ListViewExchangeTypes = new ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => {
                    // Column 0 holds the converter-formatted pair text spanning both rows. Column
                    // 1 holds the rate in the taller top row and its last-updated time in the
                    // bottom row.
                    Label labelTextBase = new Label
                    {
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        TextColor = Color.FromHex("#757575")
                    };
                    Grid.SetColumn(labelTextBase, 0);
					Grid.SetRow(labelTextBase, 0);
					Grid.SetRowSpan(labelTextBase, 2);
					labelTextBase.SetBinding(Label.TextProperty, new Binding(".", converter: new SelectCoinExchangeTypeTextConverter()));

                    Label labelRate = new Label
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.End,
                        TextColor = Color.FromHex("#757575"),
                    };
                    Grid.SetColumn(labelRate, 1);
                    Grid.SetRow(labelRate, 0);
                    // Rate goes through OrderDecimalPlacesConverter with parameter 8.
                    labelRate.SetBinding(Label.TextProperty, new Binding("Rate", converter: new OrderDecimalPlacesConverter(), converterParameter: 8));

                    Label labelTextRateLastUpdated = new Label
                    {
                        HorizontalOptions = LayoutOptions.End,
                        VerticalOptions = LayoutOptions.Start,
                        FontSize = Device.GetNamedSize(NamedSize.Micro, typeof(Label)),
                        TextColor = Color.LightGray
                    };
                    Grid.SetColumn(labelTextRateLastUpdated, 1);
                    Grid.SetRow(labelTextRateLastUpdated, 1);
                    labelTextRateLastUpdated.SetBinding(Label.TextProperty, new Binding("RateLastUpdated", converter: new TimeFormatConverter()));

                    // The two equal star columns split the row width in half. The 0.6/0.4 star
                    // rows give the rate 60% of the height and the timestamp 40%.
                    var grid = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        ColumnDefinitions =
                        {
                            new ColumnDefinition{ Width = new GridLength(5, GridUnitType.Star) },
                            new ColumnDefinition{ Width = new GridLength(5, GridUnitType.Star) }
                        },
                        RowDefinitions =
                        {
                            new RowDefinition{ Height = new GridLength(0.6, GridUnitType.Star) },
                            new RowDefinition{ Height = new GridLength(0.4, GridUnitType.Star) }
                        },
                        RowSpacing = 1,
                        Padding = new Thickness(5, 2),
                    };

                    grid.Children.Add(labelTextBase);
                    grid.Children.Add(labelRate);
                    grid.Children.Add(labelTextRateLastUpdated);

                    return new ViewCell { View = grid };
                }),
                ItemsSource = ExchangeTypes
            };

            ListViewExchangeTypes.ItemAppearing += ListViewExchangeTypes_ItemAppearing;
            ListViewExchangeTypes.ItemSelected += ListViewExchangeTypes_ItemSelected;

            var stackLayout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };

            stackLayout.Children.Add(searchBar);
            stackLayout.Children.Add(ListViewExchangeTypes);

            this.Content = stackLayout;
        }

        private void SearchBar_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Lowercases the text and splits it on '/'. For example, "BTK/USDT" becomes
            // ["btk","usdt"]. Empty or null text gives the single segment [""], which every
            // Contains call matches, so all items pass.
            var newFilter = (e.NewTextValue ?? "").ToLower().Split('/');
            if (newFilter != null && newFilter.Length > 0)
            {
                // let's filter by the first one on both target and reference
                var filteredItems = new ObservableCollection<CoinExchangeType>();

                // The first pass keeps a pair when the first segment appears in the abbreviation
                // or name of either its target coin or its reference coin.
                foreach(var item in ExchangeTypes)
                {
                    if(item.TargetCoin.CoinAbbreviation.ToLower().Contains(newFilter[0]) || item.TargetCoin.CoinName.ToLower().Contains(newFilter[0]) ||
                        item.ReferenceCoin.CoinAbbreviation.ToLower().Contains(newFilter[0]) || item.ReferenceCoin.CoinName.ToLower().Contains(newFilter[0]))
                    {
                        filteredItems.Add(item);
                    }
                }

                // With a second segment, the first segment must match the target coin and the
                // second the reference coin. For "btk/usdt", a pair passes only when its target
                // contains "btk" and its reference contains "usdt". Any segments after the second
                // are ignored.
                if (newFilter.Length > 1)
                {
                    // let's now filter by 2nd option
                    var filteredItems2 = new ObservableCollection<CoinExchangeType>();

                    foreach (var item in filteredItems)
                    {
                        if (item.TargetCoin.CoinAbbreviation.ToLower().Contains(newFilter[0]) || item.TargetCoin.CoinName.ToLower().Contains(newFilter[0]))
                        {
                            // so this main coin is no in the first part now search on the sub coin 
                            if (item.ReferenceCoin.CoinAbbreviation.ToLower().Contains(newFilter[1]) || item.ReferenceCoin.CoinName.ToLower().Contains(newFilter[1]))
                            {
                                filteredItems2.Add(item);
                            }
                        }
                    }

                    filteredItems = filteredItems2;
                }

                // Filtered results go into a new collection, so ExchangeTypes itself is never
                // changed by searching.
                ListViewExchangeTypes.ItemsSource = filteredItems;
            }
            else
            {
                ListViewExchangeTypes.ItemsSource = ExchangeTypes;
            }
        }

        private void ListViewExchangeTypes_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Stores both coins of the chosen pair, plus a flag that is true only when the pair's
            // Source is "T".
            if (e.SelectedItem is CoinExchangeType exchangeType)
            {
                // set the selected coins..
                Common.Helper.SetSetting("TargetCurrency", exchangeType.TargetCoin);
                Common.Helper.SetSetting("ReferenceCurrency", exchangeType.ReferenceCoin);
                Common.Helper.SetSetting("ExchangeSource", exchangeType.Source == "T" ? true : false );

                // navigate to homepage
                App.NavigateToHome();
            }

            // Clearing the selection lets the same row be tapped again. It raises ItemSelected
            // once more with a null item, which the type check above skips.
            ListViewExchangeTypes.SelectedItem = null;
        }

        private void ListViewExchangeTypes_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // i should only get items if its the last item...then add the page number then get the items then add results
            if (e is object && ExchangeTypes != null && ExchangeTypes.Count >= Options.PageSize && e.Item == ExchangeTypes.Last())
            {
                // so its the last item in list, so now add a page number and get items and refresh list
                Options.PageNumber += 1;
                // Runs without await, so the handler returns at once and IsDownloading guards
                // against a second overlapping request.
                GetCoinExchangeTypes();
            }
        }
        private async Task GetCoinExchangeTypes()
        {
            if (!IsDownloading)
            {
                // The flag is set before any await, so a second call that arrives while this one
                // is running returns without doing anything.
                IsDownloading = true;

                // check if we have connection
                if (CrossConnectivity.Current.IsConnected == false)
                {
                    // This return comes before ShowLoading and outside the try, so the flag has to
                    // be reset here by hand.
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsDownloading = false;
                    return;
                }

                // get the client..
                var coinsClient = Common.Clients.GetCoinsClient();

                // get the coins...
                UserDialogs.Instance.ShowLoading();

                // Every exit from this block, including the null-result return and a failed
                // request, passes through finally. That hides the loading dialog and clears
                // IsDownloading.
                try
                {
                    var items = await coinsClient.GetCoinExchangeTypesAsync("YOUR_API_KEY", Options);
                    if (items == null)
                    {
                        UserDialogs.Instance.Toast("Unable to load, please try again!");
                        return;
                    }

                    // New items are appended to the end of the shared collection. The list updates
                    // live unless a search filter has swapped its ItemsSource.
                    foreach (var item in items)
                        ExchangeTypes.Add(item);
                }
                catch (System.Exception ex)
                {
                    // Any failure shows a single generic alert and adds no items.
                    await DisplayAlert("Oops!", "Unable to load coins, please try again", "Ok");
                }
                finally
                {
                    UserDialogs.Instance.HideLoading();
                    IsDownloading = false;
                }
                #endregion
            }
        }
    }
}
