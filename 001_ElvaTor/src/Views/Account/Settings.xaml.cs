/*
 * Builds a settings page in code with a switch for the two-step login setting and a picker for the
 * default currency, both kept in step with the user's settings on the account service. Each time
 * the page appears, it loads the currency list once to fill the picker, then requests the user's
 * stored settings. The completion handler sets the switch and the picker from those settings.
 * Changing the switch or the picker sends a single UpdateSetting call. Their handlers first
 * compare against the loaded values, so controls set from loaded settings do not send the same
 * value straight back. Each request pairs a loading dialog with an event handler that unsubscribes
 * itself on completion.
 */
using Acr.UserDialogs;
using Plugin.Connectivity;
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading.Tasks;
using ElvaTor.Common;
using ElvaTor.Models;
using ElvaTor.OrdersApi;
using ElvaTor.Services;
using Xamarin.Forms;

namespace ElvaTor.Views.Account
{
    public class Settings : ContentPage
    {
        /// <summary>
        /// Shared by the settings load and the two-step update; the currency update uses a separate
        /// client from Clients.GetAccountsClient().
        /// </summary>
        AccountClient accountClient = ClientManager.GetClient<AccountClient>(ServiceType.Account);
        /// <summary>
        /// Replaced wholesale by the server's list on load; the switch handler searches it and
        /// updates it in place.
        /// </summary>
        ObservableCollection<UserSetting> UserSettings = new ObservableCollection<UserSetting>();
        public ObservableCollection<CurrencyRate> CurrencyRates = new ObservableCollection<CurrencyRate>();

        Switch SwitchAccount;
        Grid GridSettings;
        Picker PickerSelectedCurrency;

        /// <summary>
        /// Compared with the picker's selection to tell a user change from a programmatic one; it
        /// changes only after the server confirms a currency update or when settings load.
        /// </summary>
        public string SelectedCurrency { get; set; } = "$";

        public Settings()
        {
            Title = "Settings";
            InitializeUI();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Not awaited, so the page shows at once while rates and settings load;
            // GetCurrencyRatesAsync catches its own errors and shows a toast.
            GetCurrencyRatesAsync();
        }

        private void InitializeUI()
        {
            Label LabelSwitchTitle = new Label
            {
                Text = "Two Step Login",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };

            // Row 0 puts this label in the left half and the switch in the right half; the two
            // star columns of width 5 split the grid equally.
            Grid.SetRow(LabelSwitchTitle, 0);
            Grid.SetColumn(LabelSwitchTitle, 0);

            SwitchAccount = new Switch
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill
            };
            SwitchAccount.Toggled += SwitchAccount_Toggled;
            Grid.SetRow(SwitchAccount, 0);
            Grid.SetColumn(SwitchAccount, 1);


