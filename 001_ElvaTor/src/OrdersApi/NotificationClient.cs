/*
 * Asks the Notification area of the API to add or remove a connection from a coin-pair rate group,
 * each returning a bool read from the reply. Join and leave send identical bodies; only the route
 * derived from the method name differs, so the two names must stay distinct.
 */
using System.Net.Http;
using System.Threading.Tasks;

namespace ElvaTor.OrdersApi
{
    public class NotificationClient
    {
        const string Area = "Notification";
        readonly HttpClient httpClient;

        public NotificationClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<bool> JoinCoinRateHubGroupAsync(string connectionId, CoinType targetCurrency, CoinType referenceCurrency, string apiKey)
        {
            return OrdersApiRequest.PostAsync<bool>(httpClient, Area, new { connectionId, targetCurrency, referenceCurrency, apiKey });
        }

        public Task<bool> LeaveCoinRateHubGroupAsync(string connectionId, CoinType targetCurrency, CoinType referenceCurrency, string apiKey)
        {
            return OrdersApiRequest.PostAsync<bool>(httpClient, Area, new { connectionId, targetCurrency, referenceCurrency, apiKey });
        }
    }
}
