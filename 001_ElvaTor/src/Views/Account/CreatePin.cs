/*
 * Builds a PIN-creation page with a keypad and four indicator dots, and asks for a 4-digit PIN
 * twice before storing it. Each keypad tap calls Number, which appends or removes a digit in
 * PINInput and updates the dot images. The Next/Save button calls ButtonContinue_Clicked, which
 * uses PinEntered to tell the first entry from the confirmation. When the two entries match, a
 * lowercase hex SHA-1 hash of the PIN is stored under the setting key "PIN", IsPinCreated becomes
 * true and the modal page is popped. The handlers share PINInput, PIN, PinEntered and the label,
 * button and image controls.
 */
using System;
using Xamarin.Forms;
using Acr.UserDialogs;
using System.Security.Cryptography;
using System.Text;

namespace ElvaTor.Views.Account
{
    public class CreatePin : ContentPage
    {
        /// <summary>
        /// Prompt text that changes between "Enter 4 digit PIN" and "Confirm new PIN" as the page
        /// moves between phases.
        /// </summary>
        Label labelCreatePin;
        Button buttonContinue;
        /// <summary>
        /// Dot k shows filled.png exactly when PINInput holds at least k digits. Number keeps this
        /// one step at a time, and every reset of PINInput also sets all four dots back to
        /// unfilled.png.
        /// </summary>
        Image imagePin1, imagePin2, imagePin3, imagePin4;
        /// <summary>
        /// PINInput holds the digits typed so far, at most four, because Number refuses a fifth.
        /// PIN holds the first entry during the confirmation phase and is empty otherwise.
        /// </summary>
        string PINInput = "", PIN = "";
        /// <summary>
        /// Public flag that is set only after the hash has been passed to the settings helper.
        /// Nothing on this page ever clears it.
        /// </summary>
        public bool IsPinCreated = false;
        /// <summary>
        /// False while the first PIN is typed and true while it is being confirmed.
        /// ButtonContinue_Clicked is the only place that changes it.
        /// </summary>
        bool PinEntered = false;

        /// <summary>
        /// Only builds the controls; all input state comes from the field initializers above.
        /// </summary>
        public CreatePin()
        {
            InitializeUI();
        }

        /// <summary>
        /// Builds the whole page in code. An outer one-column grid has rows weighted 1.5:2:1.5:5,
        /// so the prompt gets 15% of the height, the dots 20%, the button 15% and the keypad 50%.
        /// </summary>
        private void InitializeUI()
        {
            this.Title = "Create PIN";
            this.BackgroundColor = Color.FromHex("#FBFBFB");

            labelCreatePin = new Label
            {
                Text = "Enter 4 digit PIN",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            // These attached Grid properties only take effect once the label is added to the outer
            // grid at the end of this method.
            Grid.SetColumn(labelCreatePin, 0);
            Grid.SetRow(labelCreatePin, 0);

            // The dot margins are 0 on the outer edges and 5 on the inner ones, so neighbouring
            // dots end up 10 units apart.
            imagePin1 = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(0, 0, 5, 0),
                Source = "unfilled.png"
            };

            imagePin2 = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5, 0, 5, 0),
                Source = "unfilled.png"
            };

