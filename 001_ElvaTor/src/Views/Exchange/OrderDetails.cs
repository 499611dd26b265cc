/*
 * Shows one order on a read-only details page. Each field gets a title label and a value control,
 * laid out as a two-column grid inside a scroll view. Order date, id, amount, commission and price
 * are data-bound and resolve once the page's BindingContext is set to the order. Total, type, side
 * and status are read from the order once, at construction, and are not bound.
 */
using System;


using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;
using Xamarin.Forms.PlatformConfiguration.iOSSpecific;
using ElvaTor.OrdersApi;
using ElvaTor.Converter;

namespace ElvaTor.Views.Exchange
{
    /// <summary>
    /// Needs a fully populated CoinOrder at construction. The order is not swapped after that, so
    /// the page always describes the order it was created with.
    /// </summary>
    public class OrderDetails : ContentPage
    {
        #region UI Controls
        /// <summary>
        /// Value controls kept as properties so each can be created in one region of InitializeUI
        /// and then gathered into the grid at the end. The title labels stay local because nothing
        /// refers to them afterwards.
        /// </summary>
        Label LabelStartDate { get; set; }
        Label LabelOrderId { get; set; }
        Label LabelAmount { get; set; }
        Label LabelPrice { get; set; }
        Label LabelTotal { get; set; }
        Label LabelCommission{ get; set; }
        Label LabelType{ get; set; }
        Label LabelSide{ get; set; }
        Button ButtonStatus { get; set; }
        Grid GridOrderDetail { get; set; }
        ScrollView ScrollViewOrderDetail { get; set; }
        #endregion

        /// <summary>
        /// Source of every displayed value. Bound labels reach it through BindingContext, and the
        /// unbound ones read it directly while the UI is built.
        /// </summary>
        private readonly CoinOrder Order;

        /// <summary>
        /// coinOrder must not be null. InitializeUI dereferences it for Total, Type, Side and
        /// Status, so a null order throws before the page is shown.
        /// </summary>
        public OrderDetails(CoinOrder coinOrder)
        {
            Order = coinOrder;
            Title = "Orders details";
            InitializeUI();
            // Bound labels sit under the page's Content tree and inherit this context. Their paths
            // (OrderDate, OrderId, Coins, Fees, Price) therefore resolve against this order.
            // Values written directly in InitializeUI are unaffected by this line.
            BindingContext = Order;

        }

        /// <summary>
        /// Builds nine title/value pairs, one per grid row. Grid.SetRow and Grid.SetColumn are
        /// attached properties, so placement is fixed here and not by the order of the Children
        /// list below. Column 0 holds the large-font titles and column 1 holds the values.
        /// </summary>
        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");

            #region Start Date
            Label labelStartDatetitle = new Label
            {
                Text = "Start Date",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelStartDatetitle, 0);
            Grid.SetColumn(labelStartDatetitle, 0);

            LabelStartDate = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            // The date text comes from DateTimeFormatConverter applied to OrderDate, not from the
            // date's default ToString. Changing the display format means changing that converter.
            LabelStartDate.SetBinding(Label.TextProperty, new Binding("OrderDate",converter: new DateTimeFormatConverter()));
            Grid.SetRow(LabelStartDate, 0);
            Grid.SetColumn(LabelStartDate, 1);
            #endregion

            #region Order Id
            Label labelOrderIdtitle = new Label
            {
                Text = "Order Id",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelOrderIdtitle, 1);
            Grid.SetColumn(labelOrderIdtitle, 0);

            LabelOrderId = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            LabelOrderId.SetBinding(Label.TextProperty, new Binding("OrderId"));
            Grid.SetRow(LabelOrderId, 1);
            Grid.SetColumn(LabelOrderId, 1);
            #endregion

            #region Amount
            Label labelAmounttitle = new Label
            {
                Text = "Amount",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelAmounttitle, 2);
            Grid.SetColumn(labelAmounttitle, 0);

            LabelAmount = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            // Coins is passed through OrderDecimalPlacesConverter with parameter 8. That is the
            // same 8 the Total row uses in its "F8" format, so amount, commission, price and total
            // are shown at one precision.
            LabelAmount.SetBinding(Label.TextProperty, new Binding("Coins", converter: new OrderDecimalPlacesConverter(), converterParameter: 8));

            Grid.SetRow(LabelAmount, 2);
            Grid.SetColumn(LabelAmount, 1);
            #endregion

            #region Commission
            Label labelCommissiontitle = new Label
            {
                Text = "Commission",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelCommissiontitle, 3);
            Grid.SetColumn(labelCommissiontitle, 0);

            LabelCommission = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            // Fees feeds the Commission row, and the Total row below adds it in as well.
            LabelCommission.SetBinding(Label.TextProperty, new Binding("Fees",converter: new OrderDecimalPlacesConverter(), converterParameter: 8));

