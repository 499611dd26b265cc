/*
 * Starts the in-process server once and gives each test a fresh app launch with its own settings
 * file, the network on and no store version. Tests run one at a time because they share the static
 * Host, the settings and the ELVATOR_SERVER variable.
 */
using System;
using System.IO;
using System.Linq;
using Acr.Settings;
using ElvaTor.Phone;
using Plugin.Connectivity;
using Plugin.LatestVersion;
using Xamarin.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ElvaTor.Tests
{
    public static class AppFixture
    {
        /// <summary>
        /// Starts the server once, blocking, and publishes its address before the first launch.
        /// </summary>
        static readonly Lazy<string> Server = new Lazy<string>(() =>
        {
            var address = ElvaTor.Server.ServerHost.StartAsync().GetAwaiter().GetResult();
            Environment.SetEnvironmentVariable("ELVATOR_SERVER", address);
            return address;
        });

        public static string ServerAddress => Server.Value;

        public static Driver Launch()
        {
            _ = Server.Value;
            CrossSettings.FilePath = Path.Combine(Path.GetTempPath(), "elvator-test-" + Guid.NewGuid().ToString("N") + ".json");
            CrossConnectivity.NetworkOn = true;
            CrossLatestVersion.StoreVersion = null;
            Host.Clear();
            return Driver.Launch();
        }

        // The app's requests made during the action find no server, as when the network drops.
        public static void Unreachable(Action action)
        {
            Environment.SetEnvironmentVariable("ELVATOR_SERVER", "http://127.0.0.1:9");
            try
            {
                action();
            }
            finally
            {
                Environment.SetEnvironmentVariable("ELVATOR_SERVER", ServerAddress);
            }
        }

        /// <summary>
        /// Refreshes with the network off, then asserts that the single pull-to-refresh list is not
        /// left refreshing; the view tree is read on the UI thread through Host.Run.
        /// </summary>
        public static void RefreshOffline(Driver driver)
        {
            CrossConnectivity.NetworkOn = false;
            driver.Refresh();
            CrossConnectivity.NetworkOn = true;
            Assert.False(Host.Run(() => Host.Descendants(Host.CurrentPage).OfType<ListView>().Single(l => l.IsPullToRefreshEnabled).IsRefreshing));
        }
    }
}
