/*
 * Calls the Coins area of the API, one POST per method, each routed by OrdersApiRequest from the
 * calling method's own name minus "Async". Arguments travel as an anonymous object whose property
 * names are the parameter names, so renaming a method or a parameter changes the route or the JSON
 * key. The HttpClient is only stored, never created or disposed here.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElvaTor.OrdersApi
{
    public class CoinsClient
    {
        const string Area = "Coins";
        readonly HttpClient httpClient;

        public CoinsClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<ObservableCollection<CryptoCoin>> GetCryptoCoinsAsync(string apiKey)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<CryptoCoin>>(httpClient, Area, new { apiKey });
        }

        /// <summary>
        /// Sends the same body as GetCryptoCoinsAsync; only the route, api/Coins/GetFiatCoins,
        /// differs.
        /// </summary>
        public Task<ObservableCollection<CryptoCoin>> GetFiatCoinsAsync(string apiKey)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<CryptoCoin>>(httpClient, Area, new { apiKey });
        }

        public Task<ObservableCollection<CurrencyRate>> GetCurrencyRatesAsync()
        {
            // An empty anonymous object serializes as "{}", so the request still carries a JSON
            // body.
            return OrdersApiRequest.PostAsync<ObservableCollection<CurrencyRate>>(httpClient, Area, new { });
        }

        public Task<decimal> GetCoinRateAsync(CoinType coinType, string apiKey)
        {
            return OrdersApiRequest.PostAsync<decimal>(httpClient, Area, new { coinType, apiKey });
        }

        public Task<int> GetRequiredCoinConfirmationsAsync(CoinType coinType, string apiKey)
        {
            return OrdersApiRequest.PostAsync<int>(httpClient, Area, new { coinType, apiKey });
        }

        public Task<ObservableCollection<OHLCCoinRate>> GetOHLCCoinRatesAsync(string apiKey, GetCoinRatesOptions options)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<OHLCCoinRate>>(httpClient, Area, new { apiKey, options });
        }

        public Task<ObservableCollection<CoinExchangeType>> GetCoinExchangeTypesAsync(string apiKey, GetCoinExchangeTypeOptions options)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<CoinExchangeType>>(httpClient, Area, new { apiKey, options });
        }
    }
}
