/*
 * Shows the orders of the user whose id is stored under the UserId setting as a scrolling list of
 * cards, fetched page by page from the exchange client. GetOrders is the only loader. It fetches
 * the page that OrderOptions describes, appends the results to CoinOrders, and then advances
 * PageNumber. Four things call it: the page appearing, the last card scrolling into view,
 * pull-to-refresh, and the filter popup closing with changes. Refresh and filter first empty the
 * list and reset the page to 0. The page's IsBusy flag keeps loads from overlapping, and tapping a
 * closed order opens its details.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using ElvaTor.Common;
using ElvaTor.Converter;
using ElvaTor.OrdersApi;
using Xamarin.Forms;
using Acr.UserDialogs;
using Rg.Plugins.Popup.Extensions;
using Plugin.Connectivity;

namespace ElvaTor.Views.Exchange
{
    public class Orders : ContentPage
    {
        /// <summary>
        /// This is the list's ItemsSource, so adding to it or clearing it updates the view
        /// directly. GetOrders only ever appends to it, and the refresh and filter paths clear it
        /// before reloading.
        /// </summary>
        ObservableCollection<CoinOrder> CoinOrders = new ObservableCollection<CoinOrder>();
        ListView ListViewOrders;
        /// <summary>
        /// The item template reassigns this for every cell it builds, so it only refers to the grid
        /// of the card built most recently.
        /// </summary>
        Grid GridOrders;
        /// <summary>
        /// Paging and filter state sent with every request. PageNumber is the next page to fetch:
        /// it starts at 0 and advances after each successful load. The filter popup can replace
        /// this whole object.
        /// </summary>
        GetOrdersOptions OrderOptions = new GetOrdersOptions()
        {
            PageSize = 20,
            PageNumber = 0,
            ApplyOrderSide = false,
            ApplyOrderType = false,
            ApplyReferenceCurrency = false,
            ApplySortByCoins = false,
            ApplySortByPrice = false,
            ApplyTargetCurrency = false,
            StatusOfOrder = OrderStatus.Closed,
            TargetCurrency = CoinType.Bitkin,
            ReferenceCurrency = CoinType.Bitkin,
            OrderSide = OrderSide.Buy,
            SortByOrderedOnAscending = false,
        };
        public Orders()
        {
            Title = "My Orders";
            InitializeUI();
            // UserId is set after the UI is built. The first load runs from OnAppearing, after the
            // constructor has finished, so that request already carries the id.
            OrderOptions.UserId = Helper.GetSetting("UserId").ToString();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, including a return from the details page. The list is
            // not cleared and the page is not reset here, so each appearance appends the next
            // page. The call is not awaited, and the IsBusy check in GetOrders stops overlapping
            // loads.
            GetOrders();
        }
        void InitializeUI()
        {
            this.BackgroundColor = Color.FromHex("#FBFBFB");
            ListViewOrders = new ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(
                () =>
                {
                    // Each card is a 4x4 grid of bold captions beside their values. The "Amount"
                    // caption's value label is bound to Price.
                    Label amountText = new Label() { Text = "Amount", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    amountText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    amountText.FontAttributes = FontAttributes.Bold;

                    Grid.SetRow(amountText, 0);
                    Grid.SetColumn(amountText, 0);
                    Label amountValue = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    Grid.SetRow(amountValue, 0);
                    Grid.SetColumn(amountValue, 1);
                    // The order date fills columns 2 and 3 of the top row, beside the amount.
                    Label orderDate = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    Grid.SetRow(orderDate, 0);
                    Grid.SetColumn(orderDate, 2);
                    Grid.SetColumnSpan(orderDate, 2);

                    Label coinText = new Label() { Text = "Coins", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    coinText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    coinText.FontAttributes = FontAttributes.Bold;

                    Grid.SetRow(coinText, 1);
                    Grid.SetColumn(coinText, 0);

                    Label coinsValue = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    Grid.SetRow(coinsValue, 1);
                    Grid.SetColumn(coinsValue, 1);

                    Label filledText = new Label() { Text = "Filled", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    filledText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    filledText.FontAttributes = FontAttributes.Bold;

                    Grid.SetRow(filledText, 1);
                    Grid.SetColumn(filledText, 2);

                    Label filledCoinValue = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    Grid.SetRow(filledCoinValue, 1);
                    Grid.SetColumn(filledCoinValue, 3);

                    Label orderSideText = new Label() { Text = "Order side", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    orderSideText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    orderSideText.FontAttributes = FontAttributes.Bold;

                    Grid.SetRow(orderSideText, 2);
                    Grid.SetColumn(orderSideText, 0);

                    Label orderSideValue = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    Grid.SetRow(orderSideValue, 2);
                    Grid.SetColumn(orderSideValue, 1);

                    Label statusText = new Label() { Text = "Status", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    statusText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    statusText.FontAttributes = FontAttributes.Bold;

                    Grid.SetRow(statusText, 2);
                    Grid.SetColumn(statusText, 2);

                    Label statusValue = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    Grid.SetRow(statusValue, 2);
                    Grid.SetColumn(statusValue, 3);

                    Label pairText = new Label() { Text = "Pair", HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    pairText.FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
                    pairText.FontAttributes = FontAttributes.Bold;

                    Grid.SetRow(pairText, 3);
                    Grid.SetColumn(pairText, 0);

                    Label pairValue = new Label() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Fill };
                    Grid.SetRow(pairValue, 3);
                    Grid.SetColumn(pairValue, 1);
                    // The pair value spans columns 1 and 2 of the last row.
                    Grid.SetColumnSpan(pairValue, 2);

                    // The Price, Coins and FilledCoins bindings pass 8 as the parameter to
                    // OrderDecimalPlacesConverter.
                    amountValue.SetBinding(Label.TextProperty, new Binding("Price", BindingMode.Default, new OrderDecimalPlacesConverter(), 8));
                    orderDate.SetBinding(Label.TextProperty, new Binding("OrderDate", BindingMode.Default, new DateTimeFormatConverter()));
                    coinsValue.SetBinding(Label.TextProperty, new Binding("Coins", BindingMode.Default, new OrderDecimalPlacesConverter(), 8));
                    filledCoinValue.SetBinding(Label.TextProperty, new Binding("FilledCoins", BindingMode.Default, new OrderDecimalPlacesConverter(), 8));
                    orderSideValue.SetBinding(Label.TextProperty, "OrderSide");
                    statusValue.SetBinding(Label.TextProperty, "Status");
                    // Binding to "." hands the converter the whole CoinOrder rather than a single
                    // property.
                    pairValue.SetBinding(Label.TextProperty, new Binding(".", BindingMode.Default, new OrderCoinPairConvertor()));

                    // The four columns share the width equally, since each has weight 2.5 and so
                    // gets a quarter. The four rows are Auto and size to their content. Each
                    // label's cell comes from the Grid.SetRow and SetColumn calls above, not from
                    // its position in Children.
                    GridOrders = new Grid()
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10),
                        ColumnDefinitions =
                                    {
                                        new ColumnDefinition() {Width =new GridLength(2.5,GridUnitType.Star)},
                                        new ColumnDefinition() {Width =new GridLength(2.5,GridUnitType.Star)},
                                        new ColumnDefinition() {Width =new GridLength(2.5,GridUnitType.Star)},
                                        new ColumnDefinition() {Width =new GridLength(2.5,GridUnitType.Star)},
                                    },
                        RowDefinitions =
                                    {
                                       new RowDefinition() {Height = new GridLength(1,GridUnitType.Auto)},
                                       new RowDefinition() {Height = new GridLength(1,GridUnitType.Auto)},
                                       new RowDefinition() {Height = new GridLength(1,GridUnitType.Auto)},
                                       new RowDefinition() {Height = new GridLength(1,GridUnitType.Auto)},
                                    },
                        Children =
                                    {
                                        amountText,
                                        orderDate,
                                        amountValue,
                                        coinText,
                                        coinsValue,
                                        filledText,
                                        filledCoinValue,
                                        orderSideText,
                                        orderSideValue,
                                        statusText,
                                        statusValue,
                                        pairText,
                                        pairValue,
                                    }
                    };

                    Frame frame = new Frame()
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(3),
                        CornerRadius = 7,
                        HasShadow = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        Content = GridOrders,
                    };
                    // ListView templates must return a cell. HasUnevenRows lets each card's height
                    // follow its content.
                    return new ViewCell() { View = frame };
                }),
            };
            ListViewOrders.ItemsSource = CoinOrders;
            ListViewOrders.ItemSelected += ListViewOrders_ItemSelected;
            ListViewOrders.ItemAppearing += ListViewOrders_ItemAppearing;
            ListViewOrders.Refreshing += ListViewOrders_Refreshing;
            Content = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ListViewOrders,
                },
            };
            ToolbarItems.Add(new ToolbarItem
            {
                Text = "Filter",
                Icon = "filter.png",
                Command = new Command(async () =>
                {
                    // The popup is given the current OrderOptions object to edit or replace.
                    PopupOrdersFilter ordersFilter = new PopupOrdersFilter(OrderOptions);
                    ordersFilter.Disappearing += (object sender, EventArgs e) =>
                    {
                        // The list reloads only when the popup reports a change. Closing it
                        // unchanged keeps the current cards and page.
                        if (ordersFilter.OptionsModified)
                        {
                            OrderOptions = ordersFilter.OrdersOptions;
                            // Clearing before the reload keeps page 0 of the new filter from being
                            // appended to the old filter's cards. The page, size and UserId are
                            // then applied again to the adopted options object.
                            CoinOrders.Clear();
                            OrderOptions.PageNumber = 0;
                            OrderOptions.PageSize = 20;
                            OrderOptions.UserId = Helper.GetSetting("UserId").ToString();
                            GetOrders();
                        }
                    };
                    await Navigation.PushPopupAsync(ordersFilter, true);
                }),
            });
        }

        private void ListViewOrders_Refreshing(object sender, EventArgs e)
        {
            // Refresh resets to page 0 and empties the list. If a load is already running,
            // GetOrders returns at once, and the running load's finally block stops the refresh
            // spinner.
            OrderOptions.PageNumber = 0;
            CoinOrders.Clear();
            GetOrders();
        }

        private void ListViewOrders_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // This is the infinite-scroll trigger. It needs the last card to be appearing, no load
            // or refresh running, and at least 20 cards held. For example, a first load of 20
            // orders leaves PageNumber at 1, and showing the 20th card then requests page 1. A
            // first load of fewer than 20 orders never triggers a further load from scrolling.
            if (e.Item == CoinOrders[CoinOrders.Count - 1] && !IsBusy && !ListViewOrders.IsRefreshing && CoinOrders.Count >= 20)
            {
                GetOrders();
            }
        }

        private void ListViewOrders_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var selectedOrder = e.SelectedItem as CoinOrder;
            if (selectedOrder != null)
            {
                // Only closed orders open the details page; other orders are just deselected.
                if (selectedOrder.Status == OrderStatus.Closed)
                {
                    Navigation.PushAsync(new OrderDetails(selectedOrder));
                }
                // Clearing the selection lets the same row be tapped again. This raises
                // ItemSelected a second time with null, which the null check above ignores.
                ListViewOrders.SelectedItem = null;
            }
        }

        async Task GetOrders()
        {
            // Page.IsBusy acts as the single guard against overlapping loads. A call made while it
            // is set does nothing.
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;
            // This path returns before the try block, so it has to reset the busy and refreshing
            // flags itself; the finally block won't do it.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                ListViewOrders.IsRefreshing = false;
                return;
            }
            UserDialogs.Instance.ShowLoading();            

            var client = Clients.GetExchangeClient();
            try
            {
                // The request carries the current OrderOptions, so the page number and any filters
                // chosen in the popup decide which orders come back.
                var result = await client.GetOrdersAsync("YOUR_API_KEY", OrderOptions);
                // Returning inside the try block still runs finally, which hides the loader and
                // clears the flags. The page number is not advanced in this case.
                if (result == null)
                {
                    UserDialogs.Instance.Toast("No orders yet");
                    return;
                }
                foreach (var order in result)
                {
                    // A closed order's Coins is shown as Coins plus FilledCoins. For example,
                    // Coins 3 and FilledCoins 2 are displayed as 5.
                    if (order.Status == OrderStatus.Closed)
                        order.Coins = order.Coins + order.FilledCoins;

                    CoinOrders.Add(order);
                }
                // The page advances only after a successful fetch. A non-null but empty result
                // still advances it.
                OrderOptions.PageNumber++;
            }
            catch (Exception)
            {
                // The alert is awaited inside catch, so finally runs only after the user dismisses
                // it. Until then the loader stays up and IsBusy stays set. The page number is not
                // advanced, so the next attempt fetches the same page again.
                await DisplayAlert("Oops!", "Unable to load orders, please try again", "Ok");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
                ListViewOrders.IsRefreshing = false;
            }
        }
    }
}
