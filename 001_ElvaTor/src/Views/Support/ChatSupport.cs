/*
 * Shows a support chat that loads the user's support messages from the support client one page at
 * a time and lets the user send new ones. Messages go into an observable collection that is bound
 * to the list. When the page appears with nothing loaded, the first page is fetched and the list
 * scrolls to its last message. Later pages are appended as the last item scrolls into view.
 * Sending checks the text and the connection, then adds the message to the list locally once the
 * server accepts it.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Connectivity;
using ElvaTor.Common;
using ElvaTor.OrdersApi;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ElvaTor.Views.Support
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ChatSupport : ContentPage
    {

        /// <summary>
        /// Loading and sending both add to this collection, and the list shows each addition
        /// because the collection is its ItemsSource.
        /// </summary>
        private ObservableCollection<SupportMessage> SupportMessages = new ObservableCollection<SupportMessage>();

        /// <summary>
        /// Starts at 0 and goes up by one before each further page is requested.
        /// </summary>
        private int PageNumber;
        private int PageSize = 30;
        public ChatSupport()
        {
            InitializeComponent();
            ChatList.ItemsSource = SupportMessages;
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loading only when the list is empty keeps a return to this page from fetching the
            // same messages again and duplicating them.
            if (SupportMessages.Count <= 0)
            {
                await GetSupportMessages();
                if (SupportMessages.Count > 0)
                    ChatList.ScrollTo(SupportMessages.Last(), ScrollToPosition.MakeVisible, true);
            }
        }
       
        private void ChatList_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // Setting the selection to null means a tapped message does not stay selected.
            ChatList.SelectedItem = null;
        }

        private void ChatList_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // With 30 messages loaded, the 30th appearing raises PageNumber to 1 and requests the
            // next page. With fewer than 30 loaded, no further page is requested.
            if (SupportMessages.Count < PageSize || e.Item != SupportMessages.Last())
                return;
            PageNumber++;
            GetSupportMessages();
        }
        private async Task GetSupportMessages()
        {
            try
            {
               
                var result = await Clients.GetSupportClient().GetSupportMessagesAsync(Constants.MobileAppId, new GetSupportMessageOptions
                {
                    PageNumber = PageNumber,
                    PageSize = PageSize,
                    UserId = Helper.GetSetting("UserId").ToString(),
                    UserToken = Helper.GetSetting("Token").ToString()
                });
                // Returned messages are appended in the order the client gives them, after any
                // already shown.
                if (result != null)
                {
                    foreach (SupportMessage message in result)
                    {
                        SupportMessages.Add(message);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception from the request ends in this one alert, and messages already in
                // the list stay there.
                await DisplayAlert("Oops!", "Unable to load data, check your internet connection", "Ok");
            }
        }
        private async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            if (string.IsNullOrEmpty(chatTextInput.Text))
            {
                UserDialogs.Instance.Toast("Enter text to send");
            }
            else
            {
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsBusy = false;
                    return;
                }

                // Text over 2000 characters is rejected before the loading indicator is shown.
                if (chatTextInput.Text.Length > 2000)
                {
                    UserDialogs.Instance.Toast("Message length should be 2000 characters");
                    return;
                }
                // The success, failure and exception paths below each hide this indicator again.
                UserDialogs.Instance.ShowLoading();
                try
                {
                    var supportClient = Clients.GetSupportClient();
                    var message = new SupportMessage
                    {
                        Message = chatTextInput.Text,
                        MessageSide = SupportMessageSide.User,
                        UserId = Helper.GetSetting("UserId").ToString(),
                        CreatedOn = DateTime.Now,
                     };
  
                    // The message is added to the list only when this returns true. It keeps its
                    // local timestamp and user side, and the list is not reloaded.
                    var result = await supportClient.SendSupportMessageAsync(Helper.GetSetting("Token").ToString(),
                        Constants.MobileAppId, message);
                    if (result)
                    {
                        SupportMessages.Add(message);
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Unable to send support message, kindly try again later");
                        UserDialogs.Instance.HideLoading();
                    }
                }
                catch (Exception ex)
                {
                    UserDialogs.Instance.Toast(
                        "Unable to send support message, kindly try again later after some time");
                    UserDialogs.Instance.HideLoading();
                }

            }
        }
    }
}
