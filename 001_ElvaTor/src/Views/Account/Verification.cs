/*
 * Shows the user's contact methods, fetched from the account service, so one can be picked for
 * verification. The constructor only builds the layout. Each time the page appears, OnAppearing
 * calls GetUserContacts, which checks connectivity, subscribes the completion handler, starts the
 * async request and shows a loading overlay. The completion handler runs on the main thread, fills
 * the list or shows an alert, hides the overlay and unsubscribes itself. Tapping a contact pushes
 * a DoVerifiedLogin page. When that page disappears, its IsVerified value is copied into this
 * page's public flags for the caller to read.
 */
using System;

using Xamarin.Forms;
using Acr.UserDialogs;
using ElvaTor.Services;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;
using ElvaTor.Common;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Pages;

namespace ElvaTor.Views.Account
{
    public class Verification: ContentPage
    {
        Xamarin.Forms.ListView ListViewVerification;
        Xamarin.Forms.Grid GridVerification;
        Xamarin.Forms.ScrollView ScrollViewVerification;
        

        /// <summary>
        /// One client per page instance, shared by GetUserContacts and its completion handler; the
        /// Completed event is subscribed per request and removed when the result arrives.
        /// </summary>
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);

        /// <summary>
        /// Public flags for whoever pushed this page. IsVerifying is true only while the pushed
        /// DoVerifiedLogin page is open. IsVerified stays false until that page disappears and its
        /// own IsVerified is copied here.
        /// </summary>
        public bool IsVerified = false;
        public bool IsVerifying = false;
        /// <summary>
        /// Passed both to the contacts request and to each DoVerifiedLogin page created on tap.
        /// </summary>
        string UserId = "";


        /// <summary>
        /// Contacts are not requested here but in OnAppearing, so a page that is built but never
        /// shown makes no service call.
        /// </summary>
        public Verification(string userId)
        {
            Title = "Verification";

            this.UserId = userId;

            InitializeUI();
        }

        private void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");

