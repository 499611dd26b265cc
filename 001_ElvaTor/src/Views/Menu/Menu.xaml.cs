/*
 * Builds the app's slide-out navigation shell entirely in code: a master pane listing menu rows,
 * and a detail pane that is a navigation stack opened on the dashboard. Plain rows push a page
 * onto that detail stack and then close the pane. Three header rows (profile, wallet, orders)
 * instead expand or collapse a group of child rows, keeping a bool flag, a "+"/"-" label and a
 * container field in step. The header tap handlers read the group containers through fields that
 * are assigned later in the constructor; this works because a handler can only run after
 * construction has finished and the menu is on screen. A transparent grid column beside the list
 * closes the pane when tapped, and its width is chosen per platform. A Log Out row replaces the
 * whole main page with a login stack.
 */
using ElvaTor.Common;
using ElvaTor.Views.Account;
using ElvaTor.Views.Account.Referrals;
using ElvaTor.Views.Exchange;
using ElvaTor.Views.Home;
using ElvaTor.Views.Support;
using ElvaTor.Views.Wallet;
using Xamarin.Forms;

namespace ElvaTor.Views.Menu
{
    /// <summary>
    /// A MasterDetailPage whose whole layout is built in its constructor. Beyond the three group
    /// containers and their open flags it keeps no state, so everything a tap needs is either
    /// captured by the handler closures or read from these fields.
    /// </summary>
    public class Menu : MasterDetailPage
    {
        /// <summary>
        /// Container for the profile group's child rows and separators. It is assigned near the end
        /// of the constructor, after the header's toggle handler that uses it has been created, so
        /// it has to be a field: a local declared that late could not be named inside the earlier
        /// lambda.
        /// </summary>
        private StackLayout stackLayoutSubProfile;
        /// <summary>
        /// Wallet group container, with the same late assignment as the profile container; only the
        /// wallet header's toggle shows or hides it.
        /// </summary>
        private StackLayout stackLayoutSubWallet;
        /// <summary>
        /// Orders group container, toggled by the orders header in the same way as the other two.
        /// </summary>
        private StackLayout stackLayoutSubOrder;
        /// <summary>
        /// True while the profile group is expanded. It starts false to match the hidden container
        /// and the "+" marker, and each tap on the profile header flips it.
        /// </summary>
        private bool IsProfile = false;
        /// <summary>
        /// Open flag for the wallet group. It is independent of the other two flags, so several
        /// groups can be expanded at once, and nothing collapses one group when another opens.
        /// </summary>
        private bool IsWallet = false;
        /// <summary>
        /// Open flag for the orders group; only the orders header handler reads or writes it.
        /// </summary>
        private bool IsOrder = false;

        /// <summary>
        /// The optional page is pushed above the dashboard once the menu is built. The stack then
        /// starts as dashboard followed by that page, and Back returns to the dashboard. Passing
        /// null leaves only the dashboard.
        /// </summary>
        public Menu(Page page = null)
        {
            // SplitOnPortrait asks the platform to show master and detail side by side in portrait
            // orientation. Where the pane is not split, it is shown and hidden through
            // IsPresented, which the handlers below set to false after each choice.
            MasterBehavior = MasterBehavior.SplitOnPortrait;
            // Transparent page background; the master ContentPage, the grid and the close area
            // below are transparent as well.
            BackgroundColor = Color.Transparent;

            // The detail pane is a navigation stack rooted at a fresh Dashboard, with its bar
            // colored by hex. Every menu row later pushes onto this stack, reaching it through
            // Application.Current.MainPage, so Detail has to stay a NavigationPage for the casts
            // in those handlers to find it.
            Detail = new NavigationPage(new Dashboard()) { BarBackgroundColor = Color.FromHex("#0583e5") };

            // Shared shape of a top-level row: horizontal, padding 5, a 25-unit-high icon on the
            // left and a bold medium-size label that takes the rest of the width and is truncated
            // at the tail when too long.
            var stackLayoutDashboard = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
                Padding = 5,
                Children =
                    {
                        new Image()
                        {
                            // AspectFit scales the icon to the 25-unit height without cropping or
                            // stretching it.
                            Aspect = Aspect.AspectFit,
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions= LayoutOptions.Center,
                            Source ="dashboard"
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("#383636"),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            Text = "Dashboard",
                            FontAttributes = FontAttributes.Bold
                        }

                    }
            };