            imagePin3 = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5, 0, 5, 0),
                Source = "unfilled.png"
            };

            imagePin4 = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Margin = new Thickness(5, 0, 0, 0),
                Source = "unfilled.png"
            };

            // Horizontal row of the four dots, placed in row 1 of the outer grid.
            StackLayout stackPin = new StackLayout
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal,
                Children = { imagePin1, imagePin2, imagePin3, imagePin4 }
            };

            Grid.SetColumn(stackPin, 0);
            Grid.SetRow(stackPin, 1);

            buttonContinue = new Button
            {
                Text = "Next",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                TextColor = Color.White,
                BackgroundColor = Color.FromHex("#0583e5")
            };

            Grid.SetColumn(buttonContinue, 0);
            Grid.SetRow(buttonContinue, 2);

            // The button's meaning depends on PinEntered: it reads "Next" in the first phase and
            // "Save" in the confirmation phase.
            buttonContinue.Clicked += ButtonContinue_Clicked;

            Label label1 = new Label
            {
                Text = "1",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            // Each digit cell is a stack wrapping a label. Both the stack and the label get a
            // recognizer that sends the same digit, so a tap on the text or on the space around it
            // enters that digit.
            StackLayout stack1 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label1 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // The lambda passes a fixed string literal, so every cell always sends its
                        // own digit no matter when it is tapped.
                        Command = new Command(() => Number("1"))
                    }
                }
            };

            // Digits 1–9 fill rows 0–2 from left to right. Digit d goes to column (d−1)%3 and row
            // (d−1)/3; for example 8 gives column 7%3=1 and row 7/3=2, which matches stack8 below.
            Grid.SetColumn(stack1, 0);
            Grid.SetRow(stack1, 0);

            label1.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("1"))
            });

            Label label2 = new Label
            {
                Text = "2",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack2 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label2 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("2"))
                    }
                }
            };

            Grid.SetColumn(stack2, 1);
            Grid.SetRow(stack2, 0);

            label2.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("2"))
            });

            Label label3 = new Label
            {
                Text = "3",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack3 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label3 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("3"))
                    }
                }
            };

            Grid.SetColumn(stack3, 2);
            Grid.SetRow(stack3, 0);

            // Digit 3 sits in column 2, row 0, and closes the first keypad row.
            label3.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("3"))
            });

            Label label4 = new Label
            {
                Text = "4",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack4 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label4 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("4"))
                    }
                }
            };

            // Digit 4 sits in column 0, row 1, and starts the second keypad row.
            Grid.SetColumn(stack4, 0);
            Grid.SetRow(stack4, 1);

            label4.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("4"))
            });

            Label label5 = new Label
            {
                Text = "5",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack5 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label5 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("5"))
                    }
                }
            };

            Grid.SetColumn(stack5, 1);
            Grid.SetRow(stack5, 1);

            label5.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("5"))
            });

            Label label6 = new Label
            {
                Text = "6",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack6 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label6 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("6"))
                    }
                }
            };

            Grid.SetColumn(stack6, 2);
            Grid.SetRow(stack6, 1);

            label6.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("6"))
            });

            Label label7 = new Label
            {
                Text = "7",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack7 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label7 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("7"))
                    }
                }
            };

            // Digit 7 sits in column 0, row 2, and starts the third keypad row.
            Grid.SetColumn(stack7, 0);
            Grid.SetRow(stack7, 2);

            label7.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("7"))
            });

            Label label8 = new Label
            {
                Text = "8",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack8 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label8 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("8"))
                    }
                }
            };

            Grid.SetColumn(stack8, 1);
            Grid.SetRow(stack8, 2);

            label8.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("8"))
            });

            Label label9 = new Label
            {
                Text = "9",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack9 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label9 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("9"))
                    }
                }
            };

            Grid.SetColumn(stack9, 2);
            Grid.SetRow(stack9, 2);

            label9.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("9"))
            });

            Label label0 = new Label
            {
                Text = "0",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#757575")
            };

            StackLayout stack0 = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { label0 },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        Command = new Command(() => Number("0"))
                    }
                }
            };

            // Zero takes the middle cell of the bottom row. The bottom-left cell (column 0, row 3)
            // has no child and stays blank.
            Grid.SetColumn(stack0, 1);
            Grid.SetRow(stack0, 3);

            label0.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number("0"))
            });

            // The cross image works as a backspace key. It sends no digit, only an empty string.
            Image backspace = new Image
            {
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Source = "cross.png"
            };

            StackLayout stack = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children = { backspace },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Number treats a null, empty or whitespace argument as a delete, so this
                        // empty string removes the last digit instead of appending one.
                        Command = new Command(() => Number(""))
                    }
                }
            };

            Grid.SetColumn(stack, 2);
            Grid.SetRow(stack, 3);

            backspace.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => Number(""))
            });

            // Keypad grid of 3 equal columns by 4 equal rows. Each child takes the cell set by its
            // Grid.SetColumn/SetRow calls above; without those calls every child would stack in
            // cell (0,0).
            Grid gridInput = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Children = { stack1, stack2, stack3, stack4, stack5, stack6, stack7, stack8, stack9, stack0, stack }
            };

            // The keypad takes row 3 of the outer grid, the row weighted 5.
            Grid.SetColumn(gridInput, 0);
            Grid.SetRow(gridInput, 3);

            // Outer layout. The children are listed in row order 0–3, matching the SetRow calls
            // made for each of them.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 5,
                RowDefinitions = {
                    new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(2, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(1.5, GridUnitType.Star) },
                    new RowDefinition { Height = new GridLength(5, GridUnitType.Star) }
                },
                ColumnDefinitions = {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                },
                Children = { labelCreatePin, stackPin, buttonContinue, gridInput }
            };

            Content = grid;
        }

        /// <summary>
        /// Runs in two phases chosen by PinEntered. The first phase stores the typed digits in PIN
        /// and clears the input. The second compares the new input with PIN and either saves a hash
        /// or restarts from the first phase. It is an async void event handler, so the try/catch
        /// around the awaits is the only place its exceptions are handled.
        /// </summary>
        private async void ButtonContinue_Clicked(object sender, EventArgs e)
        {
            try
            {
                // First phase: the digits just typed become the PIN that must be confirmed.
                if (!PinEntered)
                {
                    // PINInput is never longer than 4, so this check only lets exactly four digits
                    // through. For example, "123" shows the alert and changes no state.
                    if (PINInput.Length < 4)
                    {
                        await DisplayAlert("Oops!", "Please enter complete PIN", "Ok");
                        return;
                    }

                    // PIN must be copied before PINInput is cleared, or the first entry would be
                    // lost.
                    PinEntered = true;

                    PIN = PINInput;
                    PINInput = "";

                    labelCreatePin.Text = "Confirm new PIN";
                    buttonContinue.Text = "Save";

                    // The chained assignment sets all four dots to unfilled.png, matching the
                    // now-empty PINInput so that Number's one-step updates start from a consistent
                    // state.
                    imagePin4.Source = imagePin3.Source = imagePin2.Source = imagePin1.Source = "unfilled.png";
                }
                else
                {
                    // Confirmation phase: the same completeness check applies to the second entry.
                    if (PINInput.Length < 4)
                    {
                        await DisplayAlert("Oops!", "Please enter complete PIN", "Ok");
                        return;
                    }

                    // A mismatch throws away both entries and returns to the first phase. For
                    // example, "1234" then "1243" leaves PIN and PINInput empty, PinEntered false
                    // and the button reading "Next".
                    if (PIN != PINInput)
                    {
                        await DisplayAlert("Oops!", "Confirmed PIN is not same as the input PIN, please try again", "Ok");

                        // The dots, label and button text are reset together so the page looks
                        // exactly as it did when first opened.
                        imagePin4.Source = imagePin3.Source = imagePin2.Source = imagePin1.Source = "unfilled.png";

                        labelCreatePin.Text = "Enter 4 digit PIN";
                        buttonContinue.Text = "Next";

                        PIN = PINInput = "";
                        PinEntered = false;
                        return;
                    }

                    // Hashes the UTF-8 bytes of the four digits with SHA-1, which gives 20 bytes.
                    // BitConverter.ToString renders these as 20 upper-case hex pairs joined by
                    // dashes; removing the dashes and lowercasing leaves a 40-character lowercase
                    // hex string. Only this string is passed on, never the digits themselves.
                    var PINHash = BitConverter.ToString(new SHA1Managed().ComputeHash(Encoding.UTF8.GetBytes(PIN))).Replace("-", "").ToLower();

                    // The hash is handed to Common.Helper.SetSetting under the key "PIN". If that
                    // call throws, the catch below runs and IsPinCreated stays false.
                    Common.Helper.SetSetting("PIN", PINHash);

                    // Set before the toast and the pop, so it is already true if either of those
                    // later calls throws.
                    IsPinCreated = true;

                    // A short non-blocking message from Acr.UserDialogs. The handler does not wait
                    // for it before popping the page.
                    UserDialogs.Instance.Toast("PIN has been created!");

                    // Closes the page with PopModalAsync, which expects this page to have been
                    // pushed as a modal. If the pop throws, the catch still shows the failure
                    // alert even though the hash was already passed on.
                    await Navigation.PopModalAsync();
                }
            }
            catch (Exception)
            {
                // Any exception from either phase ends up here. The fields keep the values they
                // had when the exception was thrown, and the user can tap the button again.
                await DisplayAlert("Oops!", "Unable to create PIN, please try again", "Ok");
            }
        }

        /// <summary>
        /// Updates PINInput from one keypad tap and changes only the dot that matches the new
        /// length. For example, with "12", tapping 3 gives "123" and fills dot 3; a backspace then
        /// gives "12" again and empties dot 3.
        /// </summary>
        private void Number(string input)
        {
            if (!string.IsNullOrWhiteSpace(input))
            {
                // A fifth digit is ignored, which keeps PINInput at four characters or fewer.
                if (PINInput.Length >= 4)
                    return;

                PINInput += input;

                // Only the dot for the new length is set, because the earlier dots were filled on
                // earlier taps. The length checks exclude each other, so exactly one of them
                // matches.
                if (PINInput.Length == 1)
                    imagePin1.Source = "filled.png";

                if (PINInput.Length == 2)
                    imagePin2.Source = "filled.png";

                if (PINInput.Length == 3)
                    imagePin3.Source = "filled.png";

                if (PINInput.Length == 4)
                    imagePin4.Source = "filled.png";
            }
            else
            {
                // A backspace on an empty input does nothing, which also keeps Substring from
                // being called with a length of −1.
                if (PINInput.Length > 0)
                {
                    PINInput = PINInput.Substring(0, PINInput.Length - 1);

                    // After a removal that leaves length k, dot k+1 is the one that just became
                    // empty. For example, going from 1 digit to 0 clears dot 1.
                    if (PINInput.Length == 0)
                        imagePin1.Source = "unfilled.png";

                    if (PINInput.Length == 1)
                        imagePin2.Source = "unfilled.png";

                    if (PINInput.Length == 2)
                        imagePin3.Source = "unfilled.png";

                    if (PINInput.Length == 3)
                        imagePin4.Source = "unfilled.png";
                }
            }
        }
    }
}
