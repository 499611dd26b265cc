/*
 * Shows the signed-in user's bank withdrawal requests as a paged, pull-to-refresh list, fetched
 * from the wallets client with the user id and token read from settings. OnAppearing and the
 * refresh command reset the page counter and call GetBankWithdrawals. That method appends only
 * requests whose Id is not already in the shared collection, then advances the page; scrolling the
 * last item into view asks for the next page. The page's IsBusy flag keeps loads from overlapping.
 * Tapping the status label of a pending request asks the server to cancel it and, on success,
 * marks the item cancelled locally.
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

namespace ElvaTor.Views.Wallet
{
    public class BankWithdrawals : ContentPage
    {
        private Label LabelNodata;
        private ListView ListViewBankWithdrawals;
        private Grid GridWithdrawalRequests;
        /// <summary>
        /// Zero-based index of the next page to request; it grows by one only after a non-empty
        /// page has been merged.
        /// </summary>
        private int PageNumber;
        /// <summary>
        /// Also the threshold in ItemAppearing: fewer items than this in total means no further
        /// page is requested.
        /// </summary>
        private int PageSize = 20;
        /// <summary>
        /// Shared by the loader, the cancel handler and the list; it is kept across OnAppearing
        /// calls and cleared only by pull-to-refresh.
        /// </summary>
        private ObservableCollection<WithdrawalRequest> UserBankWithdrawals = new ObservableCollection<WithdrawalRequest>();

        public BankWithdrawals()
        {
            Title = "Bank Withdrawals";
            InitializeUI();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The page counter goes back to 0 but the collection is kept, so items from page 0
            // that are already shown are skipped by the Id check and only new ones are appended at
            // the end.
            PageNumber = 0;
            PageSize = 20;
            await GetBankWithdrawals();
        }

        void InitializeUI()
        {
            LabelNodata = new Label()
            {
                Text = "No request yet",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                IsVisible = false,
                FontAttributes = FontAttributes.Bold,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label))
            };
            Grid.SetRow(LabelNodata, 0);
            Grid.SetColumn(LabelNodata, 0);
            Grid.SetColumnSpan(LabelNodata, 2);

            ListViewBankWithdrawals = new ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None,
                IsPullToRefreshEnabled = true
            };
            Grid.SetRow(ListViewBankWithdrawals, 1);
            Grid.SetColumn(ListViewBankWithdrawals, 0);
            Grid.SetColumnSpan(ListViewBankWithdrawals, 2);
            ListViewBankWithdrawals.ItemAppearing += ListViewBankWithdrawals_ItemAppearing;
            // Clearing the collection before loading from page 0 rebuilds the whole list.
            // IsRefreshing is reset after the await, so the spinner also stops when the load
            // returns early because it is busy or offline.
            ListViewBankWithdrawals.RefreshCommand = new Command(
                async () =>
                {
                    UserBankWithdrawals.Clear();
                    PageNumber = 0;
                    await GetBankWithdrawals();
                    ListViewBankWithdrawals.IsRefreshing = false;
                });
            ListViewBankWithdrawals.ItemSelected += ListViewBankWithdrawals_ItemSelected;
            // The factory runs once per cell. Each cell gets its own tap recognizer on the status
            // label, and the shared handler finds the row's request through that label's
            // BindingContext.
            ListViewBankWithdrawals.ItemTemplate = new DataTemplate(() =>
            {
                Label LabelAmount = new Label()
                {
                    Text = "Amount:"
                };
                Grid.SetRow(LabelAmount, 0);
                Grid.SetColumn(LabelAmount, 0);

                Label LabelAmountValue = new Label()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(LabelAmountValue, 0);
                Grid.SetColumn(LabelAmountValue, 1);
                LabelAmountValue.SetBinding(Label.TextProperty, "Amount");
                // The amount value spans columns 1 and 2, sharing column 2 with the status label;
                // one is aligned to Start and the other to End.
                Grid.SetColumnSpan(LabelAmountValue, 2);

                Label LabelStatus = new Label()
                {
                    HorizontalOptions = LayoutOptions.End,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(LabelStatus, 0);
                Grid.SetColumn(LabelStatus, 2);
                // The status text comes from the State converter, and this label doubles as the
                // cancel control.
                LabelStatus.SetBinding(Label.TextProperty, new Binding("State", converter: new WithdrawalStateConvertor()));
                TapGestureRecognizer TapGestureRecognizerCancelRequest = new TapGestureRecognizer();
                TapGestureRecognizerCancelRequest.Tapped += TapGestureRecognizerCancelRequest_Tapped;
                LabelStatus.GestureRecognizers.Add(TapGestureRecognizerCancelRequest);

                Label LabelCoinType = new Label()
                {
                    Text = "Coin :",
                    HorizontalOptions = LayoutOptions.Start
                };
                Grid.SetRow(LabelCoinType, 1);
                Grid.SetColumn(LabelCoinType, 0);

                Label LabelCoinTypeValue = new Label()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(LabelCoinTypeValue, 1);
                Grid.SetColumn(LabelCoinTypeValue, 1);
                LabelCoinTypeValue.SetBinding(Label.TextProperty, new Binding("CoinType", converter: new CoinTypeTextConvertor()));
                Grid.SetColumnSpan(LabelCoinTypeValue, 2);

                Label LabelCreatedOn = new Label()
                {
                    Text = "Created On:"
                };
                Grid.SetRow(LabelCreatedOn, 2);
                Grid.SetColumn(LabelCreatedOn, 0);

                Label LabelCreatedOnValue = new Label()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(LabelCreatedOnValue, 2);
                Grid.SetColumn(LabelCreatedOnValue, 1);
                LabelCreatedOnValue.SetBinding(Label.TextProperty, new Binding("CreatedOn", converter: new DateTimeFormatConverter()));
                Grid.SetColumnSpan(LabelCreatedOnValue, 2);

                Label LabelClosedOn = new Label()
                {
                    Text = "Closed On:"
                };
                Grid.SetRow(LabelClosedOn, 3);
                Grid.SetColumn(LabelClosedOn, 0);

                Label LabelClosedAt = new Label()
                {
                    HorizontalOptions = LayoutOptions.Start,
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetRow(LabelClosedAt, 3);
                Grid.SetColumn(LabelClosedAt, 1);
                LabelClosedAt.SetBinding(Label.TextProperty, new Binding("ClosedAt", converter: new DateTimeFormatConverter()));
                Grid.SetColumnSpan(LabelClosedAt, 2);

                // Column widths are in the ratio 1:2:1. The four auto-height rows hold amount and
                // status, coin, creation time and closing time.
                GridWithdrawalRequests = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    Padding = new Thickness(10),
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(2, GridUnitType.Star) },
                        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                        new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                    },
                    Children =
                    {
                        LabelAmount,
                        LabelAmountValue,
                        LabelStatus,
                        LabelCoinType,
                        LabelCoinTypeValue,
                        LabelCreatedOn,
                        LabelCreatedOnValue,
                        LabelClosedOn,
                        LabelClosedAt,
                    }
                };

                // Frame wraps each row's grid to draw it as a rounded, shadowed card with a 3-unit
                // gap between cards.
                Frame Frame = new Frame
                {
                    Padding = new Thickness(0),
                    Margin = new Thickness(3),
                    CornerRadius = 7,
                    HasShadow = true,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    Content = GridWithdrawalRequests
                };

                return new ViewCell { View = Frame };
            });

            Content = new Grid
            {
                RowDefinitions =
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Auto) },
                },
                ColumnDefinitions =
                {
                     new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                     new ColumnDefinition { Width = new GridLength(5, GridUnitType.Star) },
                },
                Children =
                {
                    ListViewBankWithdrawals,
                    LabelNodata,
                }
            };
        }

        async void TapGestureRecognizerCancelRequest_Tapped(object sender, EventArgs e)
        {
            try
            {
                // Connectivity is checked before anything else, so an offline tap only shows a
                // toast and sends nothing.
                if (!CrossConnectivity.Current.IsConnected)
                {
                    UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                    IsBusy = false;
                    return;
                }

                var labelStatus = sender as Label;

                // The pattern match skips the call when the sender is not a Label or its row is
                // not a WithdrawalRequest.
                if (labelStatus?.BindingContext is WithdrawalRequest withdrawalRequest)
                {
                    // Only pending requests can be cancelled; taps on any other state are ignored
                    // without feedback.
                    if (withdrawalRequest.State != WithdrawalState.Pending)
                    {
                        return;
                    }

                    // A new request object carrying only Id, UserId and Amount is sent, not the
                    // bound item itself.
                    bool success = await Clients.GetWalletsClient().CancelWithdrawalRequestAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString(),
                                 new WithdrawalRequest
                                 {
                                     Id = withdrawalRequest.Id,
                                     UserId = Helper.GetSetting("UserId").ToString(),
                                     Amount = withdrawalRequest.Amount
                                 });

                    if (success)
                    {
                        UserDialogs.Instance.Toast("Your withdrawal request has been cancelled");
                        // The item is updated in place with the device's current time as ClosedAt
                        // instead of reloading the list from the server.
                        withdrawalRequest.State = WithdrawalState.Cancelled;
                        withdrawalRequest.ClosedAt = DateTime.Now;
                        ListViewBankWithdrawals.ItemsSource = UserBankWithdrawals;
                    }
                    else
                    {
                        // A false result leaves the item's state unchanged, so the user can tap
                        // again.
                        UserDialogs.Instance.Toast("Unable to cancelled your request, kindly try again");
                    }
                }
            }
            catch (Exception)
            {
                // Any exception from the call, including network errors, ends here as a generic
                // toast.
                UserDialogs.Instance.Toast("Something went wrong, kindly try again");
            }
        }

        async Task GetBankWithdrawals()
        {
            // Appearing, refresh and scrolling can all start a load; while one is running, later
            // calls return at once instead of fetching the same page twice.
            if (IsBusy)
            {
                return;
            }

            IsBusy = true;

            // On this offline path IsBusy is cleared again before returning, so a later attempt is
            // not blocked.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                IsBusy = false;
                return;
            }

            var WalletsClient = Clients.GetWalletsClient();

            // The loading overlay appears only after both early returns, so every path that shows
            // it reaches the finally block that hides it.
            UserDialogs.Instance.ShowLoading();
            try
            {
                // Example: with PageNumber 0 and PageSize 20 the first 20 requests are asked for;
                // after a non-empty result PageNumber becomes 1, and the next call asks for the
                // following 20.
                var withdrawalRequests = await WalletsClient.GetWithdrawalRequestsAsync(Helper.GetSetting("UserId").ToString(), PageNumber, PageSize, Helper.GetSetting("Token").ToString());
                if (withdrawalRequests != null && withdrawalRequests.Count > 0)
                {
                    IsBusy = false;
                    ListViewBankWithdrawals.IsVisible = true;
                    LabelNodata.IsVisible = false;

                    foreach (var newItem in withdrawalRequests)
                    {
                        var itemExist = false;

                        // A linear scan by Id keeps the collection free of duplicates when a page
                        // is reloaded after OnAppearing resets PageNumber.
                        for (int i = 0; i < UserBankWithdrawals.Count; i++)
                        {
                            if (UserBankWithdrawals[i].Id == newItem.Id)
                            {
                                itemExist = true;
                                break;
                            }
                        }

                        if (!itemExist)
                        {
                            UserBankWithdrawals.Add(newItem);
                        }
                    }

                    ListViewBankWithdrawals.ItemsSource = UserBankWithdrawals;
                    // The page advances only here, so an empty or failed fetch asks for the same
                    // page next time.
                    PageNumber += 1;
                }
                else
                {
                    IsBusy = false;

                    // An empty first page means the user has no requests, so the list is swapped
                    // for the no-data label; an empty later page only means the end was reached.
                    if (PageNumber == 0)
                    {
                        ListViewBankWithdrawals.IsVisible = false;
                        LabelNodata.IsVisible = true;
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("No more data to load");
                    }
                }
            }
            catch (Exception e)
            {
                // IsBusy is cleared so a retry can run; PageNumber is unchanged, so the retry asks
                // for the same page.
                IsBusy = false;
                await DisplayAlert("Oops!", "Unable to load data, please try again", "Ok");
            }
            finally
            {
                // Runs on success, on empty results and after the alert, so the overlay never
                // stays on screen after a fetch attempt.
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Clearing the selection keeps rows from staying highlighted and lets the same row be
        /// selected again. Setting null raises this event once more, and that second call only sets
        /// null again.
        /// </summary>
        void ListViewBankWithdrawals_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            var ListView = sender as ListView;
            if (ListView != null)
            {
                ListView.SelectedItem = null;
            }
        }

        /// <summary>
        /// Infinite scroll: when the last item in the collection scrolls into view, the next page
        /// is loaded.
        /// </summary>
        void ListViewBankWithdrawals_ItemAppearing(object sender, ItemVisibilityEventArgs e)
        {
            if (e.Item is WithdrawalRequest)
            {
                var withdrawalRequest = e.Item as WithdrawalRequest;
                // Compared by reference with the collection's last element, so only the final row
                // triggers paging.
                if (UserBankWithdrawals.Last() == withdrawalRequest)
                {
                    // No page is requested during a refresh, while a load is running, or when the
                    // total count is below PageSize; for example, 12 items after the first page
                    // means the server returned less than a full page.
                    if (ListViewBankWithdrawals.IsRefreshing || IsBusy || UserBankWithdrawals.Count < PageSize)
                    {

                    }
                    else
                    {
                        // The call is not awaited, so the handler returns at once while the load
                        // runs; its exceptions are handled inside GetBankWithdrawals.
                        GetBankWithdrawals();
                    }
                }
            }
        }
    }
}
