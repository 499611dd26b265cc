/*
 * Shows a chart page for a currency pair in a full-page web view, with a loading dialog covering
 * each navigation.
 */
using Acr.UserDialogs;
using Xamarin.Forms;

namespace ElvaTor.Views.Home
{
	class ChartDetailsWebView : ContentPage
	{
		public ChartDetailsWebView(string targetCurrency, string referenceCurrency,bool IsEvviraSource)
		{
            string ParamForSource = string.Empty;
            // A false flag adds "&source=1"; true adds nothing.
            if(!IsEvviraSource)
            {
                ParamForSource = "&source=1";
            }
			// For "USD", "EUR" and false, the query becomes curr=USD_EUR&source=1.
			var webview = new WebView
			{
				Source = new UrlWebViewSource { Url = Common.Constants.Url("https://exchange.example/home/ChartDetails?curr=" + targetCurrency +"_"+ referenceCurrency+ ParamForSource) }
			};
			// Navigating shows the dialog and Navigated hides it, pairing them per page load.
			webview.Navigating += OnNavigating;
			webview.Navigated += OnNavigated;
			Content = webview;
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();
		}

		protected void OnNavigating(object sender, WebNavigatingEventArgs e)

		{
			UserDialogs.Instance.ShowLoading("Loading");
		}
		protected void OnNavigated(object sender, WebNavigatedEventArgs e)

		{
			UserDialogs.Instance.HideLoading();
		}
	}
}