            // Dashboard belongs to no group, so its tap navigates straight away. Each tap pushes
            // another Dashboard above whatever detail page is showing; it does not return to the
            // stack's root.
            stackLayoutDashboard.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
               {
                   ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Dashboard());
                   // Hides the master pane so the pushed page is in view. PushAsync is not
                   // awaited, so this line runs while the push is still under way.
                   IsPresented = false;
               })
            });

            // Expand marker for the profile header. The toggle handler switches its text between
            // "+" (collapsed) and "-" (expanded), so it is kept in a local that the handler can
            // capture.
            var Profileplus = new Label
            {
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = "+",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#383636")
            };

            // Same kind of marker for the wallet header, switched only by the wallet toggle.
            var Walletplus = new Label
            {
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = "+",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#383636")
            };

            // Marker for the orders header. All three markers share height, font size and color so
            // the headers line up.
            var Orderplus = new Label
            {
                HeightRequest = 24,
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                Text = "+",
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
                TextColor = Color.FromHex("#383636")
            };

            // Profile header row: icon, a label that expands and so pushes the marker to the right
            // edge, then the marker itself. It gets its toggle handler only after all of its child
            // rows exist, because that handler captures them.
            var stackLayoutProfile = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Spacing = 10,
                Children =
                    {
                        new Image()
                        {
                            Aspect = Aspect.AspectFit,
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions= LayoutOptions.Center,
                            Source ="profile"
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("#383636"),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            Text = "My Profile",
                            FontAttributes = FontAttributes.Bold
                        },
                        Profileplus
                       
                    }
            };

            // First child of the profile group. Like every child row it starts hidden, and it uses
            // padding 10 instead of the header's 5, which sets it in slightly under the header.
            var stackLayoutViewProfile = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="viewprofile"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "View Profile",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Each child handler creates a new page instance, so tapping the same row
                        // twice leaves two copies on the stack. The menu is found through
                        // Application.Current.MainPage cast with as, which gives null when the
                        // main page is not a Menu; these handlers therefore depend on the menu
                        // being the app's main page.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Profile());
                            // Same close-after-push step as the dashboard row. The group stays
                            // expanded, so reopening the pane shows the same rows as before.
                            IsPresented = false;
                        })
                    }
                }
            };

            // Contacts child row. Display order is set by the profile container's Children list
            // further down, not by the order in which these rows are declared; Contacts appears
            // second there.
            var stackLayoutContacts = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="contact"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Contacts",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes a new Contacts page onto the detail stack created at the top of
                        // the constructor.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Contacts());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Login History child row, third in the profile container.
            var stackLayoutLoginHistory = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="loginhistory"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Login History",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes LoginHistory. As in every child row, the menu is reached through
                        // the app's main page rather than through this instance, and the two are
                        // the same object while the menu is the main page.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new LoginHistory());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Settings child row, fourth in the profile container, with the image source
            // "setting".
            var stackLayoutSettings = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="setting"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Settings",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Opens Settings and then closes the pane.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Settings());
                            IsPresented = false;
                        })
                    }
                }
            };

            // KYC child row. Its label names KYC, but its tap opens the BankDetails page.
            var stackLayoutKYC = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="kyc"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "KYC",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Opens BankDetails with the fixed string arguments "0" and "Menu" on
                        // every tap; nothing from the menu's state feeds into them.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new BankDetails("0", "Menu"));
                            IsPresented = false;
                        })
                    }
                }
            };

            // Referrals child row, sixth in the profile group.
            var stackLayoutReferrals = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="referrals"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Referrals",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Opens ReferralsTabPage on the detail stack in the same way as the other
                        // rows.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new ReferralsTabPage());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Change Password row. It is the last child of the profile group and the only one with
            // no separator after it.
            var stackLayoutChangePassword = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="changepassword"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Change Password",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes a ChangePassword page and closes the pane.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new ChangePassword());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Toggle for the profile group. The child rows and Profileplus are locals captured by
            // this lambda, and the container is read from its field. That field is still null at
            // this point, but it is assigned later in the constructor, before any tap can reach
            // the handler.
            stackLayoutProfile.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    // Example: the first tap sees IsProfile false, sets it true, shows "-" and
                    // reveals the container plus seven rows. The next tap sees true and undoes
                    // each change, so the flag, the marker and the visibility always agree.
                    if(!IsProfile)
                    {
                        IsProfile = true;
                        Profileplus.Text = "-";
                        // The container and each row all start hidden. Showing the container alone
                        // would reveal only its separators, so every row's IsVisible has to be set
                        // as well.
                        stackLayoutSubProfile.IsVisible = true;
                        stackLayoutViewProfile.IsVisible = true;
                        stackLayoutLoginHistory.IsVisible = true;
                        stackLayoutSettings.IsVisible = true;
                        stackLayoutKYC.IsVisible = true;
                        stackLayoutReferrals.IsVisible = true;
                        stackLayoutChangePassword.IsVisible = true;
                        stackLayoutContacts.IsVisible = true;

                    }
                    else
                    {
                        // Collapse path. It reverses every change of the expand path on the same
                        // set of views, so a row added to the group must be added to both
                        // branches.
                        IsProfile = false;
                        Profileplus.Text = "+";

                        stackLayoutSubProfile.IsVisible = false;
                        stackLayoutViewProfile.IsVisible = false;
                        stackLayoutLoginHistory.IsVisible = false;
                        stackLayoutSettings.IsVisible = false;
                        stackLayoutKYC.IsVisible = false;
                        stackLayoutReferrals.IsVisible = false;
                        stackLayoutChangePassword.IsVisible = false;
                        stackLayoutContacts.IsVisible = false;
                    }
                })
            });


            // Wallet header row, built like the profile header with its own "+" marker as the last
            // child.
            var stackLayoutWallet = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Spacing = 10,
                Children =
                    {
                        new Image()
                        {
                            Aspect = Aspect.AspectFit,
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions= LayoutOptions.Center,
                            Source ="wallet"
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("#383636"),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            Text = "Wallet",
                            FontAttributes = FontAttributes.Bold
                        },
                        Walletplus
                       
                    }
            };

            // Deposit child row, first in the wallet container.
            var stackLayoutDeposit = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="deposit"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Deposit",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes a Deposit page and closes the pane.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Deposit());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Withdraw child row. It uses the "deposit" icon, as does Bank Transfer below.
            var stackLayoutWithdraw = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="deposit"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Withdraw",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes a Withdraw page onto the detail stack.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Withdraw());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Bank Transfer child row, third in the wallet group.
            var stackLayoutBankTransfer = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="deposit"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Bank Transfer",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Opens CreateBankWithdrawal on the detail stack.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new CreateBankWithdrawal());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Balance child row, fourth in the wallet group.
            var stackLayoutBalance = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="balance"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Balance",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes a Balance page and closes the pane.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Balance());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Transaction child row, last in the wallet group.
            var stackLayoutTransaction = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="transaction"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Transaction",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes a Transactions page and closes the pane.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Transactions());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Wallet toggle. It keeps the same three-part state as the profile toggle, switching
            // five rows plus the container, and it leaves the profile and orders groups unchanged.
            stackLayoutWallet.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    if (!IsWallet)
                    {
                        IsWallet = true;
                        Walletplus.Text = "-";
                        // The container first, then each row, mirroring the profile toggle.
                        // Showing the container without the rows would show only dividers.
                        stackLayoutSubWallet.IsVisible = true;
                        stackLayoutDeposit.IsVisible = true;
                        stackLayoutWithdraw.IsVisible = true;
                        stackLayoutBankTransfer.IsVisible = true;
                        stackLayoutBalance.IsVisible = true;
                        stackLayoutTransaction.IsVisible = true;

                    }
                    else
                    {
                        // Hides the container and all five rows again and puts back the "+"
                        // marker.
                        IsWallet = false;
                        Walletplus.Text = "+";

                        stackLayoutSubWallet.IsVisible = false;
                        stackLayoutDeposit.IsVisible = false;
                        stackLayoutWithdraw.IsVisible = false;
                        stackLayoutBankTransfer.IsVisible = false;
                        stackLayoutBalance.IsVisible = false;
                        stackLayoutTransaction.IsVisible = false;
                    }
                })
            });

            // Orders header row, the third and last expandable group.
            var stackLayoutOrder = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 5,
                Spacing = 10,
                Children =
                    {
                        new Image()
                        {
                            Aspect = Aspect.AspectFit,
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions= LayoutOptions.Center,
                            Source ="orders"
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("#383636"),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            Text = "Orders",
                            FontAttributes = FontAttributes.Bold
                        },
                        Orderplus
                       
                    }
            };

            // View Orders child row; it uses the same "orders" icon as its header.
            var stackLayoutViewOrder = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="orders"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "View Orders",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Pushes an Orders page and closes the pane.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Orders());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Order History child row, second and last in the orders group.
            var stackLayoutOrderHistory = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Horizontal,
                Padding = 10,
                Spacing = 10,
                Children =
                {
                    new Image()
                    {
                        Aspect = Aspect.AspectFit,
                        HeightRequest = 25,
                        HorizontalOptions = LayoutOptions.Start,
                        VerticalOptions= LayoutOptions.Center,
                        Source ="orderhistory"
                    },
                    new Label
                    {
                        TextColor = Color.FromHex("#383636"),
                        FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        VerticalOptions = LayoutOptions.Center,
                        LineBreakMode = LineBreakMode.TailTruncation,
                        Text = "Order History",
                        FontAttributes = FontAttributes.Bold
                    }
                },
                GestureRecognizers =
                {
                    new TapGestureRecognizer
                    {
                        // Opens an Orders page, the same page type that View Orders opens.
                        Command = new Command(() =>
                        {
                            ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new Orders());
                            IsPresented = false;
                        })
                    }
                }
            };

            // Orders toggle. It switches the container and its two rows together with the IsOrder
            // flag and the marker.
            stackLayoutOrder.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() => {
                    // Example: with IsOrder false, one tap leaves IsOrder true, Orderplus showing
                    // "-", and three views visible. A second tap returns all of them to their
                    // starting values.
                    if (!IsOrder)
                    {
                        IsOrder = true;
                        Orderplus.Text = "-";
                        // Shows the container and then both order rows.
                        stackLayoutSubOrder.IsVisible = true;
                        stackLayoutViewOrder.IsVisible = true;
                        stackLayoutOrderHistory.IsVisible = true;

                    }
                    else
                    {
                        // Collapse path for orders, restoring the starting state.
                        IsOrder = false;
                        Orderplus.Text = "+";

                        stackLayoutSubOrder.IsVisible = false;
                        stackLayoutViewOrder.IsVisible = false;
                        stackLayoutOrderHistory.IsVisible = false;
                    }
                })
            });

            // Support row: a direct entry with no group and no marker.
            var stackLayoutSupport = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,
               
                Padding = 5,
                Children =
                    {
                        new Image()
                        {
                            Aspect = Aspect.AspectFit,
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions= LayoutOptions.Center,
                            Source ="support"
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("#383636"),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            Text = "Support",
                            FontAttributes = FontAttributes.Bold
                        }
                       
                    }
            };

            // Tap handler for Support; it opens ChatSupport.
            stackLayoutSupport.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Here the pane is closed before the push, the reverse of the other rows.
                    // PushAsync is not awaited in either case, so both steps start during the same
                    // tap.
                    IsPresented = false;
                    ((Application.Current.MainPage as Menu).Detail as NavigationPage).Navigation.PushAsync(new ChatSupport());

                })
            });

            // Log Out row, the last entry in the list.
            var stackLayoutLogout = new StackLayout()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.End,
                Orientation = StackOrientation.Horizontal,
                Spacing = 10,

                Padding = 5,
                Children =
                    {
                        new Image()
                        {
                            Aspect = Aspect.AspectFit,
                            HeightRequest = 25,
                            HorizontalOptions = LayoutOptions.Start,
                            VerticalOptions= LayoutOptions.Center,
                            Source ="logout"
                        },
                        new Label
                        {
                            TextColor = Color.FromHex("#383636"),
                            FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                            HorizontalOptions = LayoutOptions.StartAndExpand,
                            VerticalOptions = LayoutOptions.Center,
                            LineBreakMode = LineBreakMode.TailTruncation,
                            Text = "Log Out",
                            FontAttributes = FontAttributes.Bold
                        }

                    }
            };

            // Logging out does not push onto the detail stack; it swaps the application's main
            // page.
            stackLayoutLogout.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Calls the shared helper's ClearSettings first, before the pane is closed and
                    // the login page is created.
                    Common.Helper.ClearSettings();
                   
                    // Closes the pane on this menu instance, which is about to stop being the main
                    // page.
                    IsPresented = false;
                    // Replaces the whole main page with a new navigation stack rooted at Login,
                    // created with a null argument. This drops the menu and its detail stack.
                    // Afterwards Application.Current.MainPage is no longer a Menu, so the row
                    // handlers' lookup would no longer find one.
                    Application.Current.MainPage = new NavigationPage(new Views.Account.Login(null));
                })
            });

            // Assigns the profile container field that the toggle handler above already refers to.
            // Rows alternate with one-unit dividers in #383636, and the order of this list is the
            // order in which the rows appear in the pane.
            stackLayoutSubProfile = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 10,
                Children =
                    {
                        new BoxView()
                        {
                            // A one-unit-high BoxView stretched across the full width serves as a
                            // horizontal divider line.
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#383636"),
                            HeightRequest = 1
                        },
                        stackLayoutViewProfile,
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#383636"),
                            HeightRequest = 1
                        },
                        stackLayoutContacts,
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#383636"),
                            HeightRequest = 1
                        },
                        stackLayoutLoginHistory,
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#383636"),
                            HeightRequest = 1
                        },
                        stackLayoutSettings,
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#383636"),
                            HeightRequest = 1
                        },
                        stackLayoutKYC,
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#383636"),
                            HeightRequest = 1
                        },
                        stackLayoutReferrals,
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.FromHex("#383636"),
                            HeightRequest = 1
                        },
                        stackLayoutChangePassword
                    }
            };

            // Wallet container: five child rows separated by dividers, hidden until the wallet
            // header is tapped.
            stackLayoutSubWallet = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 10,
                Children =
                    {
                        new BoxView()
                        {
                            // Wallet and orders dividers are black, while the profile group's
                            // dividers use #383636.
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HeightRequest = 1
                        },
                       stackLayoutDeposit,
                       new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HeightRequest = 1
                        },
                       stackLayoutWithdraw,
                       new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HeightRequest = 1
                        },
                       stackLayoutBankTransfer,
                       new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HeightRequest = 1
                        },
                       stackLayoutBalance,
                       new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HeightRequest = 1
                        },
                       stackLayoutTransaction
                    }
            };

            // Orders container holding the two order rows, hidden until the orders header is
            // tapped.
            stackLayoutSubOrder = new StackLayout()
            {
                IsVisible = false,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Orientation = StackOrientation.Vertical,
                BackgroundColor = Color.White,
                Spacing = 10,
                Children =
                    {
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HeightRequest = 1
                        },
                        stackLayoutViewOrder,
                        new BoxView()
                        {
                            HorizontalOptions = LayoutOptions.FillAndExpand,
                            VerticalOptions = LayoutOptions.Fill,
                            BackgroundColor = Color.Black,
                            HeightRequest = 1
                        },
                        stackLayoutOrderHistory
                    }
            };

            // The whole menu is one vertical list inside a ScrollView, so expanded groups that
            // grow past the pane's height can be scrolled. Each group's container sits directly
            // under its header, so expanding a group pushes the entries below it further down.
            var scrollView = new ScrollView()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Content = new StackLayout()
                {
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill,
                    Orientation = StackOrientation.Vertical,
                    BackgroundColor = Color.White,
                    Spacing = 10,
                    Padding = 10,
                    Children =
                        {
                            new Image()
                            {
                                // Logo at the top, centered, with a 20-unit margin on every side.
                                Aspect = Aspect.AspectFit,
                                HorizontalOptions = LayoutOptions.CenterAndExpand,
                                VerticalOptions= LayoutOptions.Fill,
                                Source ="logo",
                                Margin= 20
                            },
                            stackLayoutDashboard,
                            new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.Black,
                                HeightRequest = 1
                            },
                            stackLayoutProfile,
                            stackLayoutSubProfile,
                            new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.Black,
                                HeightRequest = 1
                            },
                            stackLayoutWallet,
                            stackLayoutSubWallet,
                            new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.Black,
                                HeightRequest = 1
                            },
                            stackLayoutOrder,
                            stackLayoutSubOrder,
                            new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.Black,
                                HeightRequest = 1
                            },
                            stackLayoutSupport,
                            new BoxView()
                            {
                                HorizontalOptions = LayoutOptions.FillAndExpand,
                                VerticalOptions = LayoutOptions.Fill,
                                BackgroundColor = Color.FromHex("#383636"),
                                HeightRequest = 1
                            },
                            stackLayoutLogout
                        }
                }
            };
            // Grid row and column are attached properties stored on the view itself, so they can
            // be set before the view is added to the grid.
            Grid.SetRow(scrollView, 0);
            Grid.SetColumn(scrollView, 0);

            // Transparent filler for the grid's second column. It draws nothing and exists only to
            // take taps beside the menu list.
            var stackLayoutClose = new StackLayout
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand
            };
            // Tapping the filler closes the pane without navigating anywhere.
            stackLayoutClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(() =>
                {
                    // Only hides the master pane; the detail stack and the expanded groups are
                    // left as they are.
                    IsPresented = false;
                })
            });
            // Placed in column 1, next to the scroll view in column 0, both in the single row.
            Grid.SetRow(stackLayoutClose, 0);
            Grid.SetColumn(stackLayoutClose, 1);

            // Zero row and column spacing keeps the list and the filler touching, with no gap
            // between them that has no tap handler.
            var grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                RowSpacing = 0,
                ColumnSpacing = 0,
                Children =
                {
                    scrollView,
                    stackLayoutClose
                }
            };

            // Column and row definitions depend on the runtime platform, and only the column star
            // ratios differ between the branches.
            if (Device.RuntimePlatform == Device.Android)
            {
                // On Android the list takes three of four star shares and the filler takes one. In
                // a 400-unit-wide pane that gives 300 units to the list and 100 to the
                // tap-to-close strip.
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                };
                // One star row, so both columns span the full height of the pane.
                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };
            }
            else if (Device.RuntimePlatform == Device.iOS)
            {
                // On iOS the second column gets 0 star shares, so the filler has no width and
                // cannot be tapped, and the list fills the pane.
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0, GridUnitType.Star) }
                };
                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };
            }
            else
            {
                // Every other platform defines a single column, for the list.
                grid.ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) }
                };
                grid.RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }
                };
            }

            // MasterDetailPage needs a Title on the master page. The grid becomes the master
            // page's content.
            Master = new ContentPage
            {
                Title = "Menu",
                BackgroundColor = Color.Transparent,
                Content = grid
            };

            // Pushes the caller's page last, after Detail exists, so it lands on top of the
            // dashboard. The push is not awaited.
            if (page != null)
            {
                ((NavigationPage)Detail).Navigation.PushAsync(page);
            }
            
        }
    }
}
