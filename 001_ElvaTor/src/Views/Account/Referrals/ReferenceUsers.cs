/*
 * Shows a paged, pull-to-refresh list of the user's referred friends, each drawn as a card with
 * name, formatted creation time and reference id. GetReferenceUsers is the single loader: it
 * fetches the page named by ReferenceUserOptions, appends it to the Referenceusers collection the
 * list is bound to, and advances PageNumber. It runs when the page appears, when the last shown
 * row comes into view, and after a pull-to-refresh has reset the page number and cleared the list.
 * The page's IsBusy flag is shared by these triggers and keeps a second request from starting
 * while one is in flight.
 */
namespace ElvaTor.Views.Account.Referrals
{
    using System;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;

    using Plugin.Connectivity;
    using Acr.UserDialogs;
    using Xamarin.Forms;

    using ElvaTor.Models;
    using ElvaTor.OrdersApi;
    using ElvaTor.Common;
    using ElvaTor.Converter;
    using ElvaTor.Views.Exchange;

    public class ReferenceUsers : ContentPage
    {
        /// <summary>
        /// Bound once as the list's ItemsSource, so rows are added or cleared in place and the
        /// ListView updates without rebinding.
        /// </summary>
        ObservableCollection<ReferenceUser> Referenceusers = new ObservableCollection<ReferenceUser>();
        ListView ListViewFriends;

        /// <summary>
        /// Paging cursor: PageNumber is the next page to request, and PageSize is both the request
        /// size and the row count needed before scrolling loads more.
        /// </summary>
        ReferenceUserOptions ReferenceUserOptions = new ReferenceUserOptions { PageSize = 20, PageNumber = 0 };
        Grid GridFriend;

        public ReferenceUsers()
        {
            Title = "Friends";
            InitializeUI();
        }

        /// <summary>
        /// Loads on every appearance; since PageNumber is not reset here, returning to the page
        /// requests the following page and appends it.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            GetReferenceUsers();
        }

        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");

