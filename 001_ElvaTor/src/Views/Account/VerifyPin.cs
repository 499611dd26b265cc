/*
 * A four-digit PIN entry page. It builds a keypad of ten digit cells and a delete cell, keeps the
 * typed digits in PINInput, and shows progress by swapping four dot images between unfilled and
 * filled. Each tap goes to the local function Number. When the fourth digit arrives, Number waits
 * one second and calls ValidatePin. ValidatePin hashes the input and compares it with the stored
 * "PIN" setting. On a match it sets IsPinVerified and either pops the page or calls
 * App.NavigateToHome, depending on the constructor flag. On repeated wrong entries, or when no PIN
 * is stored, it replaces the main page with a Login page.
 */
using System;
using Xamarin.Forms;
using ElvaTor.Common;
using System.Security.Cryptography;
using System.Text;
using Acr.Settings;
using System.Threading.Tasks;

namespace ElvaTor.Views.Account
{
    public class VerifyPin : ContentPage
    {
        /// <summary>
        /// Set to true only in ValidatePin when the hash matches, and never set back to false here,
        /// so a caller can read it after the page has been popped.
        /// </summary>
        public bool IsPinVerified;
        /// <summary>
        /// Fixed at construction; it decides whether a correct PIN pops this page off the
        /// navigation stack or calls App.NavigateToHome.
        /// </summary>
        bool IsUsedToLogin;
        /// <summary>
        /// Wrong-PIN budget, decremented before it is checked against below zero. Starting at 5,
        /// wrong entries one to five show alerts saying 4, 3, 2, 1 and 0 tries remain, and the
        /// sixth wrong entry drops it to -1, which clears the settings.
        /// </summary>
        int LoginAttempts = 5;
        /// <summary>
        /// Digits typed so far, between 0 and 4 characters; its length decides which dot image is
        /// filled or cleared.
        /// </summary>
        string PINInput = "";
        public VerifyPin(bool isUsedToLogin = false)
        {
            this.IsUsedToLogin = isUsedToLogin;
            // All controls are created here, and Number is a local function inside InitializeUI so
            // it can capture the four dot images without storing them in fields.
            InitializeUI();
        }

        private void InitializeUI()
        {
            Title = "Verify PIN";
            BackgroundColor = Color.FromHex("#FBFBFB");
            // Prompt label for row 0 of the outer grid.
            Label pinText = new Label()
            {
                Text = "Enter 4 digit PIN",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#757575"),
            };
            // These attached Grid positions take effect only once the view is added to the outer
            // grid's Children further down.
            Grid.SetColumn(pinText, 0);
            Grid.SetRow(pinText, 0);

            // The outer margins differ per dot, which puts 10 units between each pair of
            // neighbours: 5 to the right of one plus 5 to the left of the next.
            Image imagePin1 = new Image { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(0, 0, 5, 0), Source = "unfilled.png" };
            Image imagePin2 = new Image { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(5, 0, 5, 0), Source = "unfilled.png" };
            Image imagePin3 = new Image { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(5, 0, 5, 0), Source = "unfilled.png" };
            Image imagePin4 = new Image { HorizontalOptions = LayoutOptions.CenterAndExpand, VerticalOptions = LayoutOptions.CenterAndExpand, Margin = new Thickness(5, 0, 0, 0), Source = "unfilled.png" };
            // Row of four dots, placed in row 1 of the outer grid.
            StackLayout PINImages = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children =
                {
                    imagePin1,
                    imagePin2,
                    imagePin3,
                    imagePin4
                }
            };
            Grid.SetColumn(PINImages, 0);
            Grid.SetRow(PINImages, 1);

