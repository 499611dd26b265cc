/*
 * A page that lists the signed-in user's contacts, fetched from the account service each time the
 * page appears, and lets the user add, edit, delete and verify them. Each row is built in code: a
 * text label fed the whole contact through a converter, a verified-status label, an edit icon and
 * a delete icon. Tap handlers find their contact through the tapped view's BindingContext. The
 * UserContacts collection is the shared state: each successful fetch replaces it and binds it to
 * the list, a successful delete removes an item from it, and a completed verification rebinds it.
 * Every service call attaches a completion handler just before the request and detaches it when
 * the response has been handled on the main thread.
 */
using System;
using System.Collections.Generic;

using Acr.UserDialogs;
using Plugin.Connectivity;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ElvaTor.Common;
using ElvaTor.Converter;
using ElvaTor.Services;

namespace ElvaTor.Views.Account
{
	public class Contacts : ContentPage
	{
        ListView ListViewContacts;
        /// <summary>
        /// Shared by the fetch and the delete; each request attaches its own completion handler,
        /// which removes itself once it has run.
        /// </summary>
        AccountClient AccountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// Replaced wholesale by each successful fetch and then bound as ItemsSource; because it is
        /// observable, removing an item updates the list without rebinding.
        /// </summary>
        System.Collections.ObjectModel.ObservableCollection<UserContact> UserContacts = new System.Collections.ObjectModel.ObservableCollection<UserContact>();

        public Contacts ()
		{
            Title = "Contacts";
            InitializeUI();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Hidden again either by the offline branch of GetContacts or by the fetch completion
            // handler.
            UserDialogs.Instance.ShowLoading();
            // Runs on every appearance, so returning from AddContact or VerifyContact reloads the
            // list from the service.
            GetContacts();
        }

        public void GetContacts()
        {
            // No request is sent on this path, so no completion will hide the indicator; it is
            // hidden here before returning.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            // Attached for this one fetch; the completion lambda detaches it after updating the
            // list.
            AccountClient.GetUserContactsCompleted += AccountClient_GetUserContactsCompleted;
            AccountClient.GetUserContactsAsync(Helper.GetSetting("UserId").ToString(), "<API_KEY>");
        }


