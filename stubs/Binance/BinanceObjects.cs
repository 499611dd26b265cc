// Stand-in for Binance.Net: the market-data objects (price, 24h tick, mini tick, order book) that the calls hand back.
using System.Collections.Generic;

namespace Binance.Net.Interfaces
{
    /// <summary>
    /// Only three members here; the Binance.Net tick also carries volumes, high, low and more.
    /// </summary>
    public interface IBinanceTick
    {
        string Symbol { get; }
        decimal OpenPrice { get; }
        decimal LastPrice { get; }
    }

    public interface IBinanceMiniTick
    {
        string Symbol { get; }
        decimal LastPrice { get; }
    }

    public interface IBinanceEventOrderBook
    {
        string Symbol { get; }
        IEnumerable<Binance.Net.Objects.Spot.MarketData.BinanceOrderBookEntry> Bids { get; }
        IEnumerable<Binance.Net.Objects.Spot.MarketData.BinanceOrderBookEntry> Asks { get; }
    }
}

namespace Binance.Net.Objects.Spot.MarketData
{
    using Binance.Net.Interfaces;

    public class BinancePrice
    {
        public string Symbol { get; set; }
        public decimal Price { get; set; }
    }

    public class Binance24HPrice : IBinanceTick, IBinanceMiniTick
    {
        public string Symbol { get; set; }
        public decimal OpenPrice { get; set; }
        public decimal LastPrice { get; set; }
    }

    public class BinanceOrderBookEntry
    {
        public decimal Price { get; set; }
        public decimal Quantity { get; set; }
    }

    public class BinanceEventOrderBook : IBinanceEventOrderBook
    {
        public string Symbol { get; set; }
        public IEnumerable<BinanceOrderBookEntry> Bids { get; set; }
        public IEnumerable<BinanceOrderBookEntry> Asks { get; set; }
    }
}
