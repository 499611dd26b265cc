/*
 * Names the services that ClientManager.GetClient is asked for.
 */
namespace ElvaTor.Services
{
    public enum ServiceType
    {
        Account,
        Coin,
        Exchange,
        Wallet,
        Notification,
        Support,
        Referral
    }
}