            ListViewFriends = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true,
                ItemTemplate = new DataTemplate(() =>
                {
                    // Each cell is a two-row grid: row 0 holds the bold caption, the bound name
                    // and the creation time; row 1 holds the reference id caption and its value.
                    Label labelname = new Label
                    {
                        Text = "Name",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Bold
                    };
                    Grid.SetRow(labelname, 0);
                    Grid.SetColumn(labelname, 0);

                    Label labelnameval = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    Grid.SetRow(labelnameval, 0);
                    Grid.SetColumn(labelnameval, 1);

                    Label labelCreatedOn = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    Grid.SetRow(labelCreatedOn, 0);
                    Grid.SetColumn(labelCreatedOn, 2);
                    Grid.SetColumnSpan(labelCreatedOn, 2);

                    Label labelreferenceid = new Label
                    {
                        Text = "Reference Id :",
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                        FontAttributes = FontAttributes.Bold
                    };
                    Grid.SetRow(labelreferenceid, 1);
                    Grid.SetColumn(labelreferenceid, 0);

                    Label labelreferenceidval = new Label
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                    };
                    Grid.SetRow(labelreferenceidval, 1);
                    Grid.SetColumn(labelreferenceidval, 1);
                    Grid.SetColumnSpan(labelreferenceidval, 2);

                    labelnameval.SetBinding(Label.TextProperty, new Binding("Name"));

                    // CreatedOn goes through DateTimeFormatConverter, so the label shows formatted
                    // text rather than the raw value.
                    labelCreatedOn.SetBinding(Label.TextProperty, new Binding("CreatedOn", converter: new DateTimeFormatConverter()));

                    labelreferenceidval.SetBinding(Label.TextProperty, new Binding("ReferenceId"));

                    GridFriend = new Grid
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.FillAndExpand,
                        Padding = new Thickness(10),
                        ColumnDefinitions = new ColumnDefinitionCollection
                        {
                            new ColumnDefinition { Width=new GridLength(type:GridUnitType.Star, value : 1) },
                            new ColumnDefinition { Width=new GridLength(type:GridUnitType.Star, value : 1) }
                        },
                        RowDefinitions = new RowDefinitionCollection
                        {
                            new RowDefinition { Height=new GridLength(type:GridUnitType.Auto, value : 1) },
                            new RowDefinition { Height=new GridLength(type:GridUnitType.Auto, value : 1) }
                        },
                        Children = { labelname, labelCreatedOn, labelnameval, labelreferenceid, labelreferenceidval }
                    };
                    // The grid is wrapped in a rounded, shadowed frame with a small margin, so
                    // each friend shows as a separate card; list separators are turned off above.
                    var frame = new Frame
                    {
                        Padding = new Thickness(0),
                        Margin = new Thickness(3),
                        CornerRadius = 7,
                        HasShadow = true,
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        Content = GridFriend,
                    };
                    return new ViewCell { View = frame };
                })
            };

            ListViewFriends.ItemsSource = Referenceusers;
            ListViewFriends.ItemSelected += ListViewFriends_ItemSelected;
            ListViewFriends.ItemAppearing += ListViewFriends_ItemAppearing;
            ListViewFriends.Refreshing += ListViewFriends_Refreshing;

            var stackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { ListViewFriends }
            };

            Content = stackLayout;
        }

        /// <summary>
        /// Starts over from page 0 and empties the list first, so the reload does not append
        /// duplicates after the rows already shown.
        /// </summary>
        private void ListViewFriends_Refreshing(object sender, EventArgs e)
        {
            ReferenceUserOptions.PageNumber = 0;
            Referenceusers.Clear();
            GetReferenceUsers();
        }

        private void ListViewFriends_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            // Loads more only when the last row appears, no load or refresh is running, and at
            // least one full page is held. Example: the first call returns 20 rows and sets
            // PageNumber to 1; showing row 20 then requests page 1. If the first call returned 12
            // rows, 12 < 20 and no further page is requested by scrolling.
            if (e.Item == Referenceusers[Referenceusers.Count - 1] && !IsBusy && !ListViewFriends.IsRefreshing && Referenceusers.Count >= ReferenceUserOptions.PageSize)
            {
                GetReferenceUsers();
            }
        }

        private void ListViewFriends_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Only a selected item that is a CoinOrder with Closed status opens OrderDetails; any
            // other selection pushes nothing.
            CoinOrder order = e.SelectedItem as CoinOrder;
            if (order != null)
            {
                if (order.Status == OrderStatus.Closed)
                {
                    Navigation.PushAsync(new OrderDetails(order));
                }
            }
            // Clearing the selection removes the highlight and lets the same row raise
            // ItemSelected again.
            ListViewFriends.SelectedItem = null;
        }

        private async Task GetReferenceUsers()
        {
            // Returns at once while a load is running, so scroll, refresh and appearance triggers
            // cannot issue overlapping requests or advance PageNumber twice.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;
            // This exit comes before the try block, so IsBusy and the refresh spinner are reset
            // here by hand rather than by the finally block.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                ListViewFriends.IsRefreshing = false;
                return;
            }

            UserDialogs.Instance.ShowLoading();

            ReferralClient client = Clients.GetReferralsClient();
            try
            {
                // User id and token come from stored settings; the page number and size come from
                // ReferenceUserOptions.
                ObservableCollection<ReferenceUser> response = await client.GetReferenceUsersAsync(Helper.GetSetting("UserId").ToString(), ReferenceUserOptions.PageNumber, ReferenceUserOptions.PageSize, Helper.GetSetting("Token").ToString());

                // A null or empty page leaves PageNumber unchanged, and the message differs for
                // the first page versus a later one. The return still runs the finally block,
                // which hides the loading indicator.
                if (response == null || response.Count == 0)
                {
                    if (ReferenceUserOptions.PageNumber == 0)
                    {
                        UserDialogs.Instance.Toast("No friends found");
                    }
                    else {
                        UserDialogs.Instance.Toast("No friends yet");
                    }
                    return;
                }

                foreach (var r in response)
                {
                    Referenceusers.Add(r);
                }

                // Advances only after a non-empty page was appended, so the next call asks for the
                // following page.
                ReferenceUserOptions.PageNumber++;
            }
            catch (Exception ex)
            {
                // Any failure shows an alert and leaves PageNumber as is, so a later load asks for
                // the same page again.
                await DisplayAlert("Oops!", "Unable to load friends, please try again", "Ok");
            }
            finally
            {
                // Runs on success, empty result and failure alike, ending the loading indicator,
                // the busy state and the pull-to-refresh spinner.
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
                ListViewFriends.IsRefreshing = false;
            }
        }
    }
}
