/*
 * Hands out typed API clients by asking ClientManager for each one under a matching ServiceType,
 * so callers never pick the service key themselves. Each accessor only forwards the request; any
 * setup, sharing or lifetime of the clients is decided inside ClientManager.
 */
using ElvaTor.OrdersApi;
using ElvaTor.Services;

namespace ElvaTor.Common
{
    public static class Clients
    {
        /// <summary>
        /// The type argument and the ServiceType must be changed together; nothing in this method
        /// checks that a client type is paired with the right service key.
        /// </summary>
        public static AccountClient GetAccountsClient()
        {
            return ClientManager.GetClient<AccountClient>(ServiceType.Account);
        }

        public static CoinsClient GetCoinsClient()
        {
            return ClientManager.GetClient<CoinsClient>(ServiceType.Coin);
        }

        public static ExchangeClient GetExchangeClient()
        {
            return ClientManager.GetClient<ExchangeClient>(ServiceType.Exchange);
        }

        public static WalletsClient GetWalletsClient()
        {
            return ClientManager.GetClient<WalletsClient>(ServiceType.Wallet);
        }

        public static NotificationClient GetNotificationsClient()
        {
            return ClientManager.GetClient<NotificationClient>(ServiceType.Notification);
        }

        public static SupportClient GetSupportClient()
        {
            return ClientManager.GetClient<SupportClient>(ServiceType.Support);
        }

        public static ReferralClient GetReferralsClient()
        {
            return ClientManager.GetClient<ReferralClient>(ServiceType.Referral);
        }
    }
}
