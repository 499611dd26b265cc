/*
 * Shows the signed-in user's login history as a paged list with pull-to-refresh. The list is built
 * once and bound to an observable collection, so later changes to that collection show up in the
 * list directly. Each fetch subscribes a completion handler to the account client. That handler
 * appends the page on the main thread, advances the page counter and then unsubscribes. IsBusy
 * stops fetches from overlapping, and when the last loaded row scrolls into view the next page is
 * requested.
 */
using System.Linq;
using System.Collections.ObjectModel;
using Acr.UserDialogs;
using ElvaTor.Common;
using ElvaTor.Services;
using ElvaTor.Converter;
using Xamarin.Forms;
using Plugin.Connectivity;

namespace ElvaTor.Views.Account
{
    public class LoginHistory : ContentPage
    {
        ListView ListViewHistory;
        /// <summary>
        /// Zero-based index of the next page to request. It is incremented only when a fetch
        /// returns at least one item, so an empty page leaves it unchanged.
        /// </summary>
        int PageNumber;
        readonly AccountClient AccountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        ObservableCollection<UserLoginDetail> Logins = new ObservableCollection<UserLoginDetail>();

        public LoginHistory()
        {
            InitializeUI();
            // InitializeUI must run first, because LoadHistory's offline path writes
            // ListViewHistory.IsRefreshing.
            LoadHistory();
        }

        void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");
            Title = "Login history";

            ListViewHistory = new ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                IsPullToRefreshEnabled = true,
                SeparatorVisibility = SeparatorVisibility.Default,
                SeparatorColor = Color.Gray
            };
            ListViewHistory.ItemTemplate = new DataTemplate(() => {
                    Label lblDate = new Label()
                    {
                        TextColor = Color.FromHex("#757575"),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Center

                    };
                    lblDate.SetBinding(Label.TextProperty, new Binding("LoggedOn", BindingMode.Default, new DateTimeFormatConverter()));

                    Label lblLocation = new Label()
                    {
                        TextColor = Color.FromHex("#757575"),
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Center
                    };
                    lblLocation.SetBinding(Label.TextProperty, "LoggedFrom");
                    var item = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = new Thickness(5, 7),
                        ColumnDefinitions = {
                                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                                    new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) }}
                    };
                    item.Children.Add(lblDate, 0, 0);
                    item.Children.Add(lblLocation, 1, 0);

                    return new ViewCell { View = item };
                });
            ListViewHistory.ItemAppearing += ListViewHistory_ItemAppearing;
            // A refresh empties the list and restarts from page zero before fetching again.
            ListViewHistory.RefreshCommand = new Command(() => { Logins.Clear(); PageNumber = 0; LoadHistory(); });
            ListViewHistory.ItemSelected += delegate (object s, SelectedItemChangedEventArgs e)
            {
                // Clearing the selection stops a tapped row from staying highlighted.
                ListViewHistory.SelectedItem = null;
            };
            
            ListViewHistory.ItemsSource = Logins;
            this.Content = ListViewHistory;
        }

        void ListViewHistory_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if(e.Item is UserLoginDetail login)
            {
                // The appearing item counts as the final row when its location and timestamp equal
                // the last entry's. The match is by value, not by object reference.
                if (Logins.Last().LoggedFrom == login.LoggedFrom && Logins.Last().LoggedOn == login.LoggedOn)
                {
                    // More pages load only when the list is not refreshing, no fetch is running
                    // and at least 20 items are loaded. For example, a first page of 12 items
                    // never triggers a second request.
                    if (ListViewHistory.IsRefreshing != true && IsBusy != true && Logins.Count >= 20)
                    {
                        LoadHistory();
                    }
                }
            }
        }

        void LoadHistory()
        {
            // IsBusy serves as the single-fetch lock. It is set before the connectivity check and
            // cleared on both the offline path and the completion path.
            if (IsBusy) { return; }
            IsBusy = true;

            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                // No completion event will arrive on this path, so the pull-to-refresh spinner has
                // to be stopped here.
                ListViewHistory.IsRefreshing = false;
                return;
            }

            UserDialogs.Instance.ShowLoading();
            // The handler is subscribed for each request and removes itself when done, so repeated
            // loads never stack duplicate handlers.
            AccountClient.GetUserLoginsCompleted += AccountClient_GetUserLoginsCompleted;
            AccountClient.GetUserLoginsAsync(Helper.GetSetting("UserId").ToString(), PageNumber, Helper.GetSetting("Token").ToString());
        }

        void AccountClient_GetUserLoginsCompleted(object sender, GetUserLoginsCompletedEventArgs e)
        {
            // List and loading-indicator updates are marshalled to the main thread.
            Device.BeginInvokeOnMainThread(() =>
            {
                // On an error or a null result only a toast is shown; an empty result leaves both
                // the list and PageNumber as they are.
                if (e.Error != null || e.Result == null)
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                else if (e.Result.Count > 0)
                {
                    PageNumber++;
                    foreach (var i in e.Result)
                    {
                        Logins.Add(i);
                    }
                }
                // These resets run on every outcome, which re-enables paging and refresh.
                IsBusy = false;
                ListViewHistory.IsRefreshing = false;
                UserDialogs.Instance.HideLoading();
                AccountClient.GetUserLoginsCompleted -= AccountClient_GetUserLoginsCompleted;
            });
        }
    }
}
