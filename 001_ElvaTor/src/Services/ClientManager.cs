/*
 * Builds a new service client on each call, chosen by a ServiceType value. The account client uses
 * a WCF BasicHttpBinding endpoint. The other six clients each wrap their own HttpClient with the
 * same base address, passed through Common.Constants.Url.
 */
using System;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Channels;
using ElvaTor.AccountService;
using ElvaTor.OrdersApi;

namespace ElvaTor.Services
{
    public static class ClientManager
    {
        /// <summary>
        /// The caller must choose T to match the client built for type. Casting through object
        /// compiles for any T but throws InvalidCastException on a mismatch, as with
        /// GetClient&lt;CoinsClient&gt;(ServiceType.Wallet).
        /// </summary>
        public static T GetClient<T>(ServiceType type)
        {
            // Stays default(T), which is null for a reference type, when type matches no case
            // below.
            T client=default(T);
            // Only the Account case uses this binding.
            Binding basic = new BasicHttpBinding();
            switch (type)
            {
                case ServiceType.Account:
                    var address = new EndpointAddress(Common.Constants.Url("https://accounts.service.example/Account.svc"));
                    client = (T)(object)new AccountClient(basic, address);
                    break;
                case ServiceType.Coin:
                    // Each HTTP case creates a fresh HttpClient, so no two returned clients share
                    // one.
                    client = (T)(object)new CoinsClient(new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/"))});
                    break;
                case ServiceType.Exchange:
                    client = (T)(object)new ExchangeClient(new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) });
                    break;
                case ServiceType.Wallet:
                    client = (T)(object)new WalletsClient(new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) });
                    break;
                case ServiceType.Notification:
                    client = (T)(object)new NotificationClient(new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) });
                    break;
                case ServiceType.Support:
                    client = (T)(object)new SupportClient(new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) });
                    break;
                case ServiceType.Referral:
                    client = (T)(object)new ReferralClient(new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) });
                    break;
            }
            return client;
        }
    }
}
