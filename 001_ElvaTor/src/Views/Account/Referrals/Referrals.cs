/*
 * Lists the user's referral ids with commission, id and note, and opens the AddReferral page for a
 * tapped entry. LoadReferrals fetches the ids on each appearance and through the list's refresh
 * command, replacing the bound collection with the server's result. When the server returns an
 * empty list, it pushes AddReferral with no id instead, at most once per page instance as tracked
 * by IsAddReferralShown.
 */
namespace ElvaTor.Views.Account.Referrals
{
    using System;
    using System.Threading.Tasks;
    using System.Collections.ObjectModel;

    using Xamarin.Forms;

    using Plugin.Connectivity;
    using Acr.UserDialogs;

    using ElvaTor.OrdersApi;
    using ElvaTor.Common;

    public class Referrals : ContentPage
    {
        ListView ListViewReferrals;

        ObservableCollection<ReferralId> ListOfReferrals = new ObservableCollection<ReferralId>();
        /// <summary>
        /// Set the first time the empty-list case pushes AddReferral, so later appearances that
        /// still find no referrals do not push it again.
        /// </summary>
        bool IsAddReferralShown;

        public Referrals()
        {
            InitializeUI();

        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            LoadReferrals();
        }

        private void InitializeUI()
        {
            Title = "Referrals";
            BackgroundColor = Color.FromHex("#FBFBFB");

            ListViewReferrals = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                SeparatorVisibility = SeparatorVisibility.Default,
                ItemTemplate = new DataTemplate(() =>
                {
                    Label lblCommission = new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        TextColor = Color.Black
                    };
                    // Commission is shown with a percent sign; for example, a Commission of 5
                    // displays as "5%".
                    lblCommission.SetBinding(Label.TextProperty, new Binding(path: "Commission", stringFormat: "{0}%"));

                    Label lblId = new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                        TextColor = Color.Black
                    };
                    lblId.SetBinding(Label.TextProperty, new Binding(path: "Id"));

                    // Long notes are cut off at the end so the entry stays on its single
                    // horizontal row.
                    Label lblNote = new Label
                    {
                        HorizontalOptions = LayoutOptions.Fill,
                        VerticalOptions = LayoutOptions.Fill,
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        LineBreakMode = LineBreakMode.TailTruncation,
                        TextColor = Color.Black
                    };
                    lblNote.SetBinding(Label.TextProperty, new Binding(path: "Note"));

                    var stackLayout = new StackLayout
                    {
                        HorizontalOptions = LayoutOptions.FillAndExpand,
                        VerticalOptions = LayoutOptions.Fill,
                        Orientation = StackOrientation.Horizontal,
                        Padding = new Thickness(5),
                        Spacing = 5,
                        Children = { lblCommission, lblId, lblNote }
                    };

                    return new ViewCell { View = stackLayout };
                })
            };

            // Refresh reuses the same loader that OnAppearing calls.
            ListViewReferrals.RefreshCommand = new Command(() => { LoadReferrals(); });
            ListViewReferrals.ItemTapped += ListViewReferrals_ItemTapped;
            Content = ListViewReferrals;
        }

        private void ListViewReferrals_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // A tapped referral opens AddReferral with that id; the selection is cleared
            // afterwards so the row is not left highlighted.
            ReferralId id = e.Item as ReferralId;
            if (id != null)
            {
                Navigation.PushAsync(new AddReferral(id));
            }
            ListViewReferrals.SelectedItem = null;
        }

        private async Task LoadReferrals()
        {
            // Without a connection it only shows a toast and returns, leaving the current list as
            // it was.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check your internet connection!");
                return;
            }

            try
            {
                ObservableCollection<ReferralId> referrals = await Clients.GetReferralsClient().GetReferralIdsAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString());

                if (referrals != null)
                {
                    if (referrals.Count > 0)
                    {
                        // A non-empty result replaces the collection object and is assigned again
                        // as ItemsSource, since the list is rebound to the new object rather than
                        // updated in place.
                        ListOfReferrals = referrals;
                        ListViewReferrals.ItemsSource = ListOfReferrals;
                    }
                    else if (!IsAddReferralShown)
                    {
                        // The flag is set before the awaited push, so the guard already holds
                        // while the navigation runs.
                        IsAddReferralShown = true;
                        await Navigation.PushAsync(new AddReferral(null));
                    }
                }
                else
                {
                    // A null result is reported as a load failure, separate from the empty-list
                    // case.
                    UserDialogs.Instance.Toast("Unable to load referrals, please try again!");
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("Unable to load referrals, please check your internet connection!");
            }
            finally
            {
                // Stops the pull-to-refresh spinner whether the load succeeded, found nothing or
                // threw.
                ListViewReferrals.IsRefreshing = false;
            }
        }
    }
}
