// Stand-in for Binance.Net: BinanceClient's Spot.Market REST calls, against ELVATOR_SERVER when set (else Binance).
using System;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Binance.Net.Interfaces;
using Binance.Net.Objects.Spot.MarketData;
using CryptoExchange.Net.Objects;
using Newtonsoft.Json.Linq;

namespace Binance.Net
{
    public class BinanceClient
    {
        public BinanceClient()
        {
            Spot = new BinanceClientSpot();
        }

        public BinanceClientSpot Spot { get; }
    }

    public class BinanceClientSpot
    {
        public BinanceClientSpotMarket Market { get; } = new BinanceClientSpotMarket();
    }

    public class BinanceClientSpotMarket
    {
        static readonly HttpClient Http = new HttpClient();

        /// <summary>
        /// The real Binance.Net client always calls Binance's own API address. This stub uses
        /// ELVATOR_SERVER first, when it is set.
        /// </summary>
        static string BaseAddress => (Environment.GetEnvironmentVariable("ELVATOR_SERVER") ?? "https://api.binance.com").TrimEnd('/');

        static decimal Dec(JToken token) => decimal.Parse((string)token, NumberStyles.Float, CultureInfo.InvariantCulture);

        internal static async Task<WebCallResult<T>> GetAsync<T>(string pathAndQuery, Func<JToken, T> read)
        {
            try
            {
                using (var response = await Http.GetAsync(BaseAddress + pathAndQuery).ConfigureAwait(false))
                {
                    var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                    if (!response.IsSuccessStatusCode)
                    {
                        return new WebCallResult<T>(default(T), new Error((int)response.StatusCode + ": " + body));
                    }
                    return new WebCallResult<T>(read(JToken.Parse(body)), null);
                }
            }
            catch (Exception ex)
            {
                return new WebCallResult<T>(default(T), new Error(ex.Message));
            }
        }

        public Task<WebCallResult<BinancePrice>> GetPriceAsync(string symbol)
        {
            return GetAsync("/api/v3/ticker/price?symbol=" + Uri.EscapeDataString(symbol), json => new BinancePrice { Symbol = (string)json["symbol"], Price = Dec(json["price"]) });
        }

        public Task<WebCallResult<IBinanceTick>> Get24HPriceAsync(string symbol)
        {
            return GetAsync<IBinanceTick>("/api/v3/ticker/24hr?symbol=" + Uri.EscapeDataString(symbol), ReadTick);
        }

        /// <summary>
        /// Only symbol, open price and last price are filled here, whereas the real client fills
        /// every field of the 24-hour ticker, so the other fields stay at their defaults.
        /// </summary>
        internal static Binance24HPrice ReadTick(JToken json) => new Binance24HPrice { Symbol = (string)json["symbol"], OpenPrice = Dec(json["openPrice"]), LastPrice = Dec(json["lastPrice"]) };

        internal static BinanceEventOrderBook ReadOrderBook(string symbol, JToken json)
        {
            return new BinanceEventOrderBook
            {
                Symbol = symbol,
                Bids = json["bids"].Select(e => new BinanceOrderBookEntry { Price = Dec(e[0]), Quantity = Dec(e[1]) }).ToList(),
                Asks = json["asks"].Select(e => new BinanceOrderBookEntry { Price = Dec(e[0]), Quantity = Dec(e[1]) }).ToList()
            };
        }
    }
}
