/*
 * Trading screen for one coin pair, built entirely in code: an order form, an order book with sell
 * orders above the current price and buy orders below it, and the user's open orders. The pair and
 * the data source come from settings before the UI is built, because InitializeUI reads the coin
 * abbreviations. On each appearance the page loads prices and the order book. For the own source
 * it uses the exchange and coins clients; otherwise it uses Binance REST calls plus socket
 * subscriptions. It then opens a SignalR hub whose messages add, merge and remove rows in the same
 * BuyOrders, SellOrders and OpenOrders collections. The price, amount and total inputs recompute
 * each other with the commission percentage, and the one-shot IsCalculating flags stop the change
 * events raised by those writes from echoing back.
 */
using Acr.UserDialogs;
using Binance.Net;
using Binance.Net.Interfaces;
using CryptoExchange.Net.Objects;
using Microsoft.AspNetCore.SignalR.Client;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using Plugin.Segmented.Control;
using Plugin.Segmented.Event;
using Syncfusion.SfNumericUpDown.XForms;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using ElvaTor.Common;
using ElvaTor.Converter;
using ElvaTor.Models;
using ElvaTor.OrdersApi;
using ElvaTor.Services;
using Xamarin.Forms;

namespace ElvaTor.Views.Home
{
    public class Dashboard : ContentPage
    {
		#region UI Fields
		/// <summary>
		/// Disabled entry that shows the chosen price precision; taps are caught by the StackLayout
		/// that wraps it, which opens the decimals picker.
		/// </summary>
		Entry EntryPriceDecimals;
		/// <summary>
		/// Holds "All", "Buy" or "Sell". LoadOrders reads this text to decide which side of the
		/// book to fetch, and the order side action sheet sets it.
		/// </summary>
		Entry EntryrOrderSide;
		Grid OrdersAreaGrid;
		Grid OrdersGrid;
		/// <summary>
		/// Its Text is compared with "Market" by the value handlers and by order creation; any
		/// other text, including the initial "Limit order", is treated as a limit order.
		/// </summary>
		Entry EntryOrderType;
		/// <summary>
		/// Labels inside hidden frames that float above an input while it has focus, showing its
		/// approximate value in the user's display currency.
		/// </summary>
		Label LabelTotalAmountInCurrency;
		Frame FrameTotalAmountInCurrency;
		Label LabelInputPriceInCurrency;
		Frame FrameInputPriceInCurrency;
		//Template for Input Amount Label
		Label LabelInputAmountInCurrency;
		Frame FrameInputAmountInCurrency;
		Entry EntryTotalAmount;
        SfNumericUpDown InputPrice;
        SfNumericUpDown InputAmount;
        Label LabelAvailableBalance;
        Button ButtonCreateOrder;
        ListView BuyOrdersListView;
        ListView SellOrdersListView;
        Label LabelPrice;
        Label LabelPriceInCurrency;
        StackLayout StackLayoutPrice;
        ListView ListViewOpenOrders;
        Label LabelSelectedCoinPair;
        Label LabelPercentChange;
		#endregion

		#region State Variables
		/// <summary>
		/// Once true, CalculateAmountDecimals is not run again by LoadOrders or the socket handler,
		/// so AmountDecimal stays at the value taken from the first non-empty order list.
		/// </summary>
		bool IsAmountDecimalCalculated;
		/// <summary>
		/// Available balance of the coin the current side spends: the reference coin for buys and
		/// the target coin for sells. LoadUserWalletBalance sets it, and a value of 0 makes the
		/// percentage buttons do nothing.
		/// </summary>
		decimal UserWalletBalance;
		/// <summary>
		/// One-shot guards. Before code writes InputAmount.Value or EntryTotalAmount.Text it sets
		/// the matching flag, and the next run of that field's change handler clears the flag and
		/// returns instead of recomputing the other field.
		/// </summary>
		bool IsCalculatingAmount;
        bool IsCalculatingTotalAmount;
		/// <summary>
		/// Reference price for the 24-hour percent label; zero or less means it has not been
		/// loaded, and UpdatePast24HourPriceChange then shows nothing.
		/// </summary>
		decimal Past24HourPrice;
		/// <summary>
		/// TargetCurrency is the coin being bought or sold (amount units) and ReferenceCurrency is
		/// the coin prices are quoted in (price and total units).
		/// </summary>
		CryptoCoin TargetCurrency { get; set; }
		CryptoCoin ReferenceCurrency { get; set; }
		/// <summary>
		/// Chooses the own exchange backend (true) or Binance (false); it is also sent with new
		/// orders as ExchangeSource "T" or "B".
		/// </summary>
		public bool IsEvviraSource { get; set; }
		OrderSide OrderSide { get; set; }
		GetOrdersOptions OrdersOptions { get; set; }
		/// <summary>
		/// Per-coin rates. For the own source they come from the coins client or the hub; for
		/// Binance they come from the coin's USDT ticker. Fiat hints multiply these by
		/// SelectedCurrency.Rate.
		/// </summary>
		decimal TargetCurrencyPrice { get; set; }
		decimal ReferenceCurrencyPrice { get; set; }
		/// <summary>
		/// Pair price in reference units per target coin, equal to TargetCurrencyPrice /
		/// ReferenceCurrencyPrice for the own source. For example, 50 / 2 gives 25. For Binance it
		/// is the pair ticker's last price.
		/// </summary>
		decimal SymbolPrice { get; set; }
        /// <summary>
        /// Commission percentages per order side, loaded lazily by GetCommission for the target
        /// coin and kept once a non-null collection arrives.
        /// </summary>
        ObservableCollection<KeyValuePair<OrderSide, decimal>> Commissions { get; set; }
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// Display currency for the "≈" hints. It starts as USD with rate 1 and is replaced by
        /// GetUserSelectedCurrency and GetCurrencyRatesAsync when they finish.
        /// </summary>
        public CurrencyData SelectedCurrency = new CurrencyData { CurrencyName = "USD", Symbol = "$", Rate = 1 };
        public ObservableCollection<CurrencyRate> CurrencyRates = new ObservableCollection<CurrencyRate>();
        #endregion

        #region Data Collections
        /// <summary>
        /// Key passed to the order book, coin rate, commission, chart data and hub group calls made
        /// from this page.
        /// </summary>
        const string ApiKey = "<API_KEY>";
        /// <summary>
        /// Digit counts used for formatting. They are read when list cells are created, so changing
        /// them affects only cells built afterwards.
        /// </summary>
        int AmountDecimal = 2;
        int PriceDecimal = 2;
        /// <summary>
        /// Socket client created by SubscribeToBinanceSocketUpdates for the Binance source;
        /// OnDisappearing unsubscribes everything on it.
        /// </summary>
        BinanceSocketClient BinanceCallbackClient;
        /// <summary>
        /// Order book rows. Both lists are kept highest price first: buys are fetched descending,
        /// and sells are fetched ascending and then reversed. This puts the best bid at the top of
        /// the lower list and the best ask at the bottom of the upper list, next to the price
        /// label.
        /// </summary>
        ObservableCollection<CoinOrder> BuyOrders = new ObservableCollection<CoinOrder>();
        ObservableCollection<CoinOrder> SellOrders = new ObservableCollection<CoinOrder>();
		/// <summary>
		/// Precision choices offered by the decimals picker; empty until the first non-zero price
		/// triggers CalculatePriceDecimals.
		/// </summary>
		int[] PriceDecimals = new int[]{};
		/// <summary>
		/// Cached login values filled by CheckUserLogin. DateTime.MinValue makes the first check
		/// reload them from settings.
		/// </summary>
		string UserId = "";
		string UserToken = "";
		DateTime UserTokenValidity = DateTime.MinValue;
		/// <summary>
		/// Title-to-value map, rebuilt on every decimals picker tap so a chosen title can be turned
		/// back into its number.
		/// </summary>
		List<PriceDecimalPair> PriceDecimalPairs=new List<PriceDecimalPair>();
		#endregion

		#region ListView Open Orders

		/// <summary>
		/// The user's open orders for the current pair. The list is paged in by GetUserOpenOrders
		/// and also changed by order creation, cancellation and hub messages.
		/// </summary>
		ObservableCollection<CoinOrder> OpenOrders = new ObservableCollection<CoinOrder>();
        /// <summary>
        /// Query for the user's open orders on this pair, with no side or type filter, sorted by
        /// ascending price, 200 per page. The constructor fills in the currencies, and PageNumber
        /// is advanced by infinite scroll and reset by pull-to-refresh.
        /// </summary>
        GetOrdersOptions OpenOrdersOptions = new GetOrdersOptions
        {
            UserId = Helper.GetSetting("UserId").ToString(),
            StatusOfOrder = OrderStatus.Open,
            ApplyOrderSide = false,
            ApplyOrderType = false,
            ApplyTargetCurrency = true,
            ApplyReferenceCurrency = true,
            ApplySortByPrice = true,
            SortByPriceAscending = true,
            PageSize = 200,
            PageNumber = 0,
            OrderSide = OrderSide.Sell
        };

		#endregion
		/// <summary>
		/// Static, so a single hub connection exists across page instances; InitializeHubConnection
		/// disposes the previous one before building its own.
		/// </summary>
		public static HubConnection CoinRateHubConnection;

		/// <summary>
		/// The order of steps matters. LoadSelectedCurrency has no await, so the pair is set before
		/// InitializeUI reads its abbreviations, and InitializeUI must create the inputs before
		/// their watermarks are set below.
		/// </summary>
		public Dashboard()
        {
            LoadSelectedCurrency();
            ToolbarItems.Add(new ToolbarItem
            {
                IconImageSource = "markets",
                Command = new Command(async () =>
                {
                    await this.Navigation.PushAsync(new Markets());
                }),

            });
            InitializeUI();
            // Public order book query. LoadOrders overwrites OrderSide and SortByPriceAscending
            // before each fetch, so the Sell side and ascending sort given here are only initial
            // values.
            OrdersOptions = new GetOrdersOptions
            {
                StatusOfOrder = OrderStatus.Open,
                ApplyOrderSide = true,
                ApplyOrderType = false,
                ApplyTargetCurrency = true,
                ApplyReferenceCurrency = true,
                ApplySortByPrice = true,
                TargetCurrency = TargetCurrency.CoinType,
                ReferenceCurrency = ReferenceCurrency.CoinType,
                SortByPriceAscending = true,
                PageSize = 200,
                PageNumber = 0,
                OrderSide = OrderSide.Sell
            };
            OpenOrdersOptions.TargetCurrency = TargetCurrency.CoinType;
            OpenOrdersOptions.ReferenceCurrency = ReferenceCurrency.CoinType;
            OpenOrdersOptions.UserId = Helper.GetSetting("UserId").ToString();
            // Starts on Buy, matching segment 0 of the segmented control and the "Buy" button
            // text.
            OrderSide = OrderSide.Buy;
            InputPrice.Watermark = "Price(" + ReferenceCurrency.CoinAbbreviation + ")";
            InputAmount.Watermark = "Amount(" + TargetCurrency.CoinAbbreviation + ")";
            EntryTotalAmount.Placeholder = "Total(" + ReferenceCurrency.CoinAbbreviation + ")";
            // Not awaited. Until it finishes, the fiat hints use the initial USD symbol with rate
            // 1.
            GetUserSelectedCurrency();
        }

        /// <summary>
        /// Runs on every appearance. The own source loads the price, then the order book, and
        /// fetches the 24-hour reference only while it is not yet positive. Binance loads the pair
        /// price by REST, starts the socket subscriptions without awaiting them, and reloads the
        /// 24-hour reference. Open orders are fetched only when the list is empty, and the hub
        /// connection is rebuilt each time.
        /// </summary>
        protected async override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the version check runs alongside the price and order loading.
            CheckAppVersion(); //For checking latest app version !
            if (IsEvviraSource)
            {
                await LoadPrice();
                await LoadOrders();
                if (Past24HourPrice <= 0)
                {
                    LoadPrice24Change();
                }
            }
            else
            {
                await LoadPrice();
                SubscribeToBinanceSocketUpdates();
                LoadPrice24Change();
            }
            if (OpenOrders == null || OpenOrders.Count <= 0)
            {
                GetUserOpenOrders();
            }
            // Disposes any earlier hub connection, registers the handlers, starts the connection
            // and joins this pair's group.
            await InitializeHubConnection();
        }

