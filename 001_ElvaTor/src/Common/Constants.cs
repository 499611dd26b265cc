/*
 * Holds the app id and lets the ELVATOR_SERVER environment variable redirect addresses: when it is
 * set, its value minus trailing slashes replaces an address's scheme, host and port, keeping path
 * and query; the address must then parse as an absolute URI.
 */
using System;

namespace ElvaTor.Common
{
    public static class Constants
    {
        public const string MobileAppId = "ElvaTor.Mobile";

        public static string Url(string address)
        {
            var server = Environment.GetEnvironmentVariable("ELVATOR_SERVER");
            if (string.IsNullOrWhiteSpace(server))
                return address;
            var uri = new Uri(address);
            return server.TrimEnd('/') + uri.PathAndQuery;
        }
    }
}
