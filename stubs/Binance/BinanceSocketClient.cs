// Stand-in for Binance.Net: BinanceSocketClient's Spot subscriptions, fed by polling the market-data endpoints on a timer.
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Binance.Net.Interfaces;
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

        public Task<CallResult<UpdateSubscription>> SubscribeToOrderBookUpdatesAsync(string symbol, int? updateInterval, Action<IBinanceEventOrderBook> onMessage)
        {
            var subscription = client.Poll<IBinanceEventOrderBook>("/api/v3/depth?symbol=" + Uri.EscapeDataString(symbol) + "&limit=20", updateInterval ?? 1000, json => BinanceClientSpotMarket.ReadOrderBook(symbol, json), onMessage);
            return Task.FromResult(new CallResult<UpdateSubscription>(subscription, null));
        }

        public CallResult<UpdateSubscription> SubscribeToSymbolMiniTickerUpdates(string symbol, Action<IBinanceMiniTick> onMessage)
        {
            var subscription = client.Poll<IBinanceMiniTick>("/api/v3/ticker/24hr?symbol=" + Uri.EscapeDataString(symbol), 1000, BinanceClientSpotMarket.ReadTick, onMessage);
            return new CallResult<UpdateSubscription>(subscription, null);
        }
    }
}
