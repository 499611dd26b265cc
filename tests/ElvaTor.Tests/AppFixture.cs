using System;
using System.IO;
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
    }
}
