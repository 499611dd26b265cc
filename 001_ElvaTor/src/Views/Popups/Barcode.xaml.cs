/*
 * Shows a popup with a deposit address as text, a QR code that encodes the same text, and a Close
 * button. The constructor builds the label first. It then calls ShowBarcode, which reads the
 * label's text, and then InitializeUI, which stacks the label, the code and the button in a scroll
 * view and makes that the page content. Tapping the label copies the address through a platform
 * clipboard service and shows a toast. Close pops the topmost popup.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using ElvaTor.Dependency;
using Xamarin.Forms;
using ZXing;

namespace ElvaTor.Views.Popups
{
    public class Barcode : PopupPage 
    {
        /// <summary>
        /// Created in ShowBarcode, and it must exist before InitializeUI adds it as a child of the
        /// content stack.
        /// </summary>
        ZXing.Net.Mobile.Forms.ZXingBarcodeImageView barcode;

         Label LabelDepositAddress;
         Button ButtonCancel;
        public Barcode(string depositAddress)
        {
            LabelDepositAddress = new Label()
            {
                Text = depositAddress,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };

            LabelDepositAddress.Margin = new Thickness(5, 10);
            LabelDepositAddress.HorizontalTextAlignment = TextAlignment.Center;
            LabelDepositAddress.VerticalTextAlignment = TextAlignment.Center;

            // The tap copies the constructor's address, not the label's current text. IClipBoard
            // is resolved through DependencyService, so each platform needs a registered
            // implementation.
            LabelDepositAddress.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {

                    DependencyService.Get<IClipBoard>().CopyToClipboard(depositAddress);
                    Acr.UserDialogs.UserDialogs.Instance.Toast("Copied!");

                })
            });

            // Order matters: ShowBarcode reads LabelDepositAddress.Text, and InitializeUI adds
            // barcode as a child, so swapping these calls would leave barcode unset when the
            // layout is built.
            ShowBarcode();
            InitializeUI();
        }

        void InitializeUI()
        {

            ButtonCancel = new Button()
            {
                Text = "Close"
            };
            ButtonCancel.HorizontalOptions = LayoutOptions.FillAndExpand;
            ButtonCancel.VerticalOptions = LayoutOptions.Fill;
            ButtonCancel.BackgroundColor = Color.FromHex("#0583e5");
            ButtonCancel.TextColor = Color.FromHex("#FFFFFF");
            ButtonCancel.BorderColor = Color.FromHex("#0583e5");
            ButtonCancel.Clicked += ButtonCancel_ClickedAsync;

       

            // Top to bottom this holds the address, the QR code and then the button; Thickness(5,
            // 50) gives 5 units left and right and 50 units above and below.
            StackLayout stackLayoutContent = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(5, 50),
                Padding = new Thickness(0),
                BackgroundColor = Color.FromHex("#FBFBFB"),
                Children = { LabelDepositAddress,
                    barcode,
                    ButtonCancel

                }
            };

            StackLayout stackLayoutRoot = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Orientation = StackOrientation.Vertical,
                Margin = new Thickness(0),
                Padding = new Thickness(10),
                Children = {
                    new ScrollView()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Orientation = ScrollOrientation.Vertical,
                    Content = stackLayoutContent
                },


                },

            };


            // Replaces the barcode-only content set in ShowBarcode with the full layout.
            Content = stackLayoutRoot;

        }


        async void ButtonCancel_ClickedAsync(System.Object sender, System.EventArgs e)
        {
            // Pops the topmost page from the Rg.Plugins popup navigation stack.
            await this.Navigation.PopPopupAsync();
        }

        void ShowBarcode()
        {

            barcode = new ZXing.Net.Mobile.Forms.ZXingBarcodeImageView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                AutomationId = "zxingBarcodeImageView"
            };

            // The QR code is rendered at 300 by 300 with a margin of 10 and encodes the label
            // text, so the code and the shown address match.
            barcode.BarcodeFormat = BarcodeFormat.QR_CODE;

            barcode.BarcodeOptions.Width = 300;

            barcode.BarcodeOptions.Height = 300;

            barcode.BarcodeOptions.Margin = 10;

            barcode.BarcodeValue = LabelDepositAddress.Text;

            // This content lasts only until InitializeUI, which the constructor runs next,
            // replaces it.
            Content = barcode;
		}
	}
}
