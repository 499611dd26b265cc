/*
 * Shows a popup page, built wholly in code, where the user edits a GetOrdersOptions filter for an
 * order list. The constructor stores the options, builds the layout, then starts BindPicker.
 * BindPicker fills the fixed picker lists and selects entries that match the options, then loads
 * coins from a remote client for the target and reference pickers. Save copies every picker choice
 * back into OrdersOptions, sets OptionsModified and closes the popup. Reset swaps in a default
 * options object and reselects the pickers. The caller reads OrdersOptions and OptionsModified
 * once the popup is gone.
 */
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Collections.ObjectModel;
using System.Linq;
using ElvaTor.OrdersApi;

namespace ElvaTor.Views.Exchange
{
    /// <summary>
    /// The popup keeps no separate copy of the filter: pickers are loaded from OrdersOptions and
    /// written back into it only when Save is pressed.
    /// </summary>
    public class PopupOrdersFilter : PopupPage
    {
        #region collections
        /// <summary>
        /// Starts empty and is replaced by the loaded coin list, with an "All" entry at index 0.
        /// Index i here matches index i in the target and reference pickers, which is how Save maps
        /// a selection back to a coin.
        /// </summary>
        ObservableCollection<CryptoCoin> TypeOfCoins = new ObservableCollection<CryptoCoin>();
        #endregion

        #region UI controls

        Picker PickerOrderType;
        Picker PickerOrderSide;
        Picker PickerOrderStatus;
        Picker PickerOrderTarget;
        Picker PickerOrderReference;
        Picker PickerSortByCoin;
        Picker PickerSortByPrice;
        Picker PickerSortByOrderDate;

        #endregion

        #region public variables
        /// <summary>
        /// Save mutates this object in place, so a caller that passed its own instance sees the
        /// changes. After Reset it is a new instance, so callers should read this property rather
        /// than keep the object they passed in.
        /// </summary>
        public GetOrdersOptions OrdersOptions { get; set; }
        /// <summary>
        /// Set only by the Save handler, so a caller can tell a saved filter from a popup closed
        /// with the ✘ label.
        /// </summary>
        public bool OptionsModified;
        #endregion

        #region constructor
        /// <summary>
        /// ordersOptions must not be null, since UpdateFilterOptionsInUI reads its fields during
        /// BindPicker.
        /// </summary>
        public PopupOrdersFilter(GetOrdersOptions ordersOptions)
        {
            OrdersOptions = ordersOptions;
            InitializeUi();
            // BindPicker is not awaited, so the constructor returns before the coins arrive. The
            // fixed pickers are set up synchronously before the first await; the target and
            // reference pickers stay empty until the remote call completes.
            BindPicker();
        }
        #endregion

        #region UI Initialisation logic
        /// <summary>
        /// Lays out a two-column grid: a header row with the title and close mark, a thin divider,
        /// a scrolling stack of label and picker pairs spanning both columns, and a bottom row with
        /// Save and Reset side by side.
        /// </summary>
        void InitializeUi()
        {
            Label labelFilter = new Label
            {
                Text = "Filter",
                HorizontalOptions = LayoutOptions.Start,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(10, 0, 0, 0)
            };
            Grid.SetColumn(labelFilter, 0);
            Grid.SetRow(labelFilter, 0);

            Label labelClose = new Label
            {
                Text = "✘",
                Margin = new Thickness(0, 0, 10, 0),
                HorizontalOptions = LayoutOptions.End,
                VerticalOptions = LayoutOptions.Center,
                FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label)),
            };