            // Add rows to main grid
            Xamarin.Forms.Label LabelVerification = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Verification",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Xamarin.Forms.Label))
            };

            // Spanning all three columns keeps the title from being squeezed into the first star
            // column beside the 2-unit middle column.
            Grid.SetRow(LabelVerification, 0);
            Grid.SetColumn(LabelVerification, 0);
            Grid.SetColumnSpan(LabelVerification, 3);

            Xamarin.Forms.Label LabelChoose = new Xamarin.Forms.Label()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Text = "Select a contact method for verification",
                TextColor = Color.Black,
                FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Xamarin.Forms.Label))
            };

            Grid.SetRow(LabelChoose, 1);
            Grid.SetColumn(LabelChoose, 0);
            Grid.SetColumnSpan(LabelChoose, 3);

            // HasUnevenRows lets each row take the height of its card, since the template wraps
            // content in a padded, shadowed Frame.
            ListViewVerification = new Xamarin.Forms.ListView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true,
                SeparatorVisibility = SeparatorVisibility.None
            };

            Grid.SetRow(ListViewVerification, 2);
            Grid.SetColumn(ListViewVerification, 0);
            Grid.SetColumnSpan(ListViewVerification, 3);

            // Setup data template for list view
            ListViewVerification.ItemTemplate = new DataTemplate(() =>
            {
                // The template runs once per list item; the horizontal stack places the contact
                // text to the left of the forward arrow.
                StackLayout itemStack = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Orientation = StackOrientation.Horizontal
                };

                Frame card = new Frame()
                {
                    Padding = new Thickness(10),
                    Margin = new Thickness(5),
                    HasShadow = true,
                    Content = itemStack
                };

                Xamarin.Forms.Label contact = new Xamarin.Forms.Label()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    Margin = new Thickness(5, 0, 0, 0),
                    FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Xamarin.Forms.Label))
                };

                // Binds to a property named "Contact" on each item, so the list items from the
                // service must expose that property or the row text stays empty.
                contact.SetBinding(Xamarin.Forms.Label.TextProperty, "Contact");

                Xamarin.Forms.Image forward = new Xamarin.Forms.Image()
                {
                    HorizontalOptions = LayoutOptions.EndAndExpand,
                    VerticalOptions = LayoutOptions.EndAndExpand,
                    Source = "next"
                };

                itemStack.Children.Add(contact);
                itemStack.Children.Add(forward);

                return new ViewCell { View = card };
            });


            // Tap is the only way to continue from this page; there is no button.
            ListViewVerification.ItemTapped += ListViewVerification_ItemTapped;

            // Add main grid
            GridVerification = new Xamarin.Forms.Grid()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10),
                ColumnDefinitions = new ColumnDefinitionCollection
                 {
                     new ColumnDefinition {Width = new GridLength (2, GridUnitType.Star)},
                     new ColumnDefinition {Width = new GridLength (2)},
                     new ColumnDefinition {Width = new GridLength (2, GridUnitType.Star)}
                 },
                RowDefinitions = new RowDefinitionCollection
                  {
                      new RowDefinition{ Height = new GridLength(25, GridUnitType.Auto) },
                      new RowDefinition{ Height = new GridLength(25, GridUnitType.Auto) },
                      new RowDefinition{ Height = new GridLength(25, GridUnitType.Auto) },
                      new RowDefinition{ Height = new GridLength(25, GridUnitType.Auto) }
                  }
            };

            // Add children to grid
            GridVerification.Children.Add(LabelVerification);
            GridVerification.Children.Add(LabelChoose);
            GridVerification.Children.Add(ListViewVerification);

            ScrollViewVerification = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.StartAndExpand,
                Content = GridVerification
            };

            //Create a Xamarin StackLayout.
            StackLayout stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            // Add ScrollView to StackLayout
            stack.Children.Add(ScrollViewVerification);

            //Add StackLayout to the page
            Content = stack;
        }

        /// <summary>
        /// Runs on every appearance, including the return from a pushed DoVerifiedLogin page, so
        /// the contact list is requested again each time.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();

            GetUserContacts();
        }

        private void GetUserContacts()
        {
            // When offline, only a toast is shown and no request is made, so the list keeps
            // whatever items it already had, or stays empty on first show.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            // Subscribed before the call starts so the completion cannot be missed.
            accountClient.GetUserContactsCompleted += AccountClient_GetUserContactsCompleted;

            accountClient.GetUserContactsAsync(UserId, "YOUR_ACCESS_KEY");

            // The overlay is hidden in the completion handler on both the success and the failure
            // path.
            UserDialogs.Instance.ShowLoading();
        }

        private void ListViewVerification_ItemTapped(object sender, ItemTappedEventArgs e)
        {
            // "as" yields null for anything that is not a UserContact, and such taps are ignored.
            var contact = e.Item as UserContact;

            if (contact != null)
            {
                DoVerifiedLogin verifiedLoginPage = new DoVerifiedLogin(UserId, contact);
                // The lambda captures the child page, so its IsVerified is read at the moment it
                // leaves the screen, after any result it received.
                verifiedLoginPage.Disappearing += (a,o) => {

                    IsVerified = verifiedLoginPage.IsVerified;
                    IsVerifying = false;
                };

                // Set before the push so the flag is already true while the child page is showing.
                IsVerifying = true;
                Navigation.PushAsync(verifiedLoginPage);

            }
        }

        private void AccountClient_GetUserContactsCompleted(object sender, GetUserContactsCompletedEventArgs e)
        {
            // The completed event may be raised off the UI thread, and ItemsSource, DisplayAlert
            // and the overlay must be touched on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                // A null result is handled the same as a service error: an alert is shown and the
                // list keeps its previous contents.
                if (e.Error != null || e.Result == null)
                {
                    await DisplayAlert("Oops!", "Unable to connect, please try again", "Ok");
                }
                else
                {
                    // The whole collection is replaced, so items from an earlier appearance are
                    // discarded.
                    ListViewVerification.ItemsSource = e.Result;
                }

                UserDialogs.Instance.HideLoading();
                // Removing the handler here means each later GetUserContacts call adds exactly one
                // subscription, so one response fills the list once.
                accountClient.GetUserContactsCompleted -= AccountClient_GetUserContactsCompleted;
            });
        }
    }
}