            Label LabelSelectCurrency = new Label
            {
                Text = "Selected Default Currency",
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                FontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label)),
            };
            Grid.SetRow(LabelSelectCurrency, 1);
            Grid.SetColumn(LabelSelectCurrency, 0);
            // Rows 1 and 2 span both columns, so the label and the picker use the full width.
            Grid.SetColumnSpan(LabelSelectCurrency, 2);


            PickerSelectedCurrency = new Picker
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.Fill,
                Title = "Currency"
            };

            Grid.SetRow(PickerSelectedCurrency, 2);
            Grid.SetColumn(PickerSelectedCurrency, 0);
            Grid.SetColumnSpan(PickerSelectedCurrency, 2);

            PickerSelectedCurrency.SelectedIndexChanged += PickerSelectedCurrency_SelectedIndexChanged;

            GridSettings = new Grid
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(10.0),
                ColumnDefinitions =
                {
                    new ColumnDefinition
                    {
                        Width = new GridLength(5, GridUnitType.Star)
                    },
                    new ColumnDefinition
                    {
                        Width = new GridLength(5, GridUnitType.Star)
                    }
                },
                RowDefinitions =
                {
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Auto)
                    },
                    new RowDefinition
                    {
                        Height = new GridLength(10, GridUnitType.Auto)
                    }
                },
                Children =
                {
                    SwitchAccount,
                    LabelSwitchTitle,
                    LabelSelectCurrency,
                    PickerSelectedCurrency
                }
            };


            StackLayout ContainerStackLayout = new StackLayout
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Children =
                    {
                        GridSettings,
                    }
            };


            Content = ContainerStackLayout;
        }

        private void PickerSelectedCurrency_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                // Returns when the new selection equals SelectedCurrency, which is what happens
                // when the settings load sets SelectedCurrency and then the picker, so no update
                // is sent back.
                if (PickerSelectedCurrency.SelectedItem != null && PickerSelectedCurrency.SelectedItem.ToString() == SelectedCurrency)
                {
                    return;
                }

                UserSetting userSetting = new UserSetting();

                userSetting.Setting = "CURRENCY";
                // A null SelectedItem makes ToString throw here; the catch turns that into a toast
                // and nothing is sent.
                userSetting.Value = PickerSelectedCurrency.SelectedItem.ToString();

                // A fresh client whose completion handler unsubscribes through the sender, so this
                // subscription never touches the shared accountClient.
                AccountClient _accountClient = Clients.GetAccountsClient();
                _accountClient.UpdateSettingCompleted += AccountClient_UpdateCurrencySettingCompleted;
                _accountClient.UpdateSettingAsync(UserId: Helper.GetSetting("UserId").ToString(), userSetting, Token: Helper.GetSetting("Token").ToString());

                UserDialogs.Instance.ShowLoading();
            }
            catch(Exception ex)
            {
                UserDialogs.Instance.Toast("Unable to update selected currecy");
            }
        }

        private async Task GetCurrencyRatesAsync()
        {
            try
            {
                // Rates are fetched only while the collection is empty. On later appearances the
                // download is skipped, so picker items are not added twice, and only the settings
                // are reloaded.
                if (CurrencyRates == null || CurrencyRates.Count == 0)
                {
                    CurrencyRates = await Clients.GetCoinsClient().GetCurrencyRatesAsync();
                    foreach (CurrencyRate cr in CurrencyRates)
                    {
                        // Picker items are plain currency strings, so selections and stored
                        // CURRENCY values are compared as strings.
                        PickerSelectedCurrency.Items.Add(cr.Currency);
                    }
                    // Called after the picker is filled so the server's CURRENCY value can be
                    // matched against existing items.
                    GetUserSettings();
                }
                else
                {
                    GetUserSettings();
                }
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.Toast("Unable to get currency rates");
            }
        }

        private void GetUserSettings()
        {
            // When offline nothing is requested, no handler is subscribed and no loading dialog is
            // shown.
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            // Subscribed for each request and removed by the completion handler.
            accountClient.GetUserSettingsCompleted += AccountClient_GetUserSettingsCompleted;
            accountClient.GetUserSettingsAsync(UserId: Helper.GetSetting("UserId").ToString(), Token: Helper.GetSetting("Token").ToString());
            UserDialogs.Instance.ShowLoading();
        }

        private void SwitchAccount_Toggled(object sender, ToggledEventArgs e)
        {
            if (!CrossConnectivity.Current.IsConnected)
            {
                UserDialogs.Instance.Toast("Unable to connect, please check internet connection");
                return;
            }

            UserSetting userSetting = null;
            // Finds the loaded 2STEPVERIFY entry; only the first match is used.
            foreach (UserSetting us in UserSettings)
            {
                if (us.Setting == "2STEPVERIFY")
                {
                    userSetting = us;
                    break;
                }
            }

            // No entry exists yet, so one is created with "1" for on or "0" for off and added to
            // the local list, where the next toggle will find it.
            if (userSetting == null)
            {
                userSetting = new UserSetting
                {
                    Setting = "2STEPVERIFY",
                    Value = e.Value == true ? "1" : "0"
                };

                UserSettings.Add(userSetting);
            }
            else
            {
                string val = e.Value == true ? "1" : "0";

                // Equal values mean the switch already matches the stored setting, as when it is
                // set from loaded settings, so no request is sent.
                if (userSetting.Value == val)
                    return;

                userSetting.Value = e.Value == true ? "1" : "0";
            }

            // Subscribed on the shared client for each send and removed again by the completion
            // handler.
            accountClient.UpdateSettingCompleted += AccountClient_UpdateSettingCompleted;
            accountClient.UpdateSettingAsync(UserId: Helper.GetSetting("UserId").ToString(), userSetting, Token: Helper.GetSetting("Token").ToString());

            UserDialogs.Instance.ShowLoading();
        }

        private void AccountClient_UpdateSettingCompleted(object sender, UpdateSettingCompletedEventArgs e)
        {
            // Alerts, toasts and the loading dialog are UI work, so they run on the main thread.
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (e.Error != null || e.Result == false)
                {
                    await DisplayAlert("Oops!", "Unable to change settings, please try again", "Ok");
                }
                else
                {
                    UserDialogs.Instance.Toast("Settings have been updated!");
                }
                UserDialogs.Instance.HideLoading();

                accountClient.UpdateSettingCompleted -= AccountClient_UpdateSettingCompleted;
            });
        }

        private void AccountClient_UpdateCurrencySettingCompleted(object sender, UpdateSettingCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (e.Error != null || e.Result == false)
                {
                    await DisplayAlert("Oops!", "Unable to update selected currency, please try again", "Ok");
                }
                else
                {
                    // Read from the picker when the reply arrives, so SelectedCurrency takes
                    // whatever item is selected at that moment.
                    SelectedCurrency = PickerSelectedCurrency.SelectedItem.ToString();

                    // Also stored locally under the "SelectedCurrency" key, the same key the
                    // settings load reads and writes.
                    Helper.SetSetting("SelectedCurrency", SelectedCurrency);
                    UserDialogs.Instance.Toast("Selected currency have been updated!");
                }
                UserDialogs.Instance.HideLoading();

                ((AccountClient)sender).UpdateSettingCompleted -= AccountClient_UpdateCurrencySettingCompleted;
            });
        }
        private void AccountClient_GetUserSettingsCompleted(object sender, GetUserSettingsCompletedEventArgs e)
        {
            Device.BeginInvokeOnMainThread(async () =>
            {
                if (e.Error != null || e.Result == null)
                {
                    await DisplayAlert("Oops!", "Unable to load, please try again", "Ok");
                }
                else
                {
                    // Assigned before the loop so that the switch handler, fired when IsToggled
                    // changes below, finds the loaded 2STEPVERIFY entry with the same value and
                    // returns without sending an update.
                    UserSettings = e.Result;

                    foreach (UserSetting us in UserSettings)
                    {
                        if(us.Setting=="2STEPVERIFY")
                        {
                            SwitchAccount.IsToggled = us.Value == "1" ? true : false;
                        }
                        else if(us.Setting=="CURRENCY")
                        {
                            // SelectedCurrency is set before SelectedItem so the picker's change
                            // handler sees a match and sends nothing.
                            SelectedCurrency= us.Value;
                            Helper.SetSetting("SelectedCurrency", us.Value);
                            PickerSelectedCurrency.SelectedItem = us.Value;
                        }
                    }

                    // Falls back only when no currency is stored locally, from this load or an
                    // earlier one; it uses the device region's ISO currency code, e.g. "EUR" for a
                    // euro-zone region, or "USD" if that is null.
                    if (Helper.GetSetting("SelectedCurrency") == null || Helper.GetSetting("SelectedCurrency").ToString()=="")
                    {
                        string currencyCode= RegionInfo.CurrentRegion.ISOCurrencySymbol ?? "USD";
                        Helper.SetSetting("SelectedCurrency", currencyCode);
                        // SelectedCurrency is not updated here, so if this changes the picker's
                        // index, the change handler treats it as a user choice and sends it to the
                        // server.
                        PickerSelectedCurrency.SelectedItem = currencyCode;
                    }
                }
                // Hidden on both paths, matching the ShowLoading call in GetUserSettings.
                UserDialogs.Instance.HideLoading();

                accountClient.GetUserSettingsCompleted -= AccountClient_GetUserSettingsCompleted;
            });
        }




    }
}
