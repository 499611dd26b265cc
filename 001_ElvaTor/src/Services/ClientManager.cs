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
        public static T GetClient<T>(ServiceType type)
        {
            T client=default(T);
            Binding basic = new BasicHttpBinding();
            switch (type)
            {
                case ServiceType.Account:
                    var address = new EndpointAddress(Common.Constants.Url("https://accounts.service.example/Account.svc"));
                    client = (T)Convert.ChangeType( new AccountClient(basic, address),typeof(AccountClient));
                    break;
                case ServiceType.Coin:
                    var ff = new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/"))};
                    client = (T)Convert.ChangeType(new CoinsClient(ff), typeof(CoinsClient));
                    break;
                case ServiceType.Exchange:
                    var ff1 = new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) };
                    client = (T)Convert.ChangeType(new ExchangeClient(ff1), typeof(ExchangeClient));
                    break;
                case ServiceType.Wallet:
                    var ff2 = new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) };
                    client = (T)Convert.ChangeType(new WalletsClient(ff2), typeof(WalletsClient));
                    break;
                case ServiceType.Notification:
                    var ffw = new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) };
                    client = (T)Convert.ChangeType(new NotificationClient(ffw), typeof(NotificationClient));
                    break;
                case ServiceType.Support:
                    var ffws = new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) };
                    client = (T)Convert.ChangeType(new SupportClient(ffws), typeof(SupportClient));
                    break;
                case ServiceType.Referral:
                    var ffwr = new HttpClient { BaseAddress = new Uri(Common.Constants.Url("https://orders.service.example/")) };
                    client = (T)Convert.ChangeType(new ReferralClient(ffwr), typeof(ReferralClient));
                    break;
            }
            return client;
        }
    }
}
