// Stand-in for Plugin.Connectivity: CrossConnectivity.Current.IsConnected reports the device's network, on unless the host turns it off.
namespace Plugin.Connectivity.Abstractions
{
    public interface IConnectivity
    {
        bool IsConnected { get; }
    }
}

namespace Plugin.Connectivity
{
    using Plugin.Connectivity.Abstractions;

    public static class CrossConnectivity
    {
        public static bool NetworkOn { get; set; } = true;

        public static IConnectivity Current { get; } = new DeviceConnectivity();

        class DeviceConnectivity : IConnectivity
        {
            public bool IsConnected => NetworkOn;
        }
    }
}
