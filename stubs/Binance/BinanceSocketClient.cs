// Stand-in for Binance.Net: BinanceSocketClient's Spot subscriptions, fed by polling the market-data endpoints on a timer.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Binance.Net.Interfaces;
using Binance.Net.Objects.Spot.MarketData;
using CryptoExchange.Net.Objects;
using CryptoExchange.Net.Sockets;

namespace Binance.Net
{
    public class BinanceSocketClient
    {
        readonly List<UpdateSubscription> subscriptions = new List<UpdateSubscription>();

        public BinanceSocketClient()
        {
            Spot = new BinanceSocketClientSpot(this);
        }

        public BinanceSocketClientSpot Spot { get; }

        /// <summary>
        /// Binance.Net keeps a websocket open, but this stub polls the REST endpoint every interval
        /// milliseconds and passes each successful reply to onMessage. Failed polls are dropped,
        /// and while a poll is still running the next timer tick is skipped.
        /// </summary>
        internal UpdateSubscription Poll<T>(string pathAndQuery, int interval, Func<Newtonsoft.Json.Linq.JToken, T> read, Action<T> onMessage)
        {
            var busy = 0;
            var timer = new Timer(async _ =>
            {
                if (Interlocked.Exchange(ref busy, 1) == 1)
                {
                    return;
                }
                try
                {
                    var result = await BinanceClientSpotMarket.GetAsync(pathAndQuery, read).ConfigureAwait(false);
                    if (result.Success)
                    {
                        onMessage(result.Data);
                    }
                }
                finally
                {
                    busy = 0;
                }
            });
            var subscription = new UpdateSubscription(timer);
            lock (subscriptions)
            {
                subscriptions.Add(subscription);
            }
            timer.Change(0, interval);
            return subscription;
        }

        public Task UnsubscribeAll()
        {
            lock (subscriptions)
            {
                foreach (var subscription in subscriptions)
                {
                    subscription.Timer.Dispose();
                }
                subscriptions.Clear();
            }
            return Task.CompletedTask;
        }
    }

    public class BinanceSocketClientSpot
    {
        readonly BinanceSocketClient client;

        internal BinanceSocketClientSpot(BinanceSocketClient client)
        {
            this.client = client;
        }

        // Binance's stream of book changes: each level that changed since the last message with its new quantity, a removed one with quantity 0.
        public Task<CallResult<UpdateSubscription>> SubscribeToOrderBookUpdatesAsync(string symbol, int? updateInterval, Action<IBinanceEventOrderBook> onMessage)
        {
            var bids = new Dictionary<decimal, decimal>();
            var asks = new Dictionary<decimal, decimal>();
            var subscription = client.Poll<BinanceEventOrderBook>("/api/v3/depth?symbol=" + Uri.EscapeDataString(symbol) + "&limit=20", updateInterval ?? 1000, json => BinanceClientSpotMarket.ReadOrderBook(symbol, json), book =>
            {
                // Unlike Binance's diff stream, the first poll reports all 20 levels, and a level
                // that drops out of the top 20 is sent with quantity 0 although it may still be in
                // the book.
                var changes = new BinanceEventOrderBook { Symbol = symbol, Bids = Changes(bids, book.Bids), Asks = Changes(asks, book.Asks) };
                if (changes.Bids.Any() || changes.Asks.Any())
                {
                    onMessage(changes);
                }
            });
            return Task.FromResult(new CallResult<UpdateSubscription>(subscription, null));
        }

        static List<BinanceOrderBookEntry> Changes(Dictionary<decimal, decimal> last, IEnumerable<BinanceOrderBookEntry> levels)
        {
            var now = levels.ToDictionary(l => l.Price, l => l.Quantity);
            var changes = now.Where(l => !last.TryGetValue(l.Key, out var quantity) || quantity != l.Value)
                .Select(l => new BinanceOrderBookEntry { Price = l.Key, Quantity = l.Value })
                .Concat(last.Keys.Where(price => !now.ContainsKey(price)).Select(price => new BinanceOrderBookEntry { Price = price, Quantity = 0 }))
                .ToList();
            last.Clear();
            foreach (var level in now)
            {
                last[level.Key] = level.Value;
            }
            return changes;
        }

        public CallResult<UpdateSubscription> SubscribeToSymbolMiniTickerUpdates(string symbol, Action<IBinanceMiniTick> onMessage)
        {
            var subscription = client.Poll<IBinanceMiniTick>("/api/v3/ticker/24hr?symbol=" + Uri.EscapeDataString(symbol), 1000, BinanceClientSpotMarket.ReadTick, onMessage);
            return new CallResult<UpdateSubscription>(subscription, null);
        }
    }
}
