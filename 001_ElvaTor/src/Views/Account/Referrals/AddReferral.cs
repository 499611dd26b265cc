/*
 * Builds a popup form for creating a new referral or editing an existing one, then sends the
 * referral to the referrals client when saved. The constructor picks the referral and title, and
 * InitializeUI builds every control from that referral, so the referral must be set before
 * InitializeUI runs. Tapping a friend-share button moves part of a fixed 20-point commission from
 * the user to the friend. Save copies the note into the same referral object and sends it through
 * CreateOrUpdateReferral, which checks connectivity and a busy flag before calling the client.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Threading.Tasks;
using ElvaTor.Common;
using ElvaTor.Dependency;
using ElvaTor.OrdersApi;
using ElvaTor.Views.Popups;
using Xamarin.Forms;

namespace ElvaTor.Views.Account.Referrals
{
    /// <summary>
    /// AddReferral.
    /// </summary>
    public class AddReferral : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// EntryCommission is a field because SelectFriendCommission and the save path must reach
        /// it after InitializeUI returns.
        /// </summary>
        Entry EntryNote, EntryCommission;
        /// <summary>
        /// Holds the referral being edited; it is replaced when the constructor receives one, and
        /// the UI handlers update it in place until it is saved.
        /// </summary>
        private ReferralId Referral = new ReferralId();
        /// <summary>
        /// Total commission in percent that is split between the user and the friend;
        /// SelectFriendCommission subtracts the friend's share from it.
        /// </summary>
        private float Commission = 20;

        /// <summary>
        /// Passing null starts a new referral with the user taking the full 20 and the friend 0;
        /// passing a referral edits that object directly.
        /// </summary>
        public AddReferral(ReferralId referral = null)
        {
            // This branch keeps the given referral's Commission and FriendCommission as they are,
            // so the UI starts from the stored values.
            if (referral != null)
            {
                Referral = referral;
                Title = "Update Referral";
            }
            else
            {
                // Seeds the new referral so the "You Receive" entry shows 20% and the 0% button
                // starts highlighted.
                Referral.Commission = Commission;
                Referral.FriendCommission = 0;
                Title = "Create Referral";
            }
            InitializeUI();
        }
        void InitializeUI()
        {
            BackgroundColor = Color.FromHex("#FBFBFB");

            // Read-only, because the id is generated elsewhere; it is empty for a new referral,
            // and the three icons beside it then do nothing.
            var entryReferralId = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = Referral.Id,
                Placeholder = "Referral Id (Auto generated)",
                IsReadOnly = true,
            };

            Image copy = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("copy"),
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Copies the trimmed id and shows a toast only when an id exists.
                        Command = new Command(() =>{
                            if (!string.IsNullOrWhiteSpace(entryReferralId.Text))
                            {
                                DependencyService.Get<IClipBoard>().CopyToClipboard(entryReferralId.Text.Trim());
                                UserDialogs.Instance.Toast("Referral Id copied!");
                            }
                        }),
                    }
                }
            };

            Image sendLink = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("link"),
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Opens the Barcode popup with a signup URL whose reference query value is
                        // the trimmed id.
                        Command = new Command(async () => {
                            if (!string.IsNullOrWhiteSpace(entryReferralId.Text))
                            {
                                await Navigation.PushPopupAsync(new Popups.Barcode($"https://evvira.example/Signup?reference={entryReferralId.Text.Trim()}"));
                            }
                        }),
                    }
                }
            };

            Image qr = new Image
            {
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Fill,
                Source = ImageSource.FromFile("qr"),
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Opens the Barcode popup with the bare trimmed id instead of the signup
                        // URL.
                        Command = new Command(async() => {
                            if (!string.IsNullOrWhiteSpace(entryReferralId.Text))
                            {
                                await Navigation.PushPopupAsync(new Popups.Barcode(entryReferralId.Text.Trim()));
                            }
                        }),
                    }
                }
            };

            // Places the id field with its copy, link and QR icons on one horizontal row.
            var stackIdContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    entryReferralId, copy, sendLink, qr
                }
            };

            EntryNote = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Placeholder = "Enter note",
                Text = Referral.Note,
            };


            var labelFriendReceive = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = "Friend Receive",
            };

            var buttonZeroPercent = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = "0%",
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex("#0583e5"),
                BorderWidth = 2
            };
            var buttonFivePercent = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = "5%",
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex("#0583e5"),
                BorderWidth = 2
            };
            var buttonTenPercent = new Button
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = "10%",
                TextColor = Color.Black,
                BackgroundColor = Color.White,
                BorderColor = Color.FromHex("#0583e5"),
                BorderWidth = 2
            };

            buttonZeroPercent.Clicked += (s, e) =>
            {
                SelectFriendCommission(buttonZeroPercent, 0);
            };

            buttonFivePercent.Clicked += (s, e) =>
            {
                SelectFriendCommission(buttonFivePercent, 5);
            };

            buttonTenPercent.Clicked += (s, e) =>
            {
                SelectFriendCommission(buttonTenPercent, 10);
            };

            // Highlights the button that matches the stored friend share; a value other than 0, 5
            // or 10 leaves all three white.
            if (Referral.FriendCommission == 0)
            {
                buttonZeroPercent.BackgroundColor = Color.FromHex("#0583e5");
            }
            else if (Referral.FriendCommission == 5)
            {
                buttonFivePercent.BackgroundColor = Color.FromHex("#0583e5");
            }
            else if (Referral.FriendCommission == 10)
            {
                buttonTenPercent.BackgroundColor = Color.FromHex("#0583e5");
            }

            // Once a referral has an id, its split is locked, so the share buttons are disabled
            // and only the note can change.
            if (!string.IsNullOrWhiteSpace(Referral.Id))
            {
                buttonZeroPercent.IsEnabled = false;
                buttonFivePercent.IsEnabled = false;
                buttonTenPercent.IsEnabled = false;
            }

            // Local function that closes over the three buttons. It reads EntryCommission, which
            // is assigned further down, but it only runs on a click after InitializeUI has
            // finished, so the entry exists by then.
            void SelectFriendCommission(Button button, float commission)
            {
                buttonZeroPercent.BackgroundColor = Color.White;
                buttonFivePercent.BackgroundColor = Color.White;
                buttonTenPercent.BackgroundColor = Color.White;
                button.BackgroundColor = Color.FromHex("#0583e5");
                // The split is always taken from the fixed 20, not from the referral's stored
                // Commission. For example, tapping 5% sets Commission to 15 and FriendCommission
                // to 5, and tapping 10% sets them to 10 and 10.
                Referral.Commission = Commission - commission;
                Referral.FriendCommission = commission;
                // Keeps the read-only "You Receive" entry in step with the new split, for example
                // showing "15%".
                EntryCommission.Text = $"{Referral.Commission}%";
            }

            var stackButtonContainer = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    buttonZeroPercent, buttonFivePercent, buttonTenPercent
                }
            };

            var labelYouReceive = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = "You Receive",
            };

            // Shows the user's share with a percent sign; SelectFriendCommission rewrites it
            // whenever the split changes.
            EntryCommission = new Entry
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Text = Referral.Commission.ToString() + "%",
                Placeholder = "Commission",
                IsReadOnly = true,
            };

            var buttonSave = new Button
            {
                Text = "Save",
                BackgroundColor = Color.FromHex("#0583e5"),
                BorderColor = Color.FromHex("#0583e5"),
                TextColor = Color.FromHex("#FFFFFF"),
            };
            // Saving is the only path that sends the referral.
            buttonSave.Clicked += ButtonSave_Clicked;

            var contentView = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 5,
                Children =
                {
                    stackIdContainer, EntryNote, labelFriendReceive, stackButtonContainer, labelYouReceive, EntryCommission, buttonSave
                }
            };

            Content = contentView;
        }

        /// <summary>
        /// The note is copied in only here, so note edits reach the referral just before the send.
        /// </summary>
        private void ButtonSave_Clicked(object sender, EventArgs e)
        {
            // Trims the note; a null entry text leaves the note null.
            Referral.Note = EntryNote.Text?.Trim();
            CreateOrUpdateReferral();
        }

        async Task CreateOrUpdateReferral()
        {
            // Stops before setting IsBusy, so an offline tap leaves the page ready to try again.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, check your internet connection");
                return;
            }
            // Guards against repeated Save taps starting a second request while the first is still
            // running.
            if (IsBusy) return;
            IsBusy = true;
            try
            {
                // The same call is used for both new and existing referrals, with the stored user
                // id and token as credentials.
                await Clients.GetReferralsClient().CreateReferralLinkAsync(Helper.GetSetting("UserId").ToString(), Helper.GetSetting("Token").ToString(), Referral);
                // Closes the page only after the call succeeds; on failure the form stays open for
                // another try.
                await Navigation.PopAsync();
                UserDialogs.Instance.Toast("Referral has been saved!");
            }
            catch (Exception)
            {
                // Any exception from the call or from navigation shows this same connection
                // message.
                UserDialogs.Instance.Toast("Unable to connect, check your internet connection");
            }
            finally
            {
                IsBusy = false;
            }
        }
    }
}