            // Closing by tap pops the popup without touching OrdersOptions or OptionsModified, so
            // any picker changes are thrown away.
            labelClose.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    await Navigation.PopPopupAsync(true);
                })
            });
            Grid.SetRow(labelClose, 0);
            Grid.SetColumn(labelClose, 1);

            // Spans both columns so the divider runs under the title and the close mark. Its 0.4
            // height is sized by the absolute 0.1 row, which is smaller.
            BoxView boxView1 = new BoxView
            {
                Color = Color.FromHex("#707070"),
                HeightRequest = 0.4,
                Margin = 0,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetRow(boxView1, 1);
            Grid.SetColumn(boxView1, 0);
            Grid.SetColumnSpan(boxView1, 2);

            Label labelType = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Order Type",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            PickerOrderType = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            Label labelSide = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Order Side",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            PickerOrderSide = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            Label labelStatus = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Status",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            PickerOrderStatus = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            Label labelTarget = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Target",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            PickerOrderTarget = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            Label labelReference = new Label()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Text = "Reference",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            PickerOrderReference = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            Label labelSortByCoin = new Label
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                Text = "Sort by coin"
            };

            PickerSortByCoin = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            Label labelSortByPrice = new Label
            {
                Text = "Sort by price",
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };

            PickerSortByPrice = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            Label labelSortByOrderDate = new Label
            {
                Text = "Sort by order",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            PickerSortByOrderDate = new Picker()
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(0, 0, 0, 10),
            };

            StackLayout stackLayout = new StackLayout
            {
                Spacing = 0,
                Padding = new Thickness(10,10,10,0),
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                {
                    labelType,
                    PickerOrderType,
                    labelSide,
                    PickerOrderSide,
                    labelStatus,
                    PickerOrderStatus,
                    labelTarget,
                    PickerOrderTarget,
                    labelReference,
                    PickerOrderReference,
                    labelSortByCoin,
                    PickerSortByCoin,
                    labelSortByPrice,
                    PickerSortByPrice,
                    labelSortByOrderDate,
                    PickerSortByOrderDate,
                }
            };


            // Column 0 of row 3, paired with Reset in column 1. The asymmetric margins keep outer
            // padding on the left here and on the right for Reset.
            Button ButtonApplyFilter = new Button()
            {
                Text = "Save Changes",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.FromHex("#0583e5"),
                TextColor = Color.FromHex("#FFFFFF"),
                BorderColor = Color.FromHex("#0583e5"),
                Margin = new Thickness(10, 0, 0, 10)
            };
            ButtonApplyFilter.Clicked += ButtonApplyFilter_Clicked;
            Grid.SetRow(ButtonApplyFilter, 3);
            Grid.SetColumn(ButtonApplyFilter, 0);

            Button ButtonResetFilter = new Button()
            {
                Text = "Reset",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.White,
                TextColor = Color.Black,
                BorderColor = Color.Black,
                Margin = new Thickness(0, 0, 10, 10)
            };
            ButtonResetFilter.Clicked += ButtonResetFilter_Clicked;
            Grid.SetRow(ButtonResetFilter, 3);
            Grid.SetColumn(ButtonResetFilter, 1);

            ScrollView scrollView = new ScrollView
            {
                Content = stackLayout
            };
            Grid.SetRow(scrollView, 2);
            Grid.SetColumn(scrollView, 0);
            Grid.SetColumnSpan(scrollView, 2);
            // The Thickness(horizontal, vertical) margin insets the card by 10% of screen width on
            // left and right and 10% of height on top and bottom. Star rows share what is left
            // after the absolute row by weight 0.8 : 7.6 : 1.5. Out of 9.9 parts, the header gets
            // about 8%, the picker area about 77% and the buttons about 15%.
            Grid grid = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Margin = new Thickness(App.ScreenWidth * 0.1, App.ScreenHeight * 0.1),
                BackgroundColor = Color.FromHex("#FBFBFB"),
                Children =
                {
                    labelFilter,
                    labelClose,
                    boxView1,
                    scrollView,
                    ButtonApplyFilter,
                    ButtonResetFilter, 
                },
                ColumnDefinitions = new ColumnDefinitionCollection
                {
                    new ColumnDefinition{ Width = new GridLength(5, GridUnitType.Star)},
                    new ColumnDefinition{ Width = new GridLength(5, GridUnitType.Star)},
                },
                RowDefinitions = new RowDefinitionCollection
                {
                    new RowDefinition{ Height = new GridLength(0.8, GridUnitType.Star)  },
                    new RowDefinition{ Height = new GridLength(0.1, GridUnitType.Absolute) },
                    new RowDefinition{ Height = new GridLength(7.6, GridUnitType.Star)  },
                    new RowDefinition{ Height = new GridLength(1.5, GridUnitType.Star)  }
                }

            };

            Content = grid;
        }
        #endregion

        #region private methods
        /// <summary>
        /// The lists are assigned before UpdateFilterOptionsInUI, because it finds selections by
        /// index or by matching strings in Items. The coin pickers depend on the remote load and
        /// are only selected after it succeeds.
        /// </summary>
        async System.Threading.Tasks.Task BindPicker()
        {
            // The strings here must match the literals in UpdateFilterOptionsInUI and
            // ButtonApplyFilter_Clicked exactly. Any text changed in one place has to change in
            // all three.
            PickerOrderType.ItemsSource = new List<string>() { "All", "Limit", "Market", "StopLimit" };
            PickerOrderSide.ItemsSource = new List<string>() { "All", "Buy", "Sell" };
            // Status and order-date sort have no "All" or "Select" entry, so they always produce a
            // value and are never switched off.
            PickerOrderStatus.ItemsSource = new List<string>() { "Open", "Closed", "Cancelled" };
            PickerSortByCoin.ItemsSource = new List<string>() { "Select", "Ascending", "Descending" };
            PickerSortByOrderDate.ItemsSource = new List<string>() { "Ascending", "Descending" };
            PickerSortByPrice.ItemsSource = new List<string>() { "Select", "Ascending", "Descending" };
            UpdateFilterOptionsInUI();

            // Any exception from the client is swallowed and leaves data null, so a failed call
            // and an empty result lead to the same toast.
            ObservableCollection<CryptoCoin> data = null;
            try
            {
                data = await Common.Clients.GetCoinsClient().GetCryptoCoinsAsync("YOUR_ACCESS_TOKEN");
            }
            catch (Exception)
            {
            }
            // On failure the coin pickers keep no items, and their SelectedIndex stays -1. The <=
            // 0 checks in Save then turn off both currency filters.
            if(data == null || data.Count <= 0)
            {
                Acr.UserDialogs.UserDialogs.Instance.Toast("Unable to load filter options, please try again");
            }
            else
            {
                TypeOfCoins = data;
                // Inserting "All" at 0 shifts each loaded coin up by one, matching the picker's
                // first "no filter" entry. For example, with two coins loaded, picker index 2 maps
                // to TypeOfCoins[2], the second coin. The placeholder's CoinType is left at its
                // default and is never read, because Save treats index 0 as off.
                TypeOfCoins.Insert(0, new CryptoCoin { CoinName = "All" });
                PickerOrderReference.ItemsSource = TypeOfCoins;
                // Labels come from each coin's CoinName. The currency matching in UpdateCurrencyUI
                // compares against these names.
                PickerOrderReference.ItemDisplayBinding = new Binding("CoinName");
                PickerOrderTarget.ItemsSource = TypeOfCoins;
                PickerOrderTarget.ItemDisplayBinding = new Binding("CoinName");

                // Runs only after the items exist; selecting earlier would find no matching entry.
                UpdateCurrencyUI();
            }
        }

        /// <summary>
        /// Turns OrdersOptions into picker selections. When a filter's Apply flag is false, index 0
        /// ("All" or "Select") is picked. Otherwise the enum is mapped to its list text and
        /// searched for.
        /// </summary>
        void UpdateFilterOptionsInUI()
        {
            // An ApplyOrderSide of true with a side other than Buy or Sell still maps to "All",
            // index 0.
            if (!OrdersOptions.ApplyOrderSide)
                PickerOrderSide.SelectedIndex = 0;
            else
            {
                string orderSide;
                switch (OrdersOptions.OrderSide)
                {
                    case OrderSide.Buy:
                        orderSide = "Buy";
                        break;
                    case OrderSide.Sell:
                        orderSide = "Sell";
                        break;
                    default:
                        orderSide = "All";
                        break;
                }
                // If no item matches, the loop ends without a break and the picker keeps its
                // current selection.
                for (int i = 0; i < PickerOrderSide.Items.Count; i++)
                {
                    if (PickerOrderSide.Items[i] == orderSide)
                    {
                        PickerOrderSide.SelectedIndex = i;
                        break;
                    }
                }
            }

            // Same scheme as order side. An unknown TypeOfOrder falls back to "All", so the filter
            // shows as off even though the Apply flag is set.
            if(!OrdersOptions.ApplyOrderType)
                PickerOrderType.SelectedIndex = 0;
            else
            {
                string orderType;
                switch (OrdersOptions.TypeOfOrder)
                {
                    case OrderType.Limit:
                        orderType = "Limit";
                        break;
                    case OrderType.Market:
                        orderType = "Market";
                        break;
                    case OrderType.StopLimit:
                        orderType = "StopLimit";
                        break;
                    default:
                        orderType = "All";
                        break;
                }

                for (int i = 0; i < PickerOrderType.Items.Count; i++)
                {
                    if (PickerOrderType.Items[i] == orderType)
                    {
                        PickerOrderType.SelectedIndex = i;
                        break;
                    }
                }
            }

            // Status has no Apply flag and no "All" entry; an unrecognised value shows as "Open".
            string orderStatus;
            switch (OrdersOptions.StatusOfOrder)
            {
                case OrderStatus.Open:
                    orderStatus = "Open";
                    break;
                case OrderStatus.Closed:
                    orderStatus = "Closed";
                    break;
                case OrderStatus.Cancelled:
                    orderStatus = "Cancelled";
                    break;
                default:
                    orderStatus = "Open";
                    break;
            }

            for (int i = 0; i < PickerOrderStatus.Items.Count; i++)
            {
                if (PickerOrderStatus.Items[i] == orderStatus)
                {
                    PickerOrderStatus.SelectedIndex = i;
                    break;
                }
            }

            // Index 0 is "Select", meaning no coin sort. Indexes 1 and 2 follow the ascending
            // flag.
            if (!OrdersOptions.ApplySortByCoins)
                PickerSortByCoin.SelectedIndex = 0;
            else
            {
                if (OrdersOptions.SortByCoinsAscending)
                    PickerSortByCoin.SelectedIndex = 1;
                else
                    PickerSortByCoin.SelectedIndex = 2;
            }

            // The order-date list has no "Select" entry, so index 0 is ascending and 1 is
            // descending, one less than the other sort pickers.
            if (OrdersOptions.SortByOrderedOnAscending)
                PickerSortByOrderDate.SelectedIndex = 0;
            else
                PickerSortByOrderDate.SelectedIndex = 1;

            if(!OrdersOptions.ApplySortByPrice)
                PickerSortByPrice.SelectedIndex = 0;
            else
            {
                if (OrdersOptions.SortByPriceAscending)
                    PickerSortByPrice.SelectedIndex = 1;
                else
                    PickerSortByPrice.SelectedIndex = 2;
            }
        }

        /// <summary>
        /// Needs the coin items loaded first, so it is called only after a successful load and from
        /// Reset. Names are matched against the items; an unmatched name leaves the selection as it
        /// was.
        /// </summary>
        void UpdateCurrencyUI()
        {
            if (!OrdersOptions.ApplyReferenceCurrency)
                PickerOrderReference.SelectedIndex = 0;
            else
            {
                string currency;
                // Only two coin types have names here; any other value maps to "Bitkin", which can
                // select a coin other than the stored one.
                switch (OrdersOptions.ReferenceCurrency)
                {
                    case CoinType.Bitkin:
                        currency = "Bitkin";
                        break;
                    case CoinType.Bitcoin:
                        currency = "Bitcoin";
                        break;
                    default:
                        currency = "Bitkin";
                        break;
                }
                for (int i = 0; i < PickerOrderReference.Items.Count; i++)
                {
                    if (PickerOrderReference.Items[i] == currency)
                    {
                        PickerOrderReference.SelectedIndex = i;
                        break;
                    }
                }
            }
                

            // Same handling as the reference currency, against the target picker, which shares the
            // same TypeOfCoins list.
            if (!OrdersOptions.ApplyTargetCurrency)
                PickerOrderTarget.SelectedIndex = 0;
            else
            {
                string currency;
                switch (OrdersOptions.TargetCurrency)
                {
                    case CoinType.Bitkin:
                        currency = "Bitkin";
                        break;
                    case CoinType.Bitcoin:
                        currency = "Bitcoin";
                        break;
                    default:
                        currency = "Bitkin";
                        break;
                }
                for (int i = 0; i < PickerOrderTarget.Items.Count; i++)
                {
                    if (PickerOrderTarget.Items[i] == currency)
                    {
                        PickerOrderTarget.SelectedIndex = i;
                        break;
                    }
                }
            }
        }

        #endregion

        #region UI events

        /// <summary>
        /// Swaps in a fresh options object and reselects every picker from it. OptionsModified
        /// stays as it was and the popup stays open, so the defaults reach the caller only if Save
        /// is pressed afterwards.
        /// </summary>
        void ButtonResetFilter_Clicked(object sender, EventArgs e)
        {
            // All Apply flags are false, so the pickers fall back to "All" or "Select". Status
            // becomes "Closed" and order date descending, because those two pickers have no off
            // entry. PageNumber 0 and PageSize 20 reset paging along with the filter.
            OrdersOptions = new GetOrdersOptions
            {
                PageSize = 20,
                PageNumber = 0,
                ApplyOrderSide = false,
                ApplyOrderType = false,
                ApplyReferenceCurrency = false,
                ApplySortByCoins = false,
                ApplySortByPrice = false,
                ApplyTargetCurrency = false,
                StatusOfOrder = OrderStatus.Closed,
                TargetCurrency = CoinType.Bitkin,
                ReferenceCurrency = CoinType.Bitkin,
                OrderSide = OrderSide.Buy,
                SortByOrderedOnAscending = false,
            };

            // Both refreshes are needed: the first covers the fixed lists and the second the coin
            // pickers. With no coins loaded, the second sets index 0 on an empty picker.
            UpdateFilterOptionsInUI();
            UpdateCurrencyUI();
        }
        /// <summary>
        /// Reads each picker's current text and sets the matching Apply flag and value on
        /// OrdersOptions in place. Each chain tests the known strings in turn, with the final else
        /// as the last list entry.
        /// </summary>
        void ButtonApplyFilter_Clicked(object sender, EventArgs e)
        {
            // "All" only clears the flag and leaves the previous OrderSide value in the object.
            if (PickerOrderSide.SelectedItem.ToString() == "All")
                OrdersOptions.ApplyOrderSide = false;
            else if (PickerOrderSide.SelectedItem.ToString() == "Buy")
            {
                OrdersOptions.ApplyOrderSide = true;
                OrdersOptions.OrderSide = OrderSide.Buy;
            }
            else
            {
                OrdersOptions.ApplyOrderSide = true;
                OrdersOptions.OrderSide = OrderSide.Sell;
            }

            // Anything other than "Open" or "Closed" is taken as "Cancelled", the third and last
            // entry.
            if (PickerOrderStatus.SelectedItem.ToString() == "Open")
                OrdersOptions.StatusOfOrder = OrderStatus.Open;
            else if (PickerOrderStatus.SelectedItem.ToString() == "Closed")
                OrdersOptions.StatusOfOrder = OrderStatus.Closed;
            else
                OrdersOptions.StatusOfOrder = OrderStatus.Cancelled;

            if(PickerOrderType.SelectedItem.ToString() == "All")
                OrdersOptions.ApplyOrderType = false;
            else if(PickerOrderType.SelectedItem.ToString() == "Limit")
            {
                OrdersOptions.ApplyOrderType = true;
                OrdersOptions.TypeOfOrder = OrderType.Limit;
            }
            else if (PickerOrderType.SelectedItem.ToString() == "Market")
            {
                OrdersOptions.ApplyOrderType = true;
                OrdersOptions.TypeOfOrder = OrderType.Market;
            }
            else
            {
                OrdersOptions.ApplyOrderType = true;
                OrdersOptions.TypeOfOrder = OrderType.StopLimit;
            }

            // With "Select", only ApplySortByCoins is cleared; SortByCoinsAscending keeps its old
            // value. Price sort works the same way below.
            if(PickerSortByCoin.SelectedItem.ToString() == "Select")
                OrdersOptions.ApplySortByCoins = false;
            else if(PickerSortByCoin.SelectedItem.ToString() == "Ascending")
            {
                OrdersOptions.ApplySortByCoins = true;
                OrdersOptions.SortByCoinsAscending = true;
            }
            else
            {
                OrdersOptions.ApplySortByCoins = true;
                OrdersOptions.SortByCoinsAscending = false;
            }

            // Any choice but "Ascending" means descending, since the list has just two entries.
            if(PickerSortByOrderDate.SelectedItem.ToString() == "Ascending")
                OrdersOptions.SortByOrderedOnAscending = true;
            else
                OrdersOptions.SortByOrderedOnAscending = false;

            if (PickerSortByPrice.SelectedItem.ToString() == "Select")
                OrdersOptions.ApplySortByPrice = false;
            else if (PickerSortByPrice.SelectedItem.ToString() == "Ascending")
            {
                OrdersOptions.ApplySortByPrice = true;
                OrdersOptions.SortByPriceAscending = true;
            }
            else
            {
                OrdersOptions.ApplySortByPrice = true;
                OrdersOptions.SortByPriceAscending = false;
            }

            // Index 0 is the inserted "All" entry and -1 means nothing loaded or selected; both
            // clear the target filter. The currency is reset to Bitkin as a resting value.
            if(PickerOrderTarget.SelectedIndex <= 0)
            {
                OrdersOptions.ApplyTargetCurrency = false;
                OrdersOptions.TargetCurrency = CoinType.Bitkin;
            }
            else
            {
                OrdersOptions.ApplyTargetCurrency = true;
                // Works because picker and list share the same indexes. Choosing index 3 reads
                // TypeOfCoins[3].CoinType, the third loaded coin.
                OrdersOptions.TargetCurrency = TypeOfCoins[PickerOrderTarget.SelectedIndex].CoinType;
            }

            // Same index rule as the target currency, applied to the reference picker.
            if(PickerOrderReference.SelectedIndex <= 0)
            {
                OrdersOptions.ApplyReferenceCurrency = false;
                OrdersOptions.ReferenceCurrency = CoinType.Bitkin;
            }
            else
            {
                OrdersOptions.ApplyReferenceCurrency = true;
                OrdersOptions.ReferenceCurrency = TypeOfCoins[PickerOrderReference.SelectedIndex].CoinType;
            }
            // Set before closing so the caller, on seeing the popup gone, can tell that
            // OrdersOptions now holds the user's choices.
            OptionsModified = true;
            // Not awaited, so the handler returns while the close animation is still running.
            Navigation.PopPopupAsync(true);
        }
        #endregion
    }
}