            Grid.SetRow(LabelCommission, 3);
            Grid.SetColumn(LabelCommission, 1);
            #endregion

            #region Total
            var labelTotaltitle = new Label
            {
                Text = "Total",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelTotaltitle, 4);
            Grid.SetColumn(labelTotaltitle, 0);

            // Total is computed once rather than bound. For example, Coins 2, Price 0.5 and Fees
            // 0.01 give (2 × 0.5) + 0.01 = 1.01, shown as "1.01000000" by "F8". Later changes to
            // the order's properties are not reflected here.
            LabelTotal = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = ((Order.Coins *Order.Price)+Order.Fees).ToString("F8")
            };
           
            // Total occupies row 4, so it appears above Price (row 5) even though Price is one of
            // its inputs.
            Grid.SetRow(LabelTotal, 4);
            Grid.SetColumn(LabelTotal, 1);
            #endregion

            #region Price
            Label labelPricetitle = new Label
            {
                Text = "Price",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelPricetitle, 5);
            Grid.SetColumn(labelPricetitle, 0);

            LabelPrice = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
            };
            LabelPrice.SetBinding(Label.TextProperty, new Binding("Price",converter: new OrderDecimalPlacesConverter(), converterParameter: 8));

            Grid.SetRow(LabelPrice, 5);
            Grid.SetColumn(LabelPrice, 1);
            #endregion

            #region Type
            Label labelTypetitle = new Label
            {
                Text = "Type",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelTypetitle, 6);
            Grid.SetColumn(labelTypetitle, 0);

            // Type and Side use the values' ToString, so the shown text is exactly that string
            // form. Like Total, they are set once and not bound.
            LabelType = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = Order.OrderType.ToString()
            };
           
            Grid.SetRow(LabelType, 6);
            Grid.SetColumn(LabelType, 1);
            #endregion

            #region Side
            Label labelSidetitle = new Label
            {
                Text = "Side",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelSidetitle, 7);
            Grid.SetColumn(labelSidetitle, 0);

            LabelSide = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = Order.OrderSide.ToString()
            };
          
            Grid.SetRow(LabelSide, 7);
            Grid.SetColumn(LabelSide, 1);
            #endregion

            #region Status
            Label labelStatustitle = new Label
            {
                Text = "Status",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };
            Grid.SetRow(labelStatustitle, 8);
            Grid.SetColumn(labelStatustitle, 0);

            // A button used as a coloured badge for the status text. Its text is
            // Order.Status.ToString() read at construction, and no click handler is attached here.
            ButtonStatus = new Button
            {
                HorizontalOptions = LayoutOptions.Center,
                Text = Order.Status.ToString(),
                TextColor = Color.White,
                CornerRadius = 7,
                BackgroundColor = Color.FromHex("#0583e5"),
                
            };

            Grid.SetRow(ButtonStatus, 8);
            Grid.SetColumn(ButtonStatus, 1);
            #endregion

            // Three star-width units go to titles and seven to values, so a value gets 70% of the
            // width after padding. The nine equal star rows match the row indices 0–8 used above;
            // a new field needs both a RowDefinition and its SetRow call. LabelType is listed
            // after labelStatustitle, but it still appears in row 6 because of its attached row
            // value.
            GridOrderDetail = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                ColumnDefinitions =
                {
                    new ColumnDefinition{Width=new GridLength(3,GridUnitType.Star)},
                    new ColumnDefinition{Width=new GridLength(7,GridUnitType.Star)}
                },
                RowDefinitions =
                {
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star)},
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                    new RowDefinition { Height =new GridLength(1,GridUnitType.Star) },
                },
                Padding = new Thickness(10),
                Children =
                {
                    labelStartDatetitle,LabelStartDate,
                    labelOrderIdtitle, LabelOrderId,
                    labelAmounttitle, LabelAmount,
                    labelCommissiontitle, LabelCommission,
                    labelTotaltitle, LabelTotal,
                    labelPricetitle,LabelPrice,
                    labelTypetitle,
                    labelSidetitle,LabelSide,
                    labelStatustitle,LabelType,ButtonStatus
                }
            };

            // Wraps the grid so the nine rows stay reachable when the screen is shorter than the
            // content.
            ScrollViewOrderDetail = new ScrollView
             {
                 HorizontalOptions = LayoutOptions.FillAndExpand,
                 VerticalOptions = LayoutOptions.StartAndExpand,
                 Content = GridOrderDetail
             };

            // The single-child StackLayout is what becomes the page's Content. This is the root
            // through which the page's BindingContext reaches the bound labels.
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    ScrollViewOrderDetail,
                }
            };
        }
    }
        
} 
