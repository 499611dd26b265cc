/*
 * Static helpers around settings storage, device network state, culture data and the app-store
 * version plugin. Settings reads return an empty string instead of null, so callers may call
 * ToString on the result directly.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading.Tasks;
using Acr.Settings;
using Plugin.LatestVersion;

namespace ElvaTor.Common
{
    public class Helper
    {
        public static object GetSetting(string key)
        {
            // A missing key and a stored null both come back as an empty string.
            if (!CrossSettings.Current.Contains(key))
                return "";
            return CrossSettings.Current.Get<object>(key) ?? "";
        }

        public static void SetSetting(string key, object value)
        {
            CrossSettings.Current.Set(key, value);
        }

        public static void ClearSettings()
        {
            CrossSettings.Current.Clear();
        }

        public static bool CheckNumber(string number)
        {
            // Only leading and trailing whitespace is trimmed, so "12 34" fails; char.IsDigit also
            // accepts non-ASCII decimal digits.
            return !string.IsNullOrWhiteSpace(number) && number.Trim().All(char.IsDigit);
        }

        public static string GetIpAddress()
        {
            foreach (var networkInterface in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (networkInterface.OperationalStatus != OperationalStatus.Up || networkInterface.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                    continue;
                foreach (var address in networkInterface.GetIPProperties().UnicastAddresses)
                {
                    if (address.Address.AddressFamily == AddressFamily.InterNetwork)
                        return address.Address.ToString();
                }
            }
            return "127.0.0.1";
        }

        public static string GetCurrencySymbol(string currencyCode)
        {
            if (currencyCode == "USD")
                return "$";
            foreach (var culture in CultureInfo.GetCultures(CultureTypes.SpecificCultures))
            {
                try
                {
                    // Some specific culture names have no matching region and throw
                    // ArgumentException; those are skipped. The first region using the code wins,
                    // and an unknown code comes back unchanged, e.g. "XYZ" returns "XYZ".
                    var region = new RegionInfo(culture.Name);
                    if (region.ISOCurrencySymbol == currencyCode)
                        return region.CurrencySymbol;
                }
                catch (ArgumentException)
                {
                }
            }
            return currencyCode;
        }

        public static async Task<bool> IsUsingLatestVersion()
        {
            return await CrossLatestVersion.Current.IsUsingLatestVersion();
        }
    }
}
