// Stand-in for Plugin.LatestVersion: the store's latest version is the installed one unless the host publishes another; opening the store is recorded.
using System;
using System.Threading;
using System.Threading.Tasks;

namespace Plugin.LatestVersion.Abstractions
{
    public interface ILatestVersion
    {
        Task<bool> IsUsingLatestVersion();
        Task OpenAppInStore();
    }
}

namespace Plugin.LatestVersion
{
    using Plugin.LatestVersion.Abstractions;

    public static class CrossLatestVersion
    {
        static int storeOpened;

        public static string InstalledVersion { get; set; } = "1.0";

        public static string StoreVersion { get; set; }

        public static int StoreOpened => storeOpened;

        public static ILatestVersion Current { get; } = new StoreVersionCheck();

        class StoreVersionCheck : ILatestVersion
        {
            public Task<bool> IsUsingLatestVersion()
            {
                return Task.FromResult(Version.Parse(StoreVersion ?? InstalledVersion) <= Version.Parse(InstalledVersion));
            }

            public Task OpenAppInStore()
            {
                // Only counts the call and writes a line to the console; the real plugin opens the
                // app's page in the platform's store.
                Interlocked.Increment(ref storeOpened);
                Console.WriteLine("[store] opened the app's page in the store");
                return Task.CompletedTask;
            }
        }
    }
}
