/*
 * Builds a list cell that shows one order as two equal-width columns. The left column holds the
 * price, colored by the item's OrderSide, and the right column holds the coin amount in gray. Both
 * values go through OrderDecimalPlacesConverter, with the decimal counts given to the constructor
 * passed as converter parameters. The labels bind by name to Price, Coins and OrderSide on the
 * cell's binding context, so any item exposing those properties can be shown.
 */
using Xamarin.Forms;
using Rg.Plugins.Popup.Services;
using ElvaTor.Common;
using Acr.UserDialogs;
using Syncfusion.XForms.Buttons;
using ElvaTor.Converter;

namespace ElvaTor.Views.Home
{
    public class DashboardOrdersItemTemplate:ViewCell
    {
        /// <summary>
        /// The two counts are fixed into each binding's converter parameter when the cell is built,
        /// so every cell this constructor makes formats with the same precision.
        /// </summary>
        public DashboardOrdersItemTemplate(int priceDecimals,int amountDecimals)
        {
            var labelPrice = new Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label))
            };

           
            Grid.SetColumn(labelPrice, 0);
            // Text color is not fixed here; it comes from OrderSide through the converter and
            // changes when that property changes.
            labelPrice.SetBinding(Label.TextColorProperty, new Binding("OrderSide", converter: new DashboardOrderSideColorConverter()));
            labelPrice.SetBinding(Label.TextProperty, new Binding("Price", converter:new OrderDecimalPlacesConverter(), converterParameter: priceDecimals));

            var labelCryptoValue = new Label()
            {
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                TextColor = Color.Gray,
            };
            Grid.SetColumn(labelCryptoValue, 1);
            // Uses amountDecimals rather than priceDecimals, so amounts and prices can show
            // different precision.
            labelCryptoValue.SetBinding(Label.TextProperty, new Binding("Coins", converter: new OrderDecimalPlacesConverter(), converterParameter: amountDecimals));

           

            // Two star columns of weight 1 split the row width in half, and the single Auto row
            // sizes to the taller label.
            var grid = new Grid()
            {
              
                 
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                ColumnSpacing = 1,
                Padding = new Thickness(2,1),

                ColumnDefinitions = { new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) } },
                RowDefinitions = { new RowDefinition() { Height = new GridLength(10, GridUnitType.Auto) }, },
                Children = { labelPrice, labelCryptoValue }
                
            };


            View = grid;
        }
    }
}