        /// <summary>
        /// Stops the Binance socket updates and leaves the hub group; the hub connection itself
        /// stays open until the next InitializeHubConnection disposes it.
        /// </summary>
        protected async override void OnDisappearing()
        {
            base.OnDisappearing();
            if (BinanceCallbackClient != null)
                await BinanceCallbackClient.UnsubscribeAll();
            await LeaveGroup();
        }
		#region User Interface
		/// <summary>
		/// Layout: the outer grid has three columns sized 5 : 2.5 : 2.5. Row 0 holds the pair
		/// header across all columns. Row 1 holds the order form in column 0 and the order book in
		/// columns 1 and 2. Rows 2 and 3 hold the open orders header and list across all columns.
		/// </summary>
		void InitializeUI()
        {
			this.BackgroundColor = Color.FromHex("#FBFBFB");
            LabelSelectedCoinPair = new Label
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.Gray,
                Text = "⇋ " + TargetCurrency.CoinAbbreviation + "/" + ReferenceCurrency.CoinAbbreviation,
                FontAttributes = FontAttributes.Bold,
                GestureRecognizers = { new TapGestureRecognizer { Command = new Command(() =>
				{
					// Opens the pair and source chooser; the navigation is not awaited.
					this.Navigation.PushAsync(new SelectCoinExchangeType());
				})
				}
				}
            };
			LabelPercentChange = new Label
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Center,
				FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
				Margin = new Thickness(3, 0)
			};
			Image imageChart = new Image
			{
                WidthRequest = 32,
                HeightRequest = 32,
                Source = "chart",

				HorizontalOptions = LayoutOptions.EndAndExpand,
				VerticalOptions = LayoutOptions.Center,
				GestureRecognizers = { new TapGestureRecognizer { Command = new Command(async () =>
				{					
					// The chart page receives both abbreviations and the source flag so it can
					// load the matching data.
					await this.Navigation.PushAsync(new ChartDetailsWebView(TargetCurrency.CoinAbbreviation, ReferenceCurrency.CoinAbbreviation, IsEvviraSource));
				})
				}
				}
			};
			StackLayout stackLayoutPair = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children = {
					LabelSelectedCoinPair,
                    LabelPercentChange,
					imageChart
				}
            };

            BoxView boxView = new BoxView
            {
                Color = Color.Gray,
                HeightRequest = .2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
			StackLayout stackLayoutPairContainer=new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = 5,
				Margin=0,
				Children={stackLayoutPair,boxView}
			};
			Grid.SetColumn(stackLayoutPairContainer, 0);
			Grid.SetColumnSpan(stackLayoutPairContainer, 3);
			Grid.SetRow(stackLayoutPairContainer, 0);

            // Segment 0 means Buy and segment 1 means Sell; BuySellSegment_OnSegmentSelected maps
            // the index to OrderSide and the button text.
            var segmentedControlBuySell = new Plugin.Segmented.Control.SegmentedControl
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TintColor = Color.FromHex("#0583e5"),
                SelectedTextColor=Color.FromHex("#FFFFFF"),
                DisabledColor=Color.LightGray,
                TextColor=Color.FromHex("#0583e5"),
                Children =
                {                   
                    new SegmentedControlOption() { Text = "Buy" },
                    new SegmentedControlOption() { Text = "Sell" }
                },
                SelectedSegment = 0
            };
            // Positions from here to the create button refer to the order form grid, which has
            // four equal columns.
            Grid.SetColumn(segmentedControlBuySell, 0);
            Grid.SetColumnSpan(segmentedControlBuySell, 4);
            Grid.SetRow(segmentedControlBuySell, 0);
            segmentedControlBuySell.OnSegmentSelected += BuySellSegment_OnSegmentSelected;

            // Disabled so it cannot be typed into; taps reach the wrapping StackLayout's
            // recognizer, which offers Limit or Market.
            EntryOrderType = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Text = "Limit order" ,IsEnabled=false};
            StackLayout stackLayoutOrderTypeContainer = new StackLayout()
            {
                Padding = 0,
                Margin = 0,
                Children = { EntryOrderType }
            };
            Grid.SetColumn(stackLayoutOrderTypeContainer, 0);
            Grid.SetColumnSpan(stackLayoutOrderTypeContainer, 4);
            Grid.SetRow(stackLayoutOrderTypeContainer, 1);
			TapGestureRecognizer tapGestureRecognizerEntryOrderType = new TapGestureRecognizer();
			tapGestureRecognizerEntryOrderType.Tapped += TapGestureRecognizerEntryOrderType_TappedAsync;
			stackLayoutOrderTypeContainer.GestureRecognizers.Add(tapGestureRecognizerEntryOrderType);


			LabelInputPriceInCurrency = new Label
			{
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			// The hint frames get a column but no row, so they sit in row 0, hidden. The focus
			// handlers move them over their input with TranslationX and TranslationY.
			FrameInputPriceInCurrency = new Frame
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				BorderColor = Color.Black,
				CornerRadius = 2,
				Content = LabelInputPriceInCurrency,
				Padding = new Thickness(3, 0),
				IsVisible = false,
				BackgroundColor = Color.LightGray
			};
			Grid.SetColumn(FrameInputPriceInCurrency, 1);
			Grid.SetColumnSpan(FrameInputPriceInCurrency, 3);
			// The Syncfusion ValueChangeMode.OnLostFocus setting makes ValueChanged report the
			// value when the field loses focus. AllowNull lets the value be null, which the
			// handlers check. The limit of 8 digits is replaced by PriceDecimal once a price
			// loads.
			InputPrice = new SfNumericUpDown()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                AutoReverse = true,
                ParsingMode = ParsingMode.Double,
                Watermark = "Price",
                TextColor = Color.FromHex("#757575"),
                SpinButtonAlignment = Syncfusion.SfNumericUpDown.XForms.SpinButtonAlignment.Both,
                TextAlignment = TextAlignment.Center,
                AllowNull = true,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(SfNumericUpDown)),
                MaximumDecimalDigits = 8,
                StepValue = 1,
				ValueChangeMode = Syncfusion.SfNumericUpDown.XForms.ValueChangeMode.OnLostFocus,
			};
            Grid.SetColumn(InputPrice, 0);
            Grid.SetColumnSpan(InputPrice, 4);
            Grid.SetRow(InputPrice, 2);
            InputPrice.ValueChanged += InputPrice_ValueChanged;

            InputPrice.FocusChanged += InputPrice_FocusChanged;

			LabelInputAmountInCurrency = new Label
			{
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			FrameInputAmountInCurrency = new Frame
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				BorderColor = Color.Black,
				CornerRadius = 2,
				Content = LabelInputAmountInCurrency,
				Padding = new Thickness(3, 0),
				IsVisible = false,
				BackgroundColor = Color.LightGray
			};
			Grid.SetColumn(FrameInputAmountInCurrency, 1);
			Grid.SetColumnSpan(FrameInputAmountInCurrency, 3);
			// Amount in target coin units. AmountDecimal replaces the limit of 8 digits once order
			// amounts are known.
			InputAmount = new SfNumericUpDown()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Minimum = 0,
                AutoReverse = true,
                ParsingMode = ParsingMode.Double,
                Watermark = "Amount",
                TextColor = Color.FromHex("#757575"),
                SpinButtonAlignment = Syncfusion.SfNumericUpDown.XForms.SpinButtonAlignment.Both,
                TextAlignment = TextAlignment.Center,
                AllowNull = true,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(SfNumericUpDown)),
                MaximumDecimalDigits = 8,
                StepValue = 1,
                ValueChangeMode =  Syncfusion.SfNumericUpDown.XForms.ValueChangeMode.OnLostFocus,
			};            
            Grid.SetColumn(InputAmount, 0);
            Grid.SetColumnSpan(InputAmount, 4);
            Grid.SetRow(InputAmount, 3);
            InputAmount.ValueChanged += InputAmount_ValueChanged;
            InputAmount.FocusChanged += InputAmount_FocusChanged;
            // The same recognizer is attached to the frame and to its label, so a tap on either
            // one applies the percentage. The 25, 50, 75 and 100 buttons fill columns 0 to 3 of
            // row 4.
            TapGestureRecognizer tapGestureRecognizerAmountSelected = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BalanceAmountForOrderSelected(25);
                })
            };
            var frame25 = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,                
                BackgroundColor = Color.Transparent,
                BorderColor = Color.FromHex("#0583e5"),
                Padding = new Thickness(0),
                Content = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, Text = "25%", TextColor = Color.Black,FontSize= Device.GetNamedSize(NamedSize.Small, typeof(Label)),GestureRecognizers = { tapGestureRecognizerAmountSelected } },
                GestureRecognizers = { tapGestureRecognizerAmountSelected }
            };

            Grid.SetColumn(frame25, 0);
            Grid.SetRow(frame25, 4);

            TapGestureRecognizer tapGestureRecognizerAmountSelected50 = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BalanceAmountForOrderSelected(50);
                })
            };
            var frame50 = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, Text = "50%", FontSize= Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black, GestureRecognizers = { tapGestureRecognizerAmountSelected50 } },
                GestureRecognizers = { tapGestureRecognizerAmountSelected50 },
                BackgroundColor = Color.Transparent,
                BorderColor = Color.FromHex("#0583e5")
            };

            Grid.SetColumn(frame50, 1);
            Grid.SetRow(frame50, 4);

            TapGestureRecognizer tapGestureRecognizerAmountSelected75 = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BalanceAmountForOrderSelected(75);
                })
            };
            var frame75 = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, Text = "75%", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black, GestureRecognizers = { tapGestureRecognizerAmountSelected75 } },
                GestureRecognizers = { tapGestureRecognizerAmountSelected75 },
                BackgroundColor = Color.Transparent,
                BorderColor = Color.FromHex("#0583e5")
            };

            Grid.SetColumn(frame75, 2);
            Grid.SetRow(frame75, 4);

			TapGestureRecognizer tapGestureRecognizerAmountSelected100 = new TapGestureRecognizer()
            {
                Command = new Command(() =>
                {
                    BalanceAmountForOrderSelected(100);
                })
            };
            var frame100 = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(0),
                Content = new Label { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.Center, Text = "100%", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Black, GestureRecognizers = { tapGestureRecognizerAmountSelected100 } },
                GestureRecognizers = { tapGestureRecognizerAmountSelected100 },
                BackgroundColor = Color.Transparent,
                BorderColor = Color.FromHex("#0583e5")
            };

            Grid.SetColumn(frame100, 3);
            Grid.SetRow(frame100, 4);

			LabelTotalAmountInCurrency = new Label
			{
				TextColor = Color.Black,
				HorizontalTextAlignment = TextAlignment.Center,
				VerticalTextAlignment = TextAlignment.Center
			};
			FrameTotalAmountInCurrency = new Frame
			{
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.End,
				BorderColor = Color.Black,
				CornerRadius = 2,
				Content = LabelTotalAmountInCurrency,
				Padding = new Thickness(3, 0),
				IsVisible = false,
				BackgroundColor = Color.LightGray
			};
			Grid.SetColumn(FrameTotalAmountInCurrency, 1);
			Grid.SetColumnSpan(FrameTotalAmountInCurrency, 3);
			// Total in reference coin units. Its TextChanged handler derives the amount, while the
			// amount and price handlers write this text back with eight decimals.
			EntryTotalAmount = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Text = "0.0", Placeholder = "Enter amount", Keyboard = Keyboard.Numeric,HorizontalTextAlignment = TextAlignment.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Entry)) };
            Grid.SetColumn(EntryTotalAmount, 0);
            Grid.SetColumnSpan(EntryTotalAmount, 4);
            Grid.SetRow(EntryTotalAmount, 5);
            EntryTotalAmount.TextChanged += EntryTotalAmount_TextChanged;
            EntryTotalAmount.Focused += EntryTotalAmount_Focused;
            EntryTotalAmount.Unfocused += EntryTotalAmount_Unfocused;

            Label labelAvbl = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, Text = "Avbl", TextColor = Color.FromHex("#757575"), FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)) };
            Grid.SetColumn(labelAvbl, 0);
            Grid.SetRow(labelAvbl, 6);

            LabelAvailableBalance = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = "-",
                TextColor = Color.FromHex("#757575"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            Grid.SetColumn(LabelAvailableBalance, 1);
            Grid.SetColumnSpan(LabelAvailableBalance, 3);
            Grid.SetRow(LabelAvailableBalance, 6);

            // Places the order for the current OrderSide; the segment handler switches its text
            // between "Buy" and "Sell".
            ButtonCreateOrder = new Button { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Text = "Buy", BackgroundColor = Color.FromHex("#0583e5"), TextColor = Color.FromHex("#FFFFFF") ,Padding=new Thickness(1)};
            ButtonCreateOrder.Clicked += ButtonCreateOrder_Clicked;
            Grid.SetColumn(ButtonCreateOrder, 0);
            Grid.SetColumnSpan(ButtonCreateOrder, 4);
            Grid.SetRow(ButtonCreateOrder, 7);


            // Order form grid. Rows come from the Grid.SetRow calls on its children, not from
            // explicit definitions.
            Grid container = new Grid { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.FillAndExpand, RowSpacing = 3,
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)},
                }
            };
            container.Children.Add(segmentedControlBuySell);
            container.Children.Add(stackLayoutOrderTypeContainer);
            container.Children.Add(FrameInputPriceInCurrency);
            container.Children.Add(InputPrice);
            
            container.Children.Add(FrameInputAmountInCurrency);
            container.Children.Add(InputAmount);
            container.Children.Add(frame25);
            container.Children.Add(frame50);
            container.Children.Add(frame75);
            container.Children.Add(frame100);
            container.Children.Add(FrameTotalAmountInCurrency);
            container.Children.Add(EntryTotalAmount);
            container.Children.Add(labelAvbl);
            container.Children.Add(LabelAvailableBalance);
            container.Children.Add(ButtonCreateOrder);

            Grid.SetColumn(container, 0);
            Grid.SetRow(container, 1);

            Label LabelPriceCurrency = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Text = "Price(" + ReferenceCurrency.CoinAbbreviation + ")", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
            Grid.SetColumn(LabelPriceCurrency, 0);
            Grid.SetRow(LabelPriceCurrency, 0);

            Label LabelAmountCurrency = new Label { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, Text = "Amount(" + TargetCurrency.CoinAbbreviation + ")", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
            Grid.SetColumn(LabelAmountCurrency, 1);
            Grid.SetRow(LabelAmountCurrency, 0);
			
			// Disabled for the same reason as the order type entry; its wrapper opens the decimals
			// picker.
			EntryPriceDecimals = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)), IsEnabled = false };

            StackLayout stackLayoutEntryPriceDecimal = new StackLayout()
            {
                Children = { EntryPriceDecimals },
                Padding = 0,
                Margin = 0
            };
            Grid.SetColumn(stackLayoutEntryPriceDecimal, 1);
            Grid.SetRow(stackLayoutEntryPriceDecimal, 2);
            TapGestureRecognizer tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += TapGestureRecognizerEntryPriceDecimals_TappedAsync;
            stackLayoutEntryPriceDecimal.GestureRecognizers.Add(tapGestureRecognizer);

			// Order side filter, defaulting to "All"; its wrapper opens the All/Buy/Sell sheet.
			EntryrOrderSide = new Entry() { HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Picker)), Text = "All", IsEnabled = false };

			StackLayout stackLayoutEntryOrderSides = new StackLayout()
            {
                Children = { EntryrOrderSide },
                Padding = 0,
                Margin = 0
            };
            Grid.SetColumn(stackLayoutEntryOrderSides, 0);
            Grid.SetRow(stackLayoutEntryOrderSides, 2);
            TapGestureRecognizer tapGestureRecognizerEntryOrderSides = new TapGestureRecognizer();
            tapGestureRecognizerEntryOrderSides.Tapped += TapGestureRecognizerEntryOrderSide_Tapped;
            stackLayoutEntryOrderSides.GestureRecognizers.Add(tapGestureRecognizerEntryOrderSides);

            // Each cell template receives PriceDecimal and AmountDecimal as they are when the cell
            // is created. After a precision change the ItemsSource is cleared and set again so the
            // cells are rebuilt.
            SellOrdersListView = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => {
                    return new DashboardOrdersItemTemplate(PriceDecimal, AmountDecimal);
                }),
                ItemsSource = SellOrders,
            };
            Grid.SetColumn(SellOrdersListView, 0);
            Grid.SetRow(SellOrdersListView, 0);
            SellOrdersListView.ItemSelected += SellOrders_ItemSelected;
            BuyOrdersListView = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                ItemTemplate = new DataTemplate(() => {
                    return new DashboardOrdersItemTemplate(PriceDecimal, AmountDecimal);
                }),
                ItemsSource = BuyOrders,
            };
            Grid.SetColumn(BuyOrdersListView, 0);
            Grid.SetRow(BuyOrdersListView, 2);
            BuyOrdersListView.ItemSelected += BuyOrders_ItemSelected;
            // Tapping the current price copies SymbolPrice into the price input, which raises
            // InputPrice_ValueChanged like a manual edit.
            LabelPrice = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Color.FromHex("#757575"),
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                GestureRecognizers = { new TapGestureRecognizer { Command = new Command(() =>
                {
                    InputPrice.Value = SymbolPrice;
                }) }}
            };
            LabelPriceInCurrency = new Label
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                TextColor = Color.FromHex("#757575"),
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };
            StackLayoutPrice = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
				Spacing=0,
                Children = {
                LabelPrice, LabelPriceInCurrency
                }
            };
            Grid.SetColumn(StackLayoutPrice, 0);
            Grid.SetRow(StackLayoutPrice, 1);
            // Sell list on top, price label in the middle and buy list at the bottom, split 4.5 :
            // auto : 4.5. The side filter replaces these rows when it hides one list.
            OrdersGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding=new Thickness(0),
                Margin=new Thickness(0),
                ColumnSpacing=0,
                RowSpacing=0,
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)}
                },
                RowDefinitions=new RowDefinitionCollection()
                {
                    new RowDefinition{Height=new GridLength(4.5,GridUnitType.Star)},
                    new RowDefinition{Height=new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition{Height=new GridLength(4.5,GridUnitType.Star)},
                }
            };
            OrdersGrid.Children.Add(SellOrdersListView);
            OrdersGrid.Children.Add(StackLayoutPrice);
            OrdersGrid.Children.Add(BuyOrdersListView);
            Grid.SetColumn(OrdersGrid, 0);
            Grid.SetColumnSpan(OrdersGrid, 2);
            Grid.SetRow(OrdersGrid, 1);


            // Order book area: column headers in row 0, the book in row 1 across both columns, and
            // the side and decimals selectors in row 2.
            OrdersAreaGrid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions = new ColumnDefinitionCollection()
                {
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)},
                    new ColumnDefinition(){Width=new GridLength(1,GridUnitType.Star)}
                },
                RowDefinitions = new RowDefinitionCollection()
                {
                    new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                    new RowDefinition(){Height=new GridLength(10,GridUnitType.Auto)},
                    new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
                }
            };
            OrdersAreaGrid.Children.Add(LabelPriceCurrency);
            OrdersAreaGrid.Children.Add(LabelAmountCurrency);
            OrdersAreaGrid.Children.Add(OrdersGrid);
            OrdersAreaGrid.Children.Add(stackLayoutEntryOrderSides);
            OrdersAreaGrid.Children.Add(stackLayoutEntryPriceDecimal);
            Grid.SetColumn(OrdersAreaGrid, 1);
            Grid.SetColumnSpan(OrdersAreaGrid, 2);
            Grid.SetRow(OrdersAreaGrid, 1);

            Label labelOpenOrders = new Label { HorizontalOptions = LayoutOptions.Start, VerticalOptions = LayoutOptions.Center, FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)), Text = "Open orders", TextColor = Color.Gray };

            var stackLayoutOpenOrders = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    labelOpenOrders,
                }
            };
            var boxViewOpenOrder = new BoxView
            {
                Color = Color.Gray,
                HeightRequest = .2,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
			Label labelOpenPrice = new Label { Text = "Price", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
			Grid.SetColumn(labelOpenPrice, 0);
			Grid.SetRow(labelOpenPrice, 0);

			Label labelOpenAmount = new Label { Text = "Amount", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
			Grid.SetColumn(labelOpenAmount, 1);
			Grid.SetRow(labelOpenAmount, 0);

			Label labelOpenFilled = new Label { Text = "Filled", FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)), TextColor = Color.Gray };
			Grid.SetColumn(labelOpenFilled, 2);
			Grid.SetRow(labelOpenFilled, 0);

			Grid gridOrderLables = new Grid
			{
				ColumnDefinitions = new ColumnDefinitionCollection() {
					new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},
					new ColumnDefinition{Width = new GridLength(1,GridUnitType.Star)},

				},
				RowDefinitions = new RowDefinitionCollection() {
					new RowDefinition{Height = new GridLength(1,GridUnitType.Star)},
				},
				Children = { labelOpenPrice, labelOpenAmount, labelOpenFilled }
			};
			StackLayout stackLayoutLables = new StackLayout
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.Fill,
				Padding = 5,
				Margin = 0,
				Children = { stackLayoutOpenOrders,boxViewOpenOrder,gridOrderLables }
			};
			Grid.SetColumn(stackLayoutLables, 0);
			Grid.SetColumnSpan(stackLayoutLables, 3);
			Grid.SetRow(stackLayoutLables, 2);
			// Sixty percent of the screen width, passed to the filled converter to size each row's
			// tinted bar. For example, a screen width of 400 gives 240.
			float openOrdersNavigationDrawerWidth = (float) (App.ScreenWidth * .6);
			ListViewOpenOrders = new ListView
			{
				BackgroundColor = Color.FromHex("#FBFBFB"),
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				HasUnevenRows = true,
                IsPullToRefreshEnabled=true,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each open order cell shows the date and a cancel mark in row 0 and price,
                    // amount and filled in row 1, over a translucent bar coloured by side.
                    Label labelOrderDate = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                    };
                    labelOrderDate.SetBinding(Label.TextProperty, new Binding("OrderDate", converter: new DateTimeFormatConverter()));
                    Grid.SetRow(labelOrderDate, 0);
                    Grid.SetColumn(labelOrderDate, 0);
                    Grid.SetColumnSpan(labelOrderDate, 2);
                    Label labelActualPrice = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                    };
                    // The precision is captured as a converter parameter when the cell is built,
                    // so later changes to PriceDecimal do not reformat existing cells.
                    labelActualPrice.SetBinding(Label.TextProperty, new Binding("Price", converter: new OrderDecimalPlacesConverter(), converterParameter: PriceDecimal));
                    labelActualPrice.SetBinding(Label.TextColorProperty, new Binding("OrderSide", converter: new DashboardOrderSideColorConverter()));
                    Grid.SetRow(labelActualPrice, 1);
                    Grid.SetColumn(labelActualPrice, 0);
                    Label labelOrderValue = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                    };
                    labelOrderValue.SetBinding(Label.TextProperty, new Binding("Coins", converter: new OrderDecimalPlacesConverter(), converterParameter: AmountDecimal));
                    Grid.SetRow(labelOrderValue, 1);
                    Grid.SetColumn(labelOrderValue, 1);
                    Label labelOrderFilledValue = new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
                    };
                    // Binding to "." passes the whole order to the converter, which produces the
                    // filled text from it.
                    labelOrderFilledValue.SetBinding(Label.TextProperty, new Binding(".", converter: new DashboardOpenOrdersFilledCoinsConverter()));
                    Grid.SetRow(labelOrderFilledValue, 1);
                    Grid.SetColumn(labelOrderFilledValue, 2);
                    Label labelCloseOrder = new Label
                    {
                        Text = "✗",
                        HorizontalOptions = LayoutOptions.EndAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        TextColor = Color.Gray,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        FontAttributes = FontAttributes.Bold
                    };
                    Grid.SetRow(labelCloseOrder, 0);
                    Grid.SetColumn(labelCloseOrder, 2);
                    labelCloseOrder.GestureRecognizers.Add(new TapGestureRecognizer
                    {
                        Command = new Command(async (s) =>
                        {
                            // The cell's binding context is the order the cancel mark belongs to;
                            // anything else is ignored.
                            if (labelCloseOrder.BindingContext is CoinOrder order)
                            {
                                try
                                {
                                    // On success the order is removed locally and the wallet
                                    // balance is reloaded. Removing an order that a hub message
                                    // has already removed is a no-op for
                                    // ObservableCollection.Remove.
                                    if (await Common.Clients.GetExchangeClient().CancelOrderAsync(Helper.GetSetting("UserId").ToString(), order.OrderId, Helper.GetSetting("Token").ToString()))
                                    {
                                        OpenOrders.Remove(order);
                                        Acr.UserDialogs.UserDialogs.Instance.Toast("Order has been cancelled!");
                                        await LoadUserWalletBalance();
                                    }
                                    else
                                    {
                                        await DisplayAlert("Oops!", "Unable to cancel order, please try again", "Ok");
                                    }
                                }
                                catch (Exception)
                                {
                                    await DisplayAlert("Oops!", "Unable to cancel order, please try again", "Ok");
                                }
                            }
                        })
                    });
                    BoxView boxViewOrderSideIndicator = new BoxView
                    {
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Opacity = .15
                    };
                    Grid.SetRow(boxViewOrderSideIndicator, 0);
                    Grid.SetColumn(boxViewOrderSideIndicator,0);
                    Grid.SetRowSpan(boxViewOrderSideIndicator, 4);
                    Grid.SetColumnSpan(boxViewOrderSideIndicator, 3);
                    // Side colour at 0.15 opacity. Its width comes from the filled converter with
                    // the 60% width as its parameter.
                    boxViewOrderSideIndicator.SetBinding(BoxView.BackgroundColorProperty, new Binding("OrderSide", converter: new DashboardOrderSideColorConverter()));
                    boxViewOrderSideIndicator.SetBinding(BoxView.WidthRequestProperty, new Binding(".", converter: new DashboardOpenOrdersFilledCoinsConverter(), converterParameter: openOrdersNavigationDrawerWidth));
                    Grid grid = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        Padding = 5,
						RowSpacing=0,
                        ColumnDefinitions = new ColumnDefinitionCollection()
                        {
                            new ColumnDefinition
                            {
                                Width = new GridLength(3,GridUnitType.Star)
                            },
                            new ColumnDefinition
                            {
                                Width = new GridLength(3, GridUnitType.Star)
                            },
                            new ColumnDefinition
                            {
                                Width = new GridLength(3, GridUnitType.Star)
                            }
                        },
                        RowDefinitions = new RowDefinitionCollection()
                        {
                            new RowDefinition
                            {
                                Height = new GridLength(1, GridUnitType.Auto)
                            },
                            new RowDefinition
                            {
                                Height = new GridLength(1, GridUnitType.Auto)
                            }
                        },
                        Children={boxViewOrderSideIndicator,labelOrderDate, labelCloseOrder, labelActualPrice,labelOrderValue, labelOrderFilledValue}
                    };
                    return new ViewCell
                    {
						View=grid
					};
                }),
                ItemsSource = OpenOrders,
            };
            // Pull-to-refresh reloads from page 0. ItemAppearing loads further pages, and clearing
            // SelectedItem on tap stops rows from staying highlighted.
            ListViewOpenOrders.Refreshing += ListViewOpenOrders_Refreshing;
            ListViewOpenOrders.ItemAppearing += ListViewOpenOrders_ItemAppearing;
            ListViewOpenOrders.ItemTapped += (s, e) => { ListViewOpenOrders.SelectedItem = null; };
            Grid.SetColumn(ListViewOpenOrders, 0);
            Grid.SetColumnSpan(ListViewOpenOrders, 3);
            Grid.SetRow(ListViewOpenOrders, 3);

            //Create Page
            Grid gridCreatePage = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 7,
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(5,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(2.5,GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(2.5,GridUnitType.Star)}
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition(){Height=new GridLength(32,GridUnitType.Auto)},
                    new RowDefinition(){Height=new GridLength(6,GridUnitType.Star)},
                    new RowDefinition(){Height=new GridLength(15,GridUnitType.Auto)},
                    new RowDefinition(){Height=new GridLength(4,GridUnitType.Star)},
                }
            };
            gridCreatePage.Children.Add(stackLayoutPairContainer);
            gridCreatePage.Children.Add(container);
            gridCreatePage.Children.Add(OrdersAreaGrid);
            gridCreatePage.Children.Add(stackLayoutLables);
            gridCreatePage.Children.Add(ListViewOpenOrders);

            Content = gridCreatePage;
        }

		private void EntryTotalAmount_Unfocused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
            if (!e.IsFocused)
            {
                FrameTotalAmountInCurrency.IsVisible = false;
            }
		}

		/// <summary>
		/// Parses the total; text that cannot be parsed is treated as 0. The hint is reference rate
		/// × total × display rate. For example, total 100 with a reference rate of 0.012 and
		/// display rate 1 gives "≈$1.20". The frame sits in row 0, so shifting it by the entry's Y
		/// minus one entry height places it just above the entry.
		/// </summary>
		private void EntryTotalAmount_Focused(object sender, Xamarin.Forms.FocusEventArgs e)
		{
            if (e.IsFocused)
            {
                decimal totalAmount = 0;
                try
                {
                    totalAmount = Convert.ToDecimal(EntryTotalAmount.Text);
                }
                catch (Exception)
                {
                }
                // "F" + 2.ToString() is the format "F2", giving two decimals.
                LabelTotalAmountInCurrency.Text = "≈" + SelectedCurrency.Symbol + (ReferenceCurrencyPrice * totalAmount * SelectedCurrency.Rate).ToString("F" + 2.ToString());
                FrameTotalAmountInCurrency.TranslationX = EntryTotalAmount.X;
                FrameTotalAmountInCurrency.TranslationY = EntryTotalAmount.Y - EntryTotalAmount.Height;
                FrameTotalAmountInCurrency.IsVisible = true;
            }
            else
            {
                FrameTotalAmountInCurrency.IsVisible = false;
            }
		}

		/// <summary>
		/// Same placement as the total hint, but valued with TargetCurrencyPrice because the amount
		/// is in target coin units. A null value converts to 0.
		/// </summary>
		private void InputAmount_FocusChanged(object sender, Syncfusion.SfNumericUpDown.XForms.FocusEventArgs e)
		{
            if (e.HasFocus)
            {
                decimal amount = Convert.ToDecimal(InputAmount.Value);
                LabelInputAmountInCurrency.Text = "≈" + SelectedCurrency.Symbol + (TargetCurrencyPrice * amount * SelectedCurrency.Rate).ToString("F" + 2.ToString());
                FrameInputAmountInCurrency.TranslationX = InputAmount.X;
                FrameInputAmountInCurrency.TranslationY = InputAmount.Y - InputAmount.Height;
                FrameInputAmountInCurrency.IsVisible = true;
            }
            else
            {
                FrameInputAmountInCurrency.IsVisible = false;
            }
		}

		/// <summary>
		/// The price is in reference units, so its hint is valued with ReferenceCurrencyPrice.
		/// </summary>
		private void InputPrice_FocusChanged(object sender, Syncfusion.SfNumericUpDown.XForms.FocusEventArgs e)
		{
            if (e.HasFocus)
            {
                decimal price = Convert.ToDecimal(InputPrice.Value);
                LabelInputPriceInCurrency.Text = "≈" + SelectedCurrency.Symbol + (ReferenceCurrencyPrice * price * SelectedCurrency.Rate).ToString("F" + 2.ToString());
                FrameInputPriceInCurrency.TranslationX = InputPrice.X;
                FrameInputPriceInCurrency.TranslationY = InputPrice.Y - InputPrice.Height;
                FrameInputPriceInCurrency.IsVisible = true;
            }
            else
            {
                FrameInputPriceInCurrency.IsVisible = false;
            }
		}

		#endregion

		#region User Interface Actions

		/// <summary>
		/// Rearranges the order book only. "All" restores the sell/price/buy layout, "Buy" puts the
		/// price above the buy list, and "Sell" puts the sell list above the price. LoadOrders
		/// reads the same text to choose what to fetch when it next runs.
		/// </summary>
		async void TapGestureRecognizerEntryOrderSide_Tapped(object sender, EventArgs e)
        {
            try
            {                
		    // Returns the cancel text, or null when the sheet is dismissed; both leave the current
		    // layout unchanged.
		    var action= await DisplayActionSheet("Select", "Cancel", null,"All","Buy","Sell");		      
			if (string.IsNullOrEmpty(action) || action == "Cancel")
				return;
			EntryrOrderSide.Text = action;
			switch (action)
			{
				case "All":
					OrdersGrid.RowDefinitions = new RowDefinitionCollection()
						{
							new RowDefinition(){Height=new GridLength(4.5,GridUnitType.Star)},
							new RowDefinition(){Height=new GridLength(1,GridUnitType.Auto)},
							new RowDefinition(){Height=new GridLength(4.5,GridUnitType.Star)},
                    };
					OrdersGrid.Children.Clear();
					Grid.SetColumn(SellOrdersListView, 0);
					Grid.SetRow(SellOrdersListView, 0);
					Grid.SetColumn(BuyOrdersListView, 0);
					Grid.SetRow(BuyOrdersListView, 2);
					Grid.SetColumn(StackLayoutPrice, 0);
					Grid.SetRow(StackLayoutPrice, 1);
					OrdersGrid.Children.Add(SellOrdersListView);
					OrdersGrid.Children.Add(StackLayoutPrice);
					OrdersGrid.Children.Add(BuyOrdersListView);
                    return;
				case "Buy":
					OrdersGrid.RowDefinitions = new RowDefinitionCollection()
						{
							new RowDefinition{Height=new GridLength(1,GridUnitType.Auto)},
							new RowDefinition{Height=new GridLength(9,GridUnitType.Star)},
                    };
					OrdersGrid.Children.Clear();
					Grid.SetColumn(BuyOrdersListView, 0);
					Grid.SetRow(BuyOrdersListView, 1);
					Grid.SetColumn(StackLayoutPrice, 0);
					Grid.SetRow(StackLayoutPrice, 0);
					OrdersGrid.Children.Add(BuyOrdersListView);
					OrdersGrid.Children.Add(StackLayoutPrice);
                    return;
				case "Sell":
					OrdersGrid.RowDefinitions = new RowDefinitionCollection()
						{
							new RowDefinition{Height=new GridLength(9,GridUnitType.Star)},
							new RowDefinition{Height=new GridLength(1,GridUnitType.Auto)},
                    };
					OrdersGrid.Children.Clear();
					Grid.SetColumn(SellOrdersListView, 0);
					Grid.SetRow(SellOrdersListView, 0);
					Grid.SetColumn(StackLayoutPrice, 0);
					Grid.SetRow(StackLayoutPrice, 1);
					OrdersGrid.Children.Add(StackLayoutPrice);
					OrdersGrid.Children.Add(SellOrdersListView);
                    break;
				default:
					return;
			}
            }
            catch (Exception)
            {
				throw;
            }	    
		}

        /// <summary>
        /// Builds "N decimals" titles from PriceDecimals and maps the chosen title back to its
        /// number. If no price has loaded yet, PriceDecimals is empty and the sheet offers only
        /// Cancel.
        /// </summary>
        async void TapGestureRecognizerEntryPriceDecimals_TappedAsync(object sender, EventArgs e)
        {
            try
            {
                PriceDecimalPairs = new List<PriceDecimalPair>();
                string[] decimalTitles = new string[PriceDecimals.Length];
                for (int i = 0; i < PriceDecimals.Length; i++)
                {
                    PriceDecimalPairs.Add(new PriceDecimalPair() { Title = PriceDecimals[i] + " decimals", Value = PriceDecimals[i] });
                    decimalTitles[i] = PriceDecimals[i] + " decimals";
                }
                string selectedDecimalPair = await DisplayActionSheet("Select", "Cancel", null, decimalTitles);
                if (String.IsNullOrEmpty(selectedDecimalPair))
                    return;
                PriceDecimalPair priceDecimal = PriceDecimalPairs.Find(x => x.Title == selectedDecimalPair);
                if (priceDecimal == null)
                    return;
                EntryPriceDecimals.Text = priceDecimal.Value + " decimals";
				// The new precision reformats the price label and limits the price input's digits.
				// Resetting both ItemsSource values rebuilds the book cells with the new digits.
				PriceDecimal = priceDecimal.Value;
                LabelPrice.Text = ReferenceCurrency.CoinAbbreviation + " " + SymbolPrice.ToString("F" + PriceDecimal.ToString());
                InputPrice.MaximumDecimalDigits = PriceDecimal;
                BuyOrdersListView.ClearValue(ListView.ItemsSourceProperty);
                BuyOrdersListView.ItemsSource = BuyOrders;
                SellOrdersListView.ClearValue(ListView.ItemsSourceProperty);
                SellOrdersListView.ItemsSource = SellOrders;
            }
            catch (Exception)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Unable to change, please try again later");
            }
        }

		/// <summary>
		/// Market hides the price input. The value handlers stop recomputing while Market is
		/// selected, and order creation then uses the pair price instead of the input.
		/// </summary>
		async void TapGestureRecognizerEntryOrderType_TappedAsync(object sender, EventArgs e)
		{
			var action = await DisplayActionSheet("Select", "Cancel", null, "Limit","Market");
			if (string.IsNullOrEmpty(action) || action == "Cancel")
				return;
			EntryOrderType.Text = action;
			if (action == "Limit")
			{
				InputPrice.IsVisible = true;
			}
			else if (action == "Market")
			{
				InputPrice.IsVisible = false;
			}
		}

		/// <summary>
		/// Starts over from page 0; GetUserOpenOrders appends, so the list is cleared first.
		/// </summary>
		void ListViewOpenOrders_Refreshing(object sender, EventArgs e)
        {
            OpenOrdersOptions.PageNumber = 0;
            OpenOrders.Clear();
            GetUserOpenOrders();
        }

        /// <summary>
        /// Loads the next page when the last row appears, at least 20 rows are loaded and no
        /// refresh is running. For example, with 20 rows, showing row 20 moves PageNumber from 0 to
        /// 1.
        /// </summary>
        void ListViewOpenOrders_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (OpenOrders != null && OpenOrders.Count >= 20 && e.Item == OpenOrders.Last() && !ListViewOpenOrders.IsRefreshing)
            {
                OpenOrdersOptions.PageNumber++;
                GetUserOpenOrders();
            }
        }

        /// <summary>
        /// Appends the fetched page to OpenOrders. Offline, on error or on success, the refresh
        /// spinner is turned off before returning.
        /// </summary>
        async Task GetUserOpenOrders()
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                ListViewOpenOrders.IsRefreshing = false;
                return;
            }
            try
            {
                var orders = await Common.Clients.GetExchangeClient().GetUserOrdersAsync(ApiKey, Helper.GetSetting("Token").ToString(), OpenOrdersOptions);
                if (orders != null && orders.Count > 0)
                {
                    foreach (CoinOrder order in orders)
                    {
                        OpenOrders.Add(order);
                    }
                }
            }
            catch (Exception)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Unable to load orders, please try again");
            }
            finally
            {
                ListViewOpenOrders.IsRefreshing = false;
            }
        }

        /// <summary>
        /// Derives the amount from the total. It returns early for Market orders, for a write
        /// guarded by IsCalculatingTotalAmount, and for unchanged text. Empty text counts as 0, and
        /// text that is not a number lands in the catch and shows an alert.
        /// </summary>
        async void EntryTotalAmount_TextChanged(object sender, TextChangedEventArgs e)
        {
			if (EntryOrderType.Text == "Market")
				return;
			if (IsCalculatingTotalAmount)
            {
                IsCalculatingTotalAmount = false;
                return;
            }
            if (e.OldTextValue == e.NewTextValue)
            {
                return;
            }
            try
            {
                decimal totalAmount = 0;
                if (string.IsNullOrWhiteSpace(e.NewTextValue))
                {
                    totalAmount = 0;
                }
                else
                {
                    totalAmount = Convert.ToDecimal(e.NewTextValue);
                }
                // A negative total or a missing or zero price cannot give an amount, so only the
                // hint is reset and both guards are set.
                if (totalAmount < 0 || InputPrice.Value == null || Convert.ToDecimal(InputPrice.Value) == 0)
                {
                    LabelTotalAmountInCurrency.Text = "≈" + SelectedCurrency.Symbol + "0";
                    IsCalculatingTotalAmount = true;
                    IsCalculatingAmount = true;
                    return;
                }
                decimal commission = await GetCommission();
                LabelTotalAmountInCurrency.Text = "≈" + SelectedCurrency.Symbol + (ReferenceCurrencyPrice * totalAmount * SelectedCurrency.Rate).ToString("F" + 2.ToString());
                // Set before InputAmount is written so the amount handler ignores the change that
                // write raises.
                IsCalculatingAmount = true;
                if (totalAmount == 0)
                {
                    return;
                }
                // For a buy, the commission comes out of the coins received. For example, total
                // 100 at price 4 with 0.5% gives 25 − 0.125 = 24.875. For a sell, the commission
                // is added before dividing: 100.5 / 4 = 25.125.
                if (OrderSide == OrderSide.Buy)
                {
                    decimal transAmount = totalAmount / Convert.ToDecimal(InputPrice.Value);
                    InputAmount.Value = transAmount - transAmount * commission / 100;
                }
                else
                {
                    decimal transferAmount = totalAmount + totalAmount * commission / 100;
                    InputAmount.Value = transferAmount / Convert.ToDecimal(InputPrice.Value);
                }
            }
            catch (Exception)
            {
                await DisplayAlert("Oops!", "Enter correct amount!", "Ok");
            }
        }

        /// <summary>
        /// Derives the total from the amount. It returns for Market orders, a null amount or a
        /// guarded write. A missing or zero price only resets the hint.
        /// </summary>
        async void InputAmount_ValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
			if (EntryOrderType.Text == "Market"||InputAmount.Value==null)
				return;
			if (IsCalculatingAmount)
            {
                IsCalculatingAmount = false;
                return;
            }
            if (InputPrice.Value == null || Convert.ToDecimal(InputPrice.Value) == 0)
            {
                LabelInputAmountInCurrency.Text = "≈" + SelectedCurrency.Symbol + "0";
                IsCalculatingTotalAmount = true;
                IsCalculatingAmount = true;
                return;
            }
            decimal amount = Convert.ToDecimal(InputAmount.Value);
            decimal commission = await GetCommission();
            LabelInputAmountInCurrency.Text = "≈" + SelectedCurrency.Symbol + (TargetCurrencyPrice * amount * SelectedCurrency.Rate).ToString("F" + 2.ToString());
            // Set before EntryTotalAmount.Text is written so the total handler ignores the change.
            IsCalculatingTotalAmount = true;
            if (amount == 0)
            {
                return;
            }
            // For a buy, the total covers amount plus commission at the input price. For example,
            // 25 coins at 0.5% and price 4 give 25.125 × 4 = "100.50000000". A sell subtracts it
            // instead: 24.875 × 4 = 99.5.
            if (OrderSide == OrderSide.Buy)
            {
                EntryTotalAmount.Text = ((amount + amount * commission / 100) * Convert.ToDecimal(InputPrice.Value)).ToString("F8");
            }
            else
            {
                EntryTotalAmount.Text = ((amount - amount * commission / 100) * Convert.ToDecimal(InputPrice.Value)).ToString("F8");
            }
        }

        /// <summary>
        /// Recomputes the total for a new price, keeping the amount. It runs only when the amount,
        /// the parsed total and the price are all above zero, and uses the same commission formulas
        /// as the amount handler.
        /// </summary>
        async void InputPrice_ValueChanged(object sender, Syncfusion.SfNumericUpDown.XForms.ValueEventArgs e)
        {
			if (EntryOrderType.Text == "Market" || InputAmount.Value == null || InputPrice.Value == null)
				return;
			decimal amount = Convert.ToDecimal(InputAmount.Value);
			decimal price=Convert.ToDecimal(InputPrice.Value);
			LabelInputPriceInCurrency.Text = "≈" + SelectedCurrency.Symbol + (ReferenceCurrencyPrice * price * SelectedCurrency.Rate).ToString("F" + 2.ToString());
			if (amount == 0  || string.IsNullOrEmpty(EntryTotalAmount.Text) ||!decimal.TryParse(EntryTotalAmount.Text, out decimal total)||total<=0||price==0)
				return;
            decimal commission = await GetCommission();
			IsCalculatingTotalAmount=true;
            if (OrderSide == OrderSide.Buy)
            {
                EntryTotalAmount.Text = ((amount + amount * commission / 100) * price).ToString("F8");
            }
            else
            {
                EntryTotalAmount.Text = ((amount - amount * commission / 100) * price).ToString("F8");
            }
        }
        

        /// <summary>
        /// Copies the tapped row's price into the input; clearing SelectedItem lets the same row be
        /// tapped again. The guard makes the next total text change skip the amount recomputation.
        /// </summary>
        void SellOrders_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CoinOrder coinOrder = e.SelectedItem as CoinOrder;
            if (coinOrder != null)
            {
                InputPrice.Value = coinOrder.Price;
                IsCalculatingTotalAmount = true;
            }
            SellOrdersListView.SelectedItem = null;
        }

        /// <summary>
        /// Same as the sell list, but it guards the next amount change instead of the total.
        /// </summary>
        void BuyOrders_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            CoinOrder coinOrder = e.SelectedItem as CoinOrder;
            if (coinOrder != null)
            {
                InputPrice.Value = coinOrder.Price;
                IsCalculatingAmount = true;
            }
            BuyOrdersListView.SelectedItem = null;
        }

        /// <summary>
        /// Validates the order before sending it. The checks run in this order: connectivity,
        /// loaded rates, login, a non-zero price, a sell floor, a non-zero amount, a buy floor,
        /// then the balance of the coin being spent. Each failure shows a toast and stops. On
        /// success the order goes to CreateOrderAsync.
        /// </summary>
        async void ButtonCreateOrder_Clicked(object sender, EventArgs e)
        {   
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, kindly check your internet connection");
                return;
            }

            // A zero rate would make the market price and the floor checks below divide by zero,
            // so both rates must be loaded.
            if(TargetCurrencyPrice == 0 || ReferenceCurrencyPrice == 0)
            {
                UserDialogs.Instance.Toast("Unable to connect, kindly check your internet connection");
                return;
            }
            if (!CheckUserLogin())
            {
                await AskUserLogin();
                return;
            }

            decimal price = Convert.ToDecimal(InputPrice.Value);
            decimal amount = Convert.ToDecimal(InputAmount.Value);
			// Market orders use the pair price from the current rates instead of the hidden input.
			price = EntryOrderType.Text == "Market" ? TargetCurrencyPrice / ReferenceCurrencyPrice : price;
			if (price == 0)
            {
                UserDialogs.Instance.Toast("Oops! Check the price you've entered!");
                return;
            }

            if(OrderSide == OrderSide.Sell)
            {
                // A sell price must be at least 95% of the pair price. For example, with a pair
                // price of 25, anything below 23.75 is rejected.
                if(price < ((TargetCurrencyPrice/ ReferenceCurrencyPrice) * 0.95m))
                {
                    UserDialogs.Instance.Toast("You cannot make a bid lower than 5% of the current price");
                    return;
                }
            }

            if (amount == 0)
            {
                UserDialogs.Instance.Toast("Oops! Check the amount you've entered!");
                return;
            }

            decimal commission = await GetCommission();

			if (OrderSide == OrderSide.Buy)
			{
				// A buy price must be at least 75% of the pair price; with a pair price of 25 the
				// floor is 18.75.
				if (price < ((TargetCurrencyPrice / ReferenceCurrencyPrice) * 0.75m))
                {
                    UserDialogs.Instance.Toast("You cannot make a bid lower than 25% of the current price!");
                    return;
                }
                WalletBalance referenceWalletBalance = await GetUserWalletBalance(ReferenceCurrency.CoinType);
                if (referenceWalletBalance == null)
                {
                    UserDialogs.Instance.Toast("Unable to create order, check your internet connection");
                    return;
                }
                // Buying spends the reference coin: (amount + commission) × price must fit the
                // balance. For example, 10 coins at 0.2% and price 5 need 10.02 × 5 = 50.1.
                var totalCost = amount + (amount* commission / 100);
                decimal availableBalance = referenceWalletBalance.AvailableBalance;
                if ((totalCost) * price > availableBalance)
                {
                    UserDialogs.Instance.Toast("Unable to create order, not enough balance");
                    return;
                }
            }
            else
            {
                WalletBalance walletBalance = await GetUserWalletBalance(TargetCurrency.CoinType);
                if (walletBalance == null)
                {
                    UserDialogs.Instance.Toast("Unable to create order, check your internet connection");
                    return;
                }

                // Sells of this coin type are also capped by a per-user limit from the exchange.
                // For example, a limit of 100 rejects an amount of 120.
                if (TargetCurrency.CoinType == CoinType.Bitkin)
                {
                    decimal userSellOrderLimit = await Clients.GetExchangeClient().GetUserSellOrderLimitAsync(UserId, UserToken);

                    if((userSellOrderLimit - amount) < 0)
					{
                        UserDialogs.Instance.Toast("Daily Bitkin sell limit exceeded!");
                        return;
                    }
                }

                decimal availableBalance = walletBalance.AvailableBalance;
                if (amount > availableBalance)
                {
                    UserDialogs.Instance.Toast("Unable to create order, not enough balance");
                    return;
                }
            }
            // ExchangeSource "T" marks the own exchange and "B" marks Binance. Symbol joins the
            // upper-case abbreviations, for example BTK and INR give "BTKINR".
            CoinOrder order = new CoinOrder
            {
                UserId = UserId,
                Coins = amount,
                Price = price,
                OrderType = EntryOrderType.Text == "Market" ? OrderType.Market : OrderType.Limit,
                OrderSide = OrderSide,
                TargetCurrency = TargetCurrency.CoinType,
                ReferenceCurrency = ReferenceCurrency.CoinType,
                ExchangeSource = IsEvviraSource ? "T" : "B",
                Symbol = TargetCurrency.CoinAbbreviation.ToUpper()+ReferenceCurrency.CoinAbbreviation.ToUpper(),
				Opacity = 1
			};
            try
            {
                var orderId = await Clients.GetExchangeClient().CreateOrderAsync(UserId, UserToken, order);
                if (string.IsNullOrWhiteSpace(orderId))
                {
                    UserDialogs.Instance.Toast("Unable to create order, please try again");
                    return;
                }
                UserDialogs.Instance.Toast("Order has been created!");
                // The returned id and local time are stored so the hub's duplicate check by
                // OrderId can match this order when it is echoed back.
                order.OrderId = orderId;
                order.OrderDate = DateTime.Now;
				OpenOrders.Add(order);
                // Both guards are set before the inputs are cleared so the change events those
                // writes raise do not recompute each other.
                IsCalculatingAmount = IsCalculatingTotalAmount = true;
                InputAmount.Value = "0";
                EntryTotalAmount.Text = "";
                LoadUserWalletBalance();
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to create order, please try again");
            }
        }
        #endregion
        #region Utility Methods
        /// <summary>
        /// Reads the pair and source from settings. A missing coin, or any exception such as a
        /// failed cast of the ExchangeSource setting, falls back to the default pair. It has no
        /// await, so it finishes before it returns.
        /// </summary>
        Task LoadSelectedCurrency()
        {
            try
            {
                TargetCurrency = Acr.Settings.CrossSettings.Current.Contains("TargetCurrency") ? Acr.Settings.CrossSettings.Current.Get<CryptoCoin>("TargetCurrency") : null;
                ReferenceCurrency = Acr.Settings.CrossSettings.Current.Contains("ReferenceCurrency") ? Acr.Settings.CrossSettings.Current.Get<CryptoCoin>("ReferenceCurrency") : null;
                IsEvviraSource = (bool)Helper.GetSetting("ExchangeSource");
                if(TargetCurrency == null || ReferenceCurrency == null)
                {
                    SelectCurrency();
                }
            }
            catch (Exception)
            {
                SelectCurrency();
            }
            return null;
        }

        /// <summary>
        /// Default pair on the own source. The abbreviation is the first three characters of the
        /// enum name in upper case, which gives "INR" here.
        /// </summary>
        void SelectCurrency()
        {
            TargetCurrency = new CryptoCoin
            {
                CoinType = CoinType.Bitkin,
                CoinAbbreviation = "BTK",
                CoinName = CoinType.Bitkin.ToString()
            };
            ReferenceCurrency = new CryptoCoin
            {
                CoinType = CoinType.INR,
                CoinAbbreviation = CoinType.INR.ToString().Substring(0, 3).ToUpper(),
                CoinName = CoinType.INR.ToString()
            };
            IsEvviraSource = true;
        }

        /// <summary>
        /// Applies a percentage of the available balance. A buy sets the total and a sell sets the
        /// amount, because that is the field in the coin being spent. For example, a balance of 200
        /// at 25% gives "50.00000000". Each branch then calls the matching handler directly; the
        /// buy call passes an empty old value so the unchanged-text check does not stop it.
        /// </summary>
        async Task BalanceAmountForOrderSelected(decimal percentAmount)
        {
            // With no balance or no price nothing can be derived, so only the guards are set.
            if (UserWalletBalance == 0 || InputPrice.Value == null || Convert.ToDecimal(InputPrice.Value) == 0)
            {                
                IsCalculatingTotalAmount = true;
                IsCalculatingAmount = true;
                return;
            }
            decimal selectedAmount = UserWalletBalance * percentAmount / 100;
            if (OrderSide == OrderSide.Buy)
            {
                EntryTotalAmount.Text = selectedAmount.ToString("F8");
                EntryTotalAmount_TextChanged(null, new TextChangedEventArgs("", EntryTotalAmount.Text));
            }
            else
            {
                InputAmount.Value = selectedAmount;
                InputAmount_ValueChanged(null, new ValueEventArgs());
            }
        }

        /// <summary>
        /// Returns the commission percentage for the current side, or 0. A null result, such as
        /// when offline, leaves Commissions null so the next call fetches again, while an empty
        /// collection is kept and gives 0 from then on. The first entry whose key matches OrderSide
        /// is used.
        /// </summary>
        async Task<decimal> GetCommission()
        {
            if (Commissions == null)
            {
                Commissions = await GetCoinOrderCommissions(TargetCurrency.CoinType);
            }
            if (Commissions == null || Commissions.Count <= 0)
            {
                return 0;
            }
            int listIndex = -1;
            for (int i = 0; i < Commissions.Count; i++)
            {
                if (Commissions[i].Key == OrderSide)
                {
                    listIndex = i;
                    break;
                }
            }
            if (listIndex < 0)
            {
                return 0;
            }
            return Commissions[listIndex].Value;
        }

        /// <summary>
        /// Switches the side and button text, resets the balance label, guards both fields, and
        /// reloads the balance for the coin the new side spends.
        /// </summary>
        void BuySellSegment_OnSegmentSelected(object sender, SegmentSelectEventArgs e)
        {
            if (e.NewValue == 0)
            {
                OrderSide = OrderSide.Buy;
                ButtonCreateOrder.Text = "Buy";
            }
            else
            {
                OrderSide = OrderSide.Sell;
                ButtonCreateOrder.Text = "Sell";
            }
            LabelAvailableBalance.Text = "-";
            IsCalculatingTotalAmount = true;
            IsCalculatingAmount = true;
            LoadUserWalletBalance();
        }

        /// <summary>
        /// Returns null when offline, which callers report as a connection problem. It returns an
        /// empty collection after a toast when the server returns null or throws, and otherwise the
        /// server's collection itself.
        /// </summary>
        async Task<ObservableCollection<CoinOrder>> GetCoinOrders(GetOrdersOptions ordersOptions)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return null;
            }
            ObservableCollection<CoinOrder> Orders = new ObservableCollection<CoinOrder>();
            try
			{
				var result = await Common.Clients.GetExchangeClient().GetOrdersAsync(ApiKey, ordersOptions);
				if (result == null)
				{
					UserDialogs.Instance.Toast("Unable to load orders, please check your network connection!");
					return Orders;
				}
				Orders = result;
			}
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to load orders, please check your network connection!");
            }
            return Orders;
        }

        /// <summary>
        /// Gives 0 when offline, when the rate is not positive or when the call throws; callers
        /// treat 0 as "not loaded".
        /// </summary>
        async Task<decimal> GetCoinPrice(CoinType coinType)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return 0;
            }
            decimal price = 0;
            try
            {
                var coinsClient = Common.Clients.GetCoinsClient();
                var rate = await coinsClient.GetCoinRateAsync(coinType, ApiKey);
                if (rate > 0)
                {
                    price = rate;
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to get coin rate");
            }
            return price;
        }

        /// <summary>
        /// Uses the cached UserId and UserToken, so CheckUserLogin must have filled them first.
        /// Returns null when offline or when the call throws.
        /// </summary>
        async Task<WalletBalance> GetUserWalletBalance(CoinType coinType)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return null;
            }
            WalletBalance walletBalance = new WalletBalance();
            try
            {
                walletBalance = await Clients.GetWalletsClient().GetUserWalletBalanceAsync(UserId, coinType, UserToken);
            }
            catch (Exception)
            {
                walletBalance = null;
            }
            return walletBalance;
        }

        /// <summary>
        /// Copies the server's side-to-percentage pairs into a new collection. It returns null only
        /// when offline; after an exception it shows a toast and returns whatever was copied before
        /// the failure.
        /// </summary>
        async Task<ObservableCollection<KeyValuePair<OrderSide, decimal>>> GetCoinOrderCommissions(CoinType coinType)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                return null;
            }
            ObservableCollection<KeyValuePair<OrderSide, decimal>> commissions = new ObservableCollection<KeyValuePair<OrderSide, decimal>>();
            var exchangeClient = Common.Clients.GetExchangeClient();
            try
            {
                var commissionResult = await exchangeClient.GetCoinCommissionsAsync(coinType, ApiKey);
                if(commissionResult == null)
				{
                    UserDialogs.Instance.Toast("Unable to load data, please try again!");
                }
                foreach (var result in commissionResult)
                {
                    commissions.Add(new KeyValuePair<OrderSide, decimal>(result.Key, result.Value));
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to load data, please try again!");
            }
            return commissions;
        }
        /// <summary>
        /// Fills the order book for the current side filter. Buys are fetched highest first into
        /// BuyOrders. Sells are fetched lowest first and copied in reverse into SellOrders, then
        /// scrolled so the lowest ask, at the end, is visible next to the price. Amount precision
        /// comes from the first non-empty list seen.
        /// </summary>
        async Task LoadOrders()
        {
            if (EntryrOrderSide.Text == "All")
            {
                OrdersOptions.OrderSide = OrderSide.Buy;
                OrdersOptions.SortByPriceAscending = false;
				BuyOrders.Clear();
				// Replaces the field with the fetched collection rather than filling the old one,
				// so the list's ItemsSource is set again below. Hub and socket handlers act on
				// whichever collection the field holds when they run.
				BuyOrders = await GetCoinOrders(OrdersOptions);
                if (BuyOrders == null)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
                    BuyOrders = new ObservableCollection<CoinOrder>();
                    BuyOrdersListView.ItemsSource = BuyOrders;
                    return;
                }
                if (!IsAmountDecimalCalculated && BuyOrders.Count > 0)
                {
                    CalculateAmountDecimals(BuyOrders);
                }
                BuyOrdersListView.ItemsSource = BuyOrders;

                OrdersOptions.OrderSide = OrderSide.Sell;
                OrdersOptions.SortByPriceAscending = true;
                ObservableCollection<CoinOrder> SellOrdersTemp = await GetCoinOrders(OrdersOptions);
                if (!IsAmountDecimalCalculated && SellOrdersTemp != null && SellOrdersTemp.Count > 0)
                {
                    CalculateAmountDecimals(SellOrdersTemp); /*Decimal calculation based on sell order values !*/
                }

				SellOrders.Clear();
				if (SellOrdersTemp == null || SellOrdersTemp.Count <= 0)
					return;
				// Reverses the ascending fetch; for example, prices 10, 11, 12 become 12, 11, 10.
				for (int i = SellOrdersTemp.Count - 1; i >= 0; i--)
				{
					SellOrders.Add(SellOrdersTemp[i]);
				}
				SellOrdersListView.ItemsSource = SellOrders;
				if (SellOrders != null && SellOrders.Count > 0)
				{
					SellOrdersListView.ScrollTo(SellOrders.Last(), ScrollToPosition.MakeVisible, false);
				}
			}
            else if (EntryrOrderSide.Text == "Buy")
            {
                OrdersOptions.OrderSide = OrderSide.Buy;
                OrdersOptions.SortByPriceAscending = false;
				BuyOrders.Clear();
				BuyOrders = await GetCoinOrders(OrdersOptions);
                if (BuyOrders == null)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
                    BuyOrders = new ObservableCollection<CoinOrder>();
                    BuyOrdersListView.ItemsSource = BuyOrders;
                    return;
                }
				BuyOrdersListView.ItemsSource = BuyOrders;
				if (BuyOrders.Count <= 0)
					return;
				if (!IsAmountDecimalCalculated && BuyOrders.Count > 0)
                {
                    CalculateAmountDecimals(BuyOrders);
                }
			}
            else if (EntryrOrderSide.Text == "Sell")
            {
                OrdersOptions.OrderSide = OrderSide.Sell;
                OrdersOptions.SortByPriceAscending = true;
                ObservableCollection<CoinOrder> SellOrdersTemp = await GetCoinOrders(OrdersOptions);
                if (SellOrdersTemp == null)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
                    return;
                }
                if (!IsAmountDecimalCalculated && SellOrdersTemp.Count > 0)
                {
                    CalculateAmountDecimals(SellOrdersTemp);
                }
                SellOrders.Clear();
                if (SellOrdersTemp == null || SellOrdersTemp.Count <= 0)
                    return;
                for (int i = SellOrdersTemp.Count - 1; i >= 0; i--)
                {
                    SellOrders.Add(SellOrdersTemp[i]);
                }
                SellOrdersListView.ItemsSource = SellOrders;
                SellOrdersListView.ScrollTo(SellOrders.Last(), ScrollToPosition.MakeVisible, false);
            }
        }
		/// <summary>
		/// The own source derives the pair price from the two coin rates and stops if either is 0.
		/// Binance takes the pair price from its ticker. With a non-zero price it picks the
		/// precision choices once, formats the labels, limits the input digits and fills the price
		/// input, which raises InputPrice_ValueChanged.
		/// </summary>
		async Task LoadPrice()
        {
            if (IsEvviraSource)
            {
                TargetCurrencyPrice = await GetCoinPrice(TargetCurrency.CoinType);
                ReferenceCurrencyPrice = await GetCoinPrice(ReferenceCurrency.CoinType);
                if (TargetCurrencyPrice == 0 || ReferenceCurrencyPrice == 0)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check your internet connection");
                    return;
                }
                SymbolPrice = TargetCurrencyPrice / ReferenceCurrencyPrice;
            }
            else
            {
                await LoadBinancePrice();
            }

            if (SymbolPrice == 0)
            {
                return;
            }
            if (PriceDecimals.Length == 0)
            {
                CalculatePriceDecimals();
            }
            LabelPrice.Text = ReferenceCurrency.CoinAbbreviation + " " + SymbolPrice.ToString("F" + PriceDecimal.ToString());
            SetLabelPriceInCurrency();
            InputPrice.MaximumDecimalDigits = PriceDecimal;
            InputPrice.Value = SymbolPrice;
        }

		/// <summary>
		/// Offers fewer decimals for larger prices. The default is the last, largest entry. For
		/// example, a price of 25 gives 0–2 and selects 2, while 0.05 gives 4–8 and selects 8.
		/// </summary>
		void CalculatePriceDecimals()
		{
            if (SymbolPrice >= 9.99M)
            {
                PriceDecimals = new int[] { 0 ,1 ,2 };
            }
            else if(SymbolPrice >= 0.1M)
            {
                PriceDecimals = new int[] { 1 ,2 ,3, 4 };
            }
            else if(SymbolPrice >= 0.01M)
            {
                PriceDecimals = new int[] { 4, 5, 6, 7, 8 };
            }
            else if (SymbolPrice >= 0.001M)
            {
                PriceDecimals = new int[] {5, 6, 7, 8};
            }
            else if (SymbolPrice >= 0.0001M)
            {
                PriceDecimals = new int[] { 5, 6, 7, 8 };
            }
            else if (SymbolPrice >= 0.000001M)
            {
                PriceDecimals = new int[] { 5, 6, 7, 8 };
            }
            else
            {
                PriceDecimals = new int[] { 4, 5, 6, 7, 8 };
            }
            PriceDecimal = PriceDecimals[PriceDecimals.Length - 1];
			EntryPriceDecimals.Text = PriceDecimal.ToString() + " decimals";			
		}

		/// <summary>
		/// Chooses amount precision from the smallest Coins value, starting from 100, so larger
		/// amounts never raise the starting point. For example, a smallest amount of 0.05 gives 5
		/// decimals, and orders of 100 or more keep 100 and give 2. The result is then fixed by
		/// IsAmountDecimalCalculated.
		/// </summary>
		void CalculateAmountDecimals(ObservableCollection<CoinOrder> orders)
        {
			if (orders.Count <= 0)
				return;
			decimal amount =100;
            foreach (CoinOrder order in orders)
            {
                amount = Math.Min(order.Coins, amount);
            }            
			if (amount > 99)
			{
				AmountDecimal = 2;
			}
			else if (amount >= 1)
			{
				AmountDecimal = 3;
			}
			else if (amount >= 0.1M)
			{
				AmountDecimal = 4;
			}
			else if (amount >= 0.01M)
			{
				AmountDecimal = 5;
			}
			else if (amount >= 0.001M)
			{
				AmountDecimal = 6;
			}
			else if (amount >= 0.0001M)
			{
				AmountDecimal = 7;
			}
			else if (amount >= 0.00001M)
			{
				AmountDecimal = 8;
			}
			else
			{
				AmountDecimal = 8;
			}
            IsAmountDecimalCalculated = true;
			InputAmount.MaximumDecimalDigits = AmountDecimal;
		}
        /// <summary>
        /// Uses the cached values while all three are present and the token has not expired.
        /// Otherwise it reloads them from settings and checks again, returning false if any value
        /// is missing or the validity time has passed.
        /// </summary>
        bool CheckUserLogin()
        {
            if (string.IsNullOrWhiteSpace(UserId) || string.IsNullOrWhiteSpace(UserToken) || UserTokenValidity <= DateTime.Now)
            {
                UserId = Helper.GetSetting("UserId").ToString();
                UserToken = Helper.GetSetting("Token").ToString();
                UserTokenValidity = Convert.ToDateTime(Helper.GetSetting("Validity"));
            }
            else
            {
                return true;
            }
            if (string.IsNullOrWhiteSpace(UserId) || string.IsNullOrWhiteSpace(UserToken) || UserTokenValidity <= DateTime.Now)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Accepting replaces the application's main page with the login page, so this dashboard is
        /// left behind.
        /// </summary>
        async Task AskUserLogin()
        {
            if (await DisplayAlert("Login", "Login to continue!", "Login", "Cancel"))
            {
                Application.Current.MainPage = new NavigationPage(new Account.Login(null)) { BarBackgroundColor= Color.FromHex("#0583e5") };
            }
        }
        /// <summary>
        /// Shows the available balance of the coin the current side spends, for example
        /// "12.50000000INR". It does nothing when not logged in, and on failure it sets
        /// UserWalletBalance to 0 while leaving the label as it was.
        /// </summary>
        async Task LoadUserWalletBalance()
        {
            if (!CheckUserLogin())
                return;
            CoinType coinType;
            if (OrderSide == OrderSide.Buy)
            {
                coinType = ReferenceCurrency.CoinType;
            }
            else
            {
                coinType = TargetCurrency.CoinType;
            }
            WalletBalance balance = await GetUserWalletBalance(coinType);
            if (balance == null)
            {
                UserWalletBalance = 0;
                return;
            }
            if (OrderSide == OrderSide.Buy)
            {
                LabelAvailableBalance.Text = balance.AvailableBalance.ToString("F8") + ReferenceCurrency.CoinAbbreviation;
            }
            else
            {
                LabelAvailableBalance.Text = balance.AvailableBalance.ToString("F8") + TargetCurrency.CoinAbbreviation;
            }
            UserWalletBalance = balance.AvailableBalance;
        }

        /// <summary>
        /// Changing an existing row's Coins is not a collection change. Clearing and setting
        /// ItemsSource again forces the lists to rebuild their cells and show the new amounts.
        /// </summary>
        void UpdateBuySellListView()
        {
            BuyOrdersListView.ClearValue(ListView.ItemsSourceProperty);
            SellOrdersListView.ClearValue(ListView.ItemsSourceProperty);
            BuyOrdersListView.ItemsSource = BuyOrders;
            SellOrdersListView.ItemsSource = SellOrders;
            if (SellOrders != null && SellOrders.Count > 0)
            {
                SellOrdersListView.ScrollTo(SellOrders.Last(), ScrollToPosition.MakeVisible, false);
            }
        }

        /// <summary>
        /// Own source: the last one-day candle for the past day gives the 24-hour reference, using
        /// a "TARGET_REFERENCE" symbol. Binance: the 24-hour ticker's open price. Exceptions are
        /// ignored, leaving the percent label unchanged.
        /// </summary>
        async Task LoadPrice24Change()
        {
            OrdersApi.CoinsClient coinsClient = Common.Clients.GetCoinsClient();
            try
			{
				if (IsEvviraSource)
				{
					var ohlc = await coinsClient.GetOHLCCoinRatesAsync(ApiKey, new GetCoinRatesOptions()
					{
						Symbol = TargetCurrency.CoinAbbreviation + "_" + ReferenceCurrency.CoinAbbreviation,
						FromTime = DateTime.Now.AddDays(-1),
						ToTime = DateTime.Now,
						RateDensity = CoinRateDensity.OneDay
					});
					if (ohlc != null && ohlc.Count > 0)
					{
						Past24HourPrice = ohlc[ohlc.Count - 1].Closed;
					}
				}
				else
				{
                    await LoadBinance24HoursPrice();
				}
				if (Past24HourPrice > 0)
                {
                    UpdatePast24HourPriceChange();
                }
            }
            catch (Exception)
            {
            }

        }

        /// <summary>
        /// Change relative to the 24-hour reference: |past − current| × 100 / past. For example,
        /// past 20 and current 25 gives "+25.00%" in green, and past 25 and current 20 gives
        /// "-20.00%" in red.
        /// </summary>
        void UpdatePast24HourPriceChange()
        {
            if (Past24HourPrice <= 0 || SymbolPrice <= 0)
                return;
            decimal percentChange = Math.Abs((Past24HourPrice - SymbolPrice) * 100 / Past24HourPrice);
            if (Past24HourPrice > SymbolPrice)
            {
                LabelPercentChange.Text = "-" + percentChange.ToString("F2") + "%";
                LabelPercentChange.TextColor = Color.Red;
            }
            else
            {
                LabelPercentChange.Text = "+" + percentChange.ToString("F2") + "%";
                LabelPercentChange.TextColor = Color.Green;
            }
        }

        /// <summary>
        /// Values one target coin in the display currency using its own rate, to four decimals.
        /// </summary>
        void SetLabelPriceInCurrency()
        {
            this.LabelPriceInCurrency.Text = "≈" + SelectedCurrency.Symbol + ((SelectedCurrency.Rate) * TargetCurrencyPrice).ToString("F4");
        }

		/// <summary>
		/// Without a stored currency it asks the account service, which reports back through an
		/// event. With one, it uses the stored code, looks up its symbol and loads the rates.
		/// </summary>
		public async Task GetUserSelectedCurrency()
		{
			try
			{
				if (Helper.GetSetting("SelectedCurrency") == null || Helper.GetSetting("SelectedCurrency").ToString() == "")
				{
					// Subscribed before the call starts so the completion is not missed; the
					// handler removes itself when it has run.
					accountClient.GetUserSettingsCompleted += AccountClient_GetUserSettingsCompleted;
					accountClient.GetUserSettingsAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());
				}
				else
				{
					SelectedCurrency.CurrencyName = Helper.GetSetting("SelectedCurrency").ToString();
					SelectedCurrency.Symbol = Helper.GetCurrencySymbol(Helper.GetSetting("SelectedCurrency").ToString());
					await GetCurrencyRatesAsync();
				}
			}
			catch (Exception)
			{

				UserDialogs.Instance.Toast("Unable to get your selected currency");
			}
		}
		
		/// <summary>
		/// Runs on the main thread. The first CURRENCY setting is stored locally and applied.
		/// Without one, the device region's ISO currency is used, falling back to USD. Rates are
		/// then loaded without awaiting.
		/// </summary>
		private void AccountClient_GetUserSettingsCompleted(object sender, GetUserSettingsCompletedEventArgs e)
		{
			Device.BeginInvokeOnMainThread(async () =>
			{
				if (e.Error != null || e.Result == null)
				{
					UserDialogs.Instance.Toast("Unable to load, please try again");
				}
				else
				{
					foreach (UserSetting setting in e.Result)
					{
						if (setting.Setting == SettingType.CURRENCY.ToString())
						{
							SelectedCurrency.Symbol = Helper.GetCurrencySymbol(setting.Value);
							Helper.SetSetting("SelectedCurrency", setting.Value);
							SelectedCurrency.CurrencyName = setting.Value;
							break;
						}
					}
					//No setting found for currency
					//use local thread format
					if (Helper.GetSetting("SelectedCurrency") == null || Helper.GetSetting("SelectedCurrency").ToString() == "")
					{
						string currencyCode = System.Globalization.RegionInfo.CurrentRegion.ISOCurrencySymbol ?? "USD";
						Helper.SetSetting("SelectedCurrency", currencyCode);
						SelectedCurrency.CurrencyName = currencyCode;
						SelectedCurrency.Symbol = Helper.GetCurrencySymbol(currencyCode);
					}
					GetCurrencyRatesAsync();
				}
				UserDialogs.Instance.HideLoading();
				accountClient.GetUserSettingsCompleted -= AccountClient_GetUserSettingsCompleted;
			});
		}

		/// <summary>
		/// Replaces CurrencyRates with the latest list and copies the rate whose name matches
		/// SelectedCurrency; with no match, the previous rate (initially 1) stays.
		/// </summary>
		public async Task GetCurrencyRatesAsync()
		{
			try
			{
				CurrencyRates = await Common.Clients.GetCoinsClient().GetCurrencyRatesAsync();
				if (CurrencyRates != null && CurrencyRates.Count > 0)
				{
					foreach (CurrencyRate rate in CurrencyRates)
					{
						if (rate.Currency == SelectedCurrency.CurrencyName)
						{
							SelectedCurrency.Rate = Convert.ToDecimal(rate.Rate);
						}
					}
				}
			}
			catch (Exception)
			{
				UserDialogs.Instance.Toast("Unable to get currency rates");
			}
		}
		#endregion

		#region Live Updates of New Orders
		/// <summary>
		/// Disposes any previous static connection, registers the four message handlers before
		/// StartAsync so no message is missed, then starts and joins this pair's group.
		/// </summary>
		async Task InitializeHubConnection()
        {
            if (CoinRateHubConnection != null)
                await CoinRateHubConnection.DisposeAsync();
            CoinRateHubConnection = new HubConnectionBuilder().WithUrl(Constants.Url("https://orders.exchange.example/coinratehub")).Build();
            CoinRateHubConnection.On<CoinOrder>("addNewOrder", (order)=>
                {
                    // Messages for other pairs are ignored; the stamp below records local arrival
                    // time.
                    if ((order.TargetCurrency != TargetCurrency.CoinType) || (order.ReferenceCurrency != ReferenceCurrency.CoinType))
                        return;

                    order.OrderDate = DateTime.Now;

                    //Add a New Buy Order
                    if (order.OrderSide == OrderSide.Buy)
                    {
                        // Places a new buy in the highest-first list. Rows with a higher price are
                        // passed over, and if the new price is below every row it is appended. An
                        // equal price merges the coins into that row, and the first lower price
                        // gets the new row inserted before it. For example, [30, 28, 25] plus 27
                        // gives [30, 28, 27, 25], and plus 20 appends.
                        if (BuyOrders.Count <= 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                BuyOrders.Add(order);
                            });
                            return;
                        }
                        // An order already in the list by OrderId is skipped.
                        int matchPosition = BuyOrders.ToList().FindIndex(x => x.OrderId == order.OrderId);
                        if (matchPosition >= 0)
                        {
                            return;
                        }
                        for (int i = 0; i < BuyOrders.Count; i++)
                        {
                            if (BuyOrders[i].Price > order.Price)
                            {
                                if ((BuyOrders.Count - 1) > i)
                                {
                                    continue;
                                }
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BuyOrders.Add(order);
                                });
                                break;
                            }
                            else if(BuyOrders[i].Price == order.Price)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
									BuyOrders[i].Coins = BuyOrders[i].Coins + order.Coins;
                                    UpdateBuySellListView();
                                });
                                break;
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BuyOrders.Insert(i, order);
                                });
                                break;
                            }
                        }
                    }
                    //Add New Sell Order
                    else
                    {
                        // Sells use the same highest-first placement and merge rules, then scroll
                        // so the lowest ask, at the end of the list, stays visible.
                        if (SellOrders.Count <= 0)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SellOrders.Add(order);
                            });
                            return;
                        }
                        int matchPosition = SellOrders.ToList().FindIndex(x => x.OrderId == order.OrderId);
                        if (matchPosition >= 0)
                        {
                            return;
                        }
                        for (int i = 0; i < SellOrders.Count; i++)
                        {
                            if (SellOrders[i].Price > order.Price)
                            {
                                if ((SellOrders.Count - 1) > i)
                                {
                                    continue;
                                }
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    SellOrders.Add(order);
                                    SellOrdersListView.ScrollTo(SellOrders.Last(), ScrollToPosition.MakeVisible, false);
                                });
                                break;
                            }
                            else if(SellOrders[i].Price == order.Price)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
									SellOrders[i].Coins += order.Coins;
                                    UpdateBuySellListView();
								});
								break; 
                            }
                            else
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    SellOrders.Insert(i, order);
                                    SellOrdersListView.ScrollTo(SellOrders.Last(), ScrollToPosition.MakeVisible, false);
                                });
                                break;
                            }
                        }
                    }
                    // The user's own orders are also added to OpenOrders on the main thread,
                    // unless one with the same OrderId is already there, such as an order just
                    // created on this page.
                    try
                    {
                        if (!string.IsNullOrEmpty(order.UserId) && order.UserId == Helper.GetSetting("UserId").ToString())
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                int matchPosition = OpenOrders.ToList().FindIndex(x => x.OrderId == order.OrderId);
                                /*Duplicate entry*/
                                if (matchPosition >= 0)
                                {
                                    return;
                                }
                                OpenOrders.Add(order);
                            });
                        }
                    }
                    catch (Exception)
                    {
                    }
                });
            // Cancelled orders reduce the first book row at the same price by their coins and drop
            // the row at zero or below. If the order belongs to the user, it is also removed from
            // OpenOrders by OrderId.
            CoinRateHubConnection.On<CoinOrder>("removeCancelledOrder", (order) =>
            {
                if (order.OrderSide == OrderSide.Buy)
                {
                    for (int i = 0; i < BuyOrders.Count; i++)
                    {
                        if (BuyOrders[i].Price == order.Price)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                BuyOrders[i].Coins = BuyOrders[i].Coins - order.Coins;
                                if (BuyOrders[i].Coins <= 0)
                                {
                                    BuyOrders.RemoveAt(i);
                                }
                                UpdateBuySellListView();                                
                            });
                            break;
                        }
                    }
                }
                else
                {
                    for (int i = 0; i < SellOrders.Count; i++)
                    {
                        if (SellOrders[i].Price == order.Price)
                        {
                            Device.BeginInvokeOnMainThread(() =>
                            {
                                SellOrders[i].Coins = SellOrders[i].Coins - order.Coins;
                                if(SellOrders[i].Coins  <= 0)
                                {
                                    SellOrders.RemoveAt(i);
                                }
                                UpdateBuySellListView();                                
                            });
                            break;
                        }
                    }
                }
                if(!string.IsNullOrEmpty(order.UserId) && order.UserId == Helper.GetSetting("UserId").ToString())
                {
                    CoinOrder match = null;
                    try
                    {
                        for(int i = 0;i<OpenOrders.Count;i++)
                        {
                            if(OpenOrders[i].OrderId == order.OrderId)
                            {
                                match = OpenOrders[i];
                                break;
                            }
                        }
                        if(match!=null)
                            OpenOrders.Remove(match);
                    }
                    catch (Exception)
                    {}
                }
            });
            // A rate message updates whichever of the two coin rates it names, recomputes the pair
            // price and refreshes the price, fiat and 24-hour labels. For example, rates 50 and 2
            // give 25. It stops while the reference rate is 0 to avoid dividing by zero.
            CoinRateHubConnection.On<CoinRate>("updateNewCoinRate", (rateObject) =>
                {
                    /*Load New Prices By Updating Target and Reference Currency Price*/
					Device.BeginInvokeOnMainThread(() =>
					{
						if (rateObject != null)
						{
							var rate = rateObject;
							if (TargetCurrency.CoinType == rate.Coin)
							{
								TargetCurrencyPrice = rate.Rate;
							}
							else if (ReferenceCurrency.CoinType == rate.Coin)
							{
								ReferenceCurrencyPrice = rate.Rate;
							}
							if (ReferenceCurrencyPrice == 0)
								return;
							SymbolPrice = TargetCurrencyPrice / ReferenceCurrencyPrice;
							LabelPrice.Text = ReferenceCurrency.CoinAbbreviation + " " + SymbolPrice.ToString("F" + PriceDecimal.ToString());
							SetLabelPriceInCurrency();
							UpdatePast24HourPriceChange();
						}
					});
                });
            // Completed trades reduce the first book row at their price by the filled coins,
            // removing the row once nothing remains.
            CoinRateHubConnection.On<CoinOrder>("addCompletedOrder", (order) =>
                {
                    //Complete Orders Updated
                    //Remove The Order in Question From Top Order Book.
                    if (order.OrderSide == OrderSide.Buy)
                    {
                        for (int i = 0; i < BuyOrders.Count; i++)
                        {
                            if (BuyOrders[i].Price == order.Price)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    BuyOrders[i].Coins = BuyOrders[i].Coins - order.Coins;
                                    if (BuyOrders[i].Coins <= 0)
                                    {
                                        BuyOrders.RemoveAt(i);
                                    }
                                    UpdateBuySellListView();
                                });
                                break;
                            }
                        }
                    }
                    else
                    {
                        for (int i = 0; i < SellOrders.Count; i++)
                        {
                            if(SellOrders[i].Price == order.Price)
                            {
                                Device.BeginInvokeOnMainThread(() =>
                                {
                                    SellOrders[i].Coins = SellOrders[i].Coins - order.Coins;
                                    if(SellOrders[i].Coins <= 0)
                                    {
                                        SellOrders.RemoveAt(i);
                                    }
                                    UpdateBuySellListView();                                
                                });
                                break;
                            }
                        }
                    }
                });
            // A reconnect gives the connection a new ConnectionId, so the group is joined again
            // for it.
            CoinRateHubConnection.Reconnected += CoinRateHubConnection_Reconnected;
            try
            {
                // The join uses the ConnectionId, which exists only after StartAsync.
                await CoinRateHubConnection.StartAsync();
                await JoinGroup();
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to connect, try reloading the app");               
            }
         
        }

        async Task CoinRateHubConnection_Reconnected(string arg)
        {
            await JoinGroup();
        }
        /// <summary>
        /// Registers this connection with the server for the current pair; a false result or an
        /// exception only shows a toast.
        /// </summary>
        async Task JoinGroup()
        {
            NotificationClient notificationClient = Common.Clients.GetNotificationsClient();
            try
            {
                var IsJoined = await notificationClient.JoinCoinRateHubGroupAsync(CoinRateHubConnection.ConnectionId, TargetCurrency.CoinType, ReferenceCurrency.CoinType, ApiKey);
                if (!IsJoined)
                {
                    UserDialogs.Instance.Toast("Unable to connect, try reloading the app");
                }
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to connect, try reloading the app");
            }
        }
        /// <summary>
        /// Unregisters this connection from the pair's group; failures only show a toast.
        /// </summary>
        async Task LeaveGroup()
        {
            NotificationClient notificationClient = Common.Clients.GetNotificationsClient();
            try
            {
			    await notificationClient.LeaveCoinRateHubGroupAsync(CoinRateHubConnection.ConnectionId, TargetCurrency.CoinType, ReferenceCurrency.CoinType, ApiKey);
            }
            catch (Exception)
            {
                UserDialogs.Instance.Toast("Unable to connect, try reloading the app");
            }
        }
        #endregion

        #region Binance Client
        BinanceClient GetBinanceClient() => new BinanceClient();        
        BinanceSocketClient GetBinanceSocketClient() => new BinanceSocketClient();        
        /// <summary>
        /// Subscribes to the pair's Binance order book and three mini tickers; only the order book
        /// subscription is awaited. For each update, up to 20 positive-quantity bids and asks are
        /// appended on the main thread. Once a list holds more than 20 rows, index 0 is dropped
        /// before each add, so each list stays at about 21 rows.
        /// </summary>
        async Task SubscribeToBinanceSocketUpdates()
        {
            BinanceCallbackClient = GetBinanceSocketClient();
            await BinanceCallbackClient.Spot.SubscribeToOrderBookUpdatesAsync(TargetCurrency.CoinAbbreviation + ReferenceCurrency.CoinAbbreviation, 1000, (result) =>
            {
                int count = 0;
                foreach (var buyOrder in result.Bids)
                {
                    if (count >= 20)
                    {
                        break;
                    }
                    if (buyOrder.Quantity <= 0)
                    {
                        continue;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (BuyOrders.Count > 20)
                        {
                            BuyOrders.RemoveAt(0);
                        }
                        BuyOrders.Add(new CoinOrder { Coins = buyOrder.Quantity, Price = buyOrder.Price, OrderSide = OrderSide.Buy });
                        // Amount precision is taken once a list reaches 15 rows.
                        if (BuyOrders.Count >= 15 && !IsAmountDecimalCalculated)
                        {
                            CalculateAmountDecimals(BuyOrders);
                        }
                    });
                    count++;
                }
                count = 0;
                foreach (var sellOrder in result.Asks)
                {
                    if (count >= 20)
                    {
                        break;
                    }
                    if (sellOrder.Quantity <= 0)
                    {
                        continue;
                    }
                    Device.BeginInvokeOnMainThread(() =>
                    {
                        if (SellOrders.Count > 20)
                        {
                            SellOrders.RemoveAt(0);
                        }
                        SellOrders.Add(new CoinOrder { Coins = sellOrder.Quantity, Price = sellOrder.Price, OrderSide = OrderSide.Sell });
                        if (SellOrders.Count >= 15 && !IsAmountDecimalCalculated)
                        {
                            CalculateAmountDecimals(SellOrders);
                        }
                    });
                    count++;
                }
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (SellOrders != null && SellOrders.Count > 0)
                    {
                        SellOrdersListView.ScrollTo(SellOrders?.Last(), ScrollToPosition.MakeVisible, false);
                    }
                });
            });

            // The pair ticker drives SymbolPrice, the price label and the 24-hour change.
            BinanceCallbackClient.Spot.SubscribeToSymbolMiniTickerUpdates(TargetCurrency.CoinAbbreviation + ReferenceCurrency.CoinAbbreviation, (result) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    SymbolPrice = result.LastPrice;
					LabelPrice.Text = ReferenceCurrency.CoinAbbreviation + " " + result.LastPrice.ToString("F" + PriceDecimal.ToString());
					UpdatePast24HourPriceChange();                  
                });
            });
            // The target coin's USDT ticker supplies TargetCurrencyPrice for the fiat price label
            // and the amount hint.
            BinanceCallbackClient.Spot.SubscribeToSymbolMiniTickerUpdates(TargetCurrency.CoinAbbreviation + "USDT", (result) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    TargetCurrencyPrice = result.LastPrice;
					SetLabelPriceInCurrency();                    
                });
            });
            // The reference coin's USDT ticker supplies ReferenceCurrencyPrice, which the market
            // price and price floors in order creation divide by.
            BinanceCallbackClient.Spot.SubscribeToSymbolMiniTickerUpdates(ReferenceCurrency.CoinAbbreviation + "USDT", (result) =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    ReferenceCurrencyPrice = result.LastPrice;                    
                });
            });
        }
        /// <summary>
        /// Uses the 24-hour ticker's open price as the reference for the percent change; a failed
        /// call only shows a toast.
        /// </summary>
        async Task LoadBinance24HoursPrice()
        {                        
            var result = await GetBinanceClient().Spot.Market.Get24HPriceAsync(TargetCurrency.CoinAbbreviation + ReferenceCurrency.CoinAbbreviation);
            if (result.Success)
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    Past24HourPrice = result.Data.OpenPrice;
                });
            }
            else
            {
                UserDialogs.Instance.Toast("Unable to load data, pleace check internet connection!");
            }

        }

        /// <summary>
        /// Sets SymbolPrice immediately so LoadPrice can use it in the same pass, and again through
        /// the main thread queue.
        /// </summary>
        async Task LoadBinancePrice()
        {
            var result = await GetBinanceClient().Spot.Market.GetPriceAsync(TargetCurrency.CoinAbbreviation + ReferenceCurrency.CoinAbbreviation);
            if (result.Success)
            {
                SymbolPrice = result.Data.Price;
                Device.BeginInvokeOnMainThread(() =>
                {
                    SymbolPrice = result.Data.Price;
                });
            }
            else
            {
                UserDialogs.Instance.Toast("Unable to load data, pleace check internet connection!");
            }
        }

		#endregion

		#region CheckAppVersion
		/// <summary>
		/// When a newer version exists, it shows an alert and then opens the app's store page; any
		/// error is ignored.
		/// </summary>
		public async Task CheckAppVersion()
		{
			try
			{
				var isLatestVersion = await Helper.IsUsingLatestVersion();
				if (!isLatestVersion)
				{
					await DisplayAlert("New Version", "There is a new version of this app available. Kindly update your app before continute.", "Ok");
                    await CrossLatestVersion.Current.OpenAppInStore();
				}
			}
			catch (Exception)
			{
			}
		}
		#endregion
	}
}