            // Each digit key is a large label inside a stack cell, and the same Number call is
            // attached to both the cell and the label.
            Label PinText1 = new Label()
            {
                Text = "1",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor= Color.FromHex("#757575")
            };
            StackLayout numberStackLayout1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText1 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        // Command wraps an async lambda as a plain action, so the tap handler
                        // returns before Number and any validation it starts have finished.
                        Command = new Command(async () => {await Number("1"); }) }
                    }
            };
            // Keypad layout: 1–3 fill row 0, 4–6 row 1, 7–9 row 2, 0 sits at column 1 of row 3 and
            // delete at column 2, which leaves column 0 of row 3 empty.
            Grid.SetColumn(numberStackLayout1, 0);
            Grid.SetRow(numberStackLayout1, 0);
            PinText1.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("1"); })
            });
            Label PinText2 = new Label()
            {
                Text = "2",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText2 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                            Command = new Command(async () => {await Number("2"); })
                        }
                    }
            };
            Grid.SetColumn(numberStackLayout2, 1);
            Grid.SetRow(numberStackLayout2, 0);
            PinText2.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("2"); })
            });
            Label PinText3 = new Label()
            {
                Text = "3",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout3 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText3 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("3"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout3, 2);
            Grid.SetRow(numberStackLayout3, 0);
            PinText3.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("3"); })
            });
            Label PinText4 = new Label()
            {
                Text = "4",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout4 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText4 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("4"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout4, 0);
            Grid.SetRow(numberStackLayout4, 1);
            PinText4.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("4"); })
            });
            Label PinText5 = new Label()
            {
                Text = "5",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout5 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText5 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("5"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout5, 1);
            Grid.SetRow(numberStackLayout5, 1);
            PinText5.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("5"); })
            });
            Label PinText6 = new Label()
            {
                Text = "6",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout6 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText6 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("6"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout6, 2);
            Grid.SetRow(numberStackLayout6, 1);
            PinText6.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("6"); })
            });
            Label PinText7 = new Label()
            {
                Text = "7",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout7 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText7 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("7"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout7, 0);
            Grid.SetRow(numberStackLayout7, 2);
            PinText7.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("7"); })
            });
            Label PinText8 = new Label()
            {
                Text = "8",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout8 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText8 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("8"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout8, 1);
            Grid.SetRow(numberStackLayout8, 2);
            PinText8.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("8"); })
            });
            Label PinText9 = new Label()
            {
                Text = "9",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout9 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText9 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("9"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout9, 2);
            Grid.SetRow(numberStackLayout9, 2);
            PinText9.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("9"); })
            });
            Label PinText0 = new Label()
            {
                Text = "0",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };
            StackLayout numberStackLayout0 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { PinText0 },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number("0"); }) }
                    }
            };
            Grid.SetColumn(numberStackLayout0, 1);
            Grid.SetRow(numberStackLayout0, 3);
            PinText0.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number("0"); })
            });
            // The delete key passes an empty string to Number, and the whitespace check there
            // routes it to the branch that removes the last digit.
            Image backImage = new Image { HorizontalOptions = LayoutOptions.CenterAndExpand, Source = "cross.png", VerticalOptions = LayoutOptions.CenterAndExpand };
            StackLayout backStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { backImage },
                GestureRecognizers =
                    {
                        new TapGestureRecognizer {
                        Command = new Command(async () => {await Number(""); }) }
                    }
            };
            Grid.SetColumn(backStackLayout, 2);
            Grid.SetRow(backStackLayout, 3);
            backImage.GestureRecognizers.Add(new TapGestureRecognizer()
            {
                Command = new Command(async () => { await Number(""); })
            });
            // A 3-column by 4-row grid of equal star cells, so every key gets the same share of
            // the keypad area.
            Grid numberGrid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1, GridUnitType.Star) }
                },
                VerticalOptions = LayoutOptions.Fill,
                Children = { numberStackLayout1, numberStackLayout2, numberStackLayout3, numberStackLayout4, numberStackLayout5, numberStackLayout6, numberStackLayout7, numberStackLayout8, numberStackLayout9, numberStackLayout0,backStackLayout }
            };
            Grid.SetColumn(numberGrid, 0);
            // The keypad takes row 3 of the outer grid, its largest row.
            Grid.SetRow(numberGrid, 3);
            // The outer row weights 1.5, 2, 1.5 and 5 add up to 10, so the keypad gets half the
            // height. For 1000 units of height the rows are 150, 200, 150 and 500, and row 2 holds
            // nothing and only spaces the dots from the keypad.
            Grid grid = new Grid
            {
                ColumnDefinitions = {
                    new ColumnDefinition{ Width = new GridLength(1, GridUnitType.Star) },
                },
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                RowDefinitions = {
                    new RowDefinition{ Height = new GridLength(1.5, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(1.5, GridUnitType.Star) },
                    new RowDefinition{ Height = new GridLength(5, GridUnitType.Star) },
                },
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { pinText, PINImages, numberGrid }
            };

            Content = grid;

            // Appends a non-blank digit or removes the last digit on blank input, then updates the
            // one dot whose state changed.
            async Task Number(string input)
            {
                if (!string.IsNullOrWhiteSpace(input))
                {
                    // Once four digits are held, further digit taps are dropped. This also holds
                    // during the one-second delay and the validation, because PINInput is only
                    // reset after a wrong PIN.
                    if (this.PINInput.Length < 4)
                    {
                        this.PINInput += input;
                        // After appending, a length of n fills dot n. For example, "3" then "7"
                        // gives "37", length 2, so imagePin2 turns filled.
                        switch (this.PINInput.Length)
                        {
                            case 1:
                                imagePin1.Source = "filled.png";
                                break;
                            case 2:
                                imagePin2.Source = "filled.png";
                                break;
                            case 3:
                                imagePin3.Source = "filled.png";
                                break;
                            case 4:
                                imagePin4.Source = "filled.png";
                                break;
                        }
                        // The one-second delay lets the fourth filled dot show before validation
                        // may navigate away or show an alert.
                        if (this.PINInput.Length == 4)
                        {
                            await Task.Delay(1000);
                            await ValidatePin(imagePin1, imagePin2, imagePin3, imagePin4);
                        }

                    }
                }
                else
                {
                    // Delete with nothing typed does nothing.
                    if (this.PINInput.Length > 0)
                    {
                        this.PINInput = this.PINInput.Substring(0, this.PINInput.Length - 1);
                        // After removing a digit, a length of n clears dot n+1. For example, "372"
                        // becomes "37", length 2, so imagePin3 goes back to unfilled.
                        switch (this.PINInput.Length)
                        {
                            case 0:
                                imagePin1.Source = "unfilled.png";
                                break;
                            case 1:
                                imagePin2.Source = "unfilled.png";
                                break;
                            case 2:
                                imagePin3.Source = "unfilled.png";
                                break;
                            case 3:
                                imagePin4.Source = "unfilled.png";
                                break;
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Receives the dot images from InitializeUI so it can reset them after a wrong entry.
        /// </summary>
        async Task ValidatePin(Image imagePin1, Image imagePin2, Image imagePin3, Image imagePin4)
        {
            try
            {
                // The PIN's UTF-8 bytes are hashed with SHA-1. BitConverter renders the 20-byte
                // result as upper-case hex pairs joined by dashes, and removing the dashes and
                // lowercasing gives 40 lowercase hex characters. The stored setting must be in
                // exactly that form for the equality check below to succeed.
                var hash = BitConverter.ToString(new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(this.PINInput))).Replace("-", "").ToLower();
                var pincode = Helper.GetSetting("PIN").ToString();
                // With no stored PIN the user is sent to a new Login page as the root. This uses
                // no attempt, and PINInput is left holding four digits.
                if (string.IsNullOrWhiteSpace(pincode))
                {
                    App.Current.MainPage = new NavigationPage(new Login());
                    return;
                }
                // Plain ordinal string comparison of the two hex strings.
                if (hash == pincode)
                {
                    IsPinVerified = true;
                    // When the page was opened for checking rather than login, popping returns to
                    // whatever pushed it, which can then read IsPinVerified.
                    if (!IsUsedToLogin)
                    {
                        await Navigation.PopAsync();
                    }
                    else
                    {
                        App.NavigateToHome();
                    }
                }
                else
                {
                    // The counter is shared across all attempts on this page instance and only
                    // resets when a new VerifyPin is created.
                    LoginAttempts--;
                    if (LoginAttempts < 0)
                    {
                        // Clears every value held through CrossSettings before replacing the main
                        // page with Login, so the user starts over from sign-in.
                        CrossSettings.Current.Clear();
                        App.Current.MainPage = new NavigationPage(new Login());
                    }
                    else
                    {
                        // The alert is awaited, so the dots and PINInput are reset only after the
                        // user dismisses it. Until then PINInput stays at four digits and digit
                        // taps are ignored.
                        await DisplayAlert("Oops!", "Wrong PIN, you can try " + LoginAttempts.ToString() + " times, after that your account will be logged out", "Ok");
                        imagePin1.Source = imagePin2.Source = imagePin3.Source = imagePin4.Source = "unfilled.png";
                        this.PINInput = "";
                    }

                }
            }
            catch (Exception exec)
            {
                // Any exception from hashing, reading the setting or navigating lands here. The
                // input and dots are left as they were, so the user has to use the delete key
                // before new digits are accepted.
                await DisplayAlert("Oops!", "Unable to verify PIN, please try again", "Ok");
            }
        }
    }
}