        private void AccountClient_GetUserContactsCompleted(object sender, GetUserContactsCompletedEventArgs e)
        {
            try
            {
                // The try covers only posting the lambda; the lambda's body runs later on the main
                // thread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A null result is handled like an error: a toast is shown and the list keeps
                    // its previous items.
                    if (e.Error != null || e.Result == null)
                    {
                        UserDialogs.Instance.Toast("Unable to get contacts, please try again");
                    }
                    else
                    {
                        // The field is reassigned so that later deletes and verification refreshes
                        // act on the collection the list is showing.
                        UserContacts = e.Result;
                        ListViewContacts.ItemsSource = UserContacts;
                    }

                    UserDialogs.Instance.HideLoading();

                    AccountClient.GetUserContactsCompleted -= AccountClient_GetUserContactsCompleted;
                });

            }
            catch (Exception)
            {
                UserDialogs.Instance.HideLoading();
                UserDialogs.Instance.Toast("Unable to get contacts, please try again");
            }
        }

        public void InitializeUI()
        {
            ListViewContacts = new ListView
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HasUnevenRows = true
            };

            // The factory runs for each cell the list creates, so every row gets its own views and
            // tap recognizers, each bound to that row's contact.
            ListViewContacts.ItemTemplate = new DataTemplate(() =>
            {
                var labelRow = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.FillAndExpand
                };



                Grid.SetRow(labelRow, 0);
                Grid.SetColumn(labelRow, 0);

                // Path "." gives the converter the whole contact rather than a single property.
                labelRow.SetBinding(Label.TextProperty, new Binding(".", converter: new ContactsCountryCodePrefixConverter()));
                labelRow.FontAttributes = FontAttributes.Bold;
                labelRow.TextColor = Color.Black;

                var labelVerified = new Label()
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Fill,
                };

                Grid.SetRow(labelVerified, 0);
                Grid.SetColumn(labelVerified, 1);
                // Text and color both derive from the Verified flag, through two separate
                // converters.
                labelVerified.SetBinding(Label.TextColorProperty, new Binding("Verified", converter: new ContactsVerifiedColorConverter()));
                labelVerified.SetBinding(Label.TextProperty, new Binding("Verified", converter: new ContactsVerifiedTextConverter()));
                labelVerified.FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label));

                // Tapping the status label starts verification; the handler does nothing for
                // contacts that are already verified.
                TapGestureRecognizer TapGestureVerifyContact = new TapGestureRecognizer();
                TapGestureVerifyContact.Tapped += TapGestureVerifyContact_Tapped;
                labelVerified.GestureRecognizers.Add(TapGestureVerifyContact);

                var imageEditContact = new Image
                {
                    Source = "edit.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Fill
                };

                Grid.SetRow(imageEditContact, 0);
                Grid.SetColumn(imageEditContact, 2);
                TapGestureRecognizer TapGestureEditContact = new TapGestureRecognizer();
                TapGestureEditContact.Tapped += EditContactTapGesture_Tapped;
                imageEditContact.GestureRecognizers.Add(TapGestureEditContact);

                var imageDeleteContact = new Image
                {
                    Source = "trash.png",
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.End
                };

                Grid.SetRow(imageDeleteContact, 0);
                Grid.SetColumn(imageDeleteContact, 3);
                TapGestureRecognizer TapGestureDeleteContact = new TapGestureRecognizer();
                TapGestureDeleteContact.Tapped += DeleteContactTapGesture_Tapped;
                imageDeleteContact.GestureRecognizers.Add(TapGestureDeleteContact);


                var gridItem = new Grid
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.FillAndExpand,
                    ColumnDefinitions = new ColumnDefinitionCollection
                    {
                        new ColumnDefinition
                        {
                            // Weights 6:2:1:1 give the text 60% of the row width, the status 20%
                            // and each icon 10%.
                            Width = new GridLength (6, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength (2, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength (1, GridUnitType.Star)
                        },
                        new ColumnDefinition
                        {
                            Width = new GridLength (1, GridUnitType.Star)
                        }
                    },
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition(),
                    },
                    Children = {
                        labelRow, labelVerified, imageEditContact, imageDeleteContact
                    }
                };

                var frameRow = new Frame
                {
                    Content = gridItem,
                    HasShadow = true
                };

                return new ViewCell
                {
                    View = frameRow
                };
            });

            // Selection is cleared as soon as it is made, so rows never stay selected and actions
            // happen only through the icons and label.
            ListViewContacts.ItemSelected += ListViewContacts_ItemSelected;

            Content = new StackLayout
            {
                Children = { ListViewContacts }
            };

            // Add opens AddContact with null, while the edit icon passes the existing contact.
            ToolbarItems.Add(new ToolbarItem { Text = "Add", Command = new Command(async() => { await Navigation.PushAsync(new AddContact(null)); }) });
        }

        private async void EditContactTapGesture_Tapped(object sender, EventArgs e)
        {
            // The image inherits the cell's BindingContext, which is the row's contact; the
            // pattern test skips the action if it is not a UserContact.
            if (((Image)sender).BindingContext is UserContact contact)
                await Navigation.PushAsync(new AddContact(contact));
        }

        private async void DeleteContactTapGesture_Tapped(object sender, EventArgs e)
        {
            if (((Image)sender).BindingContext is UserContact contact)
            {
                if (await DisplayAlert("Are you sure?", "Want to remove contact?", "Yes", "No"))
                {
                    // Declared as null first so the lambda can refer to itself when it
                    // unsubscribes.
                    EventHandler<RemoveUserContactCompletedEventArgs> removeCompleted = null;
                    removeCompleted = (s, eventArgs) =>
                    {
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            // As with the fetch, both an error and a false result count as
                            // failure, and the contact stays in the list.
                            if (eventArgs.Error != null || !eventArgs.Result)
                            {
                                DisplayAlert("Oops!", "Unable to remove contact, please try again", "Ok");
                            }
                            else
                            {
                                // Removes the same instance captured at tap time; the observable
                                // collection updates the bound list.
                                UserContacts.Remove(contact);
                                UserDialogs.Instance.Toast("Contact has been removed!");
                            }

                            UserDialogs.Instance.HideLoading();

                            AccountClient.RemoveUserContactCompleted -= removeCompleted;
                        });
                    };
                    AccountClient.RemoveUserContactCompleted += removeCompleted;

                    // Shown after subscribing and before the request; the completion lambda hides
                    // it in both outcomes.
                    UserDialogs.Instance.ShowLoading("Deleting..");

                    // The whole contact object is sent along with the stored user id and token.
                    AccountClient.RemoveUserContactAsync(Helper.GetSetting("UserId").ToString(), contact, Helper.GetSetting("Token").ToString());
                }
            }
        }

        private void ListViewContacts_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Setting null raises ItemSelected again with a null item; this line then sets the
            // same value, so there is no further change and no loop.
            ListViewContacts.SelectedItem = null;
        }

        private void TapGestureVerifyContact_Tapped(object sender, EventArgs e)
        {
            if (((Label)sender).BindingContext is UserContact contact)
            {
                // An already verified contact returns here without opening the verification page.
                if (contact.Verified)
                    return;

                VerifyContact verifyContact = new VerifyContact(contact);

                // Disappearing fires when VerifyContact leaves the screen, and its IsVerified
                // value is read at that moment.
                verifyContact.Disappearing += (object s, EventArgs args) => {
                    if (verifyContact.IsVerified)
                    {
                        contact.Verified = true;
                        // Clearing and then reassigning ItemsSource makes the list rebuild its
                        // cells, so the converters run again with the new Verified value.
                        ListViewContacts.ClearValue(ListView.ItemsSourceProperty);
                        ListViewContacts.ItemsSource = UserContacts;
                    }
                    else
                    {
                        UserDialogs.Instance.Toast("Unable to verify contact");
                    }
                };

                // The push is not awaited; the outcome is handled only in the Disappearing handler
                // above.
                Navigation.PushAsync(verifyContact);
            }
        }
    }
}
