/*
 * Calls the Exchange area of the API for listing, placing and cancelling orders, sell limits and
 * commissions. Routes come from each method's name through OrdersApiRequest and the JSON keys are
 * the parameter names; the general order list needs only an API key, while user-specific calls
 * also carry a token.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElvaTor.OrdersApi
{
    public class ExchangeClient
    {
        const string Area = "Exchange";
        readonly HttpClient httpClient;

        public ExchangeClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<ObservableCollection<CoinOrder>> GetOrdersAsync(string apiKey, GetOrdersOptions options)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<CoinOrder>>(httpClient, Area, new { apiKey, options });
        }

        public Task<ObservableCollection<CoinOrder>> GetUserOrdersAsync(string apiKey, string token, GetOrdersOptions options)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<CoinOrder>>(httpClient, Area, new { apiKey, token, options });
        }

        public Task<string> CreateOrderAsync(string userId, string token, CoinOrder order)
        {
            return OrdersApiRequest.PostAsync<string>(httpClient, Area, new { userId, token, order });
        }

        public Task<bool> CancelOrderAsync(string userId, string orderId, string token)
        {
            return OrdersApiRequest.PostAsync<bool>(httpClient, Area, new { userId, orderId, token });
        }

        public Task<decimal> GetUserSellOrderLimitAsync(string userId, string token)
        {
            return OrdersApiRequest.PostAsync<decimal>(httpClient, Area, new { userId, token });
        }

        public Task<Dictionary<OrderSide, decimal>> GetCoinCommissionsAsync(CoinType coinType, string apiKey)
        {
            // The reply is read as a map from OrderSide to decimal, one decimal per side key.
            return OrdersApiRequest.PostAsync<Dictionary<OrderSide, decimal>>(httpClient, Area, new { coinType, apiKey });
        }
    }
}
