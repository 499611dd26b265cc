// Stand-in for Binance's market data (GET /api/v3/ticker/price, /api/v3/ticker/24hr, /api/v3/depth) for the pairs of source "B", computed from the store.
using System.Globalization;

namespace ElvaTor.Server
{
    public static partial class ServerHost
    {
        static (CoinType Target, CoinType Reference)? BinanceSymbol(string symbol)
        {
            Store store = Store.Current;
            var listed = store.Pairs.Where(p => p.Source == "B").SelectMany(p => new[] { p.TargetCoin, p.ReferenceCoin }).ToHashSet();
            foreach (CryptoCoin target in store.Coins)
                foreach (CryptoCoin reference in store.Coins)
                    if (target.CoinAbbreviation + reference.CoinAbbreviation == symbol && (store.Pairs.Any(p => p.Source == "B" && p.TargetCoin == target.CoinType && p.ReferenceCoin == reference.CoinType)
                        || reference.CoinType == CoinType.USDT && listed.Contains(target.CoinType)))
                        return (target.CoinType, reference.CoinType);
            return null;
        }

        static string Number(decimal value)
        {
            // Trailing zeros are dropped, so 1.5 gives "1.5", while Binance writes its prices with
            // eight decimals, as "1.50000000".
            return value.ToString("0.########", CultureInfo.InvariantCulture);
        }

        static IResult Binance(HttpRequest request, Func<CoinType, CoinType, object> answer)
        {
            lock (Store.Current)
            {
                var pair = BinanceSymbol(request.Query["symbol"]);
                return pair == null ? Results.Json(new { code = -1121, msg = "Invalid symbol." }, statusCode: 400) : Results.Json(answer(pair.Value.Target, pair.Value.Reference));
            }
        }

        static partial void MapBinance(WebApplication app)
        {
            Store store = Store.Current;
            app.MapGet("/api/v3/ticker/price", (HttpRequest request) => Binance(request, (target, reference) =>
                new { symbol = (string)request.Query["symbol"], price = Number(store.PairRate(target, reference, DateTime.Now)) }));
            app.MapGet("/api/v3/ticker/24hr", (HttpRequest request) => Binance(request, (target, reference) =>
            {
                decimal open = store.PairRate(target, reference, DateTime.Now.AddDays(-1)), last = store.PairRate(target, reference, DateTime.Now);
                // Only these five fields are sent; Binance's 24hr ticker also carries volume, high
                // and low prices, best bid and ask, and more.
                return new { symbol = (string)request.Query["symbol"], priceChange = Number(last - open), priceChangePercent = (open == 0 ? 0 : (last - open) * 100 / open).ToString("0.000", CultureInfo.InvariantCulture), openPrice = Number(open), lastPrice = Number(last) };
            }));
            app.MapGet("/api/v3/depth", (HttpRequest request) => Binance(request, (target, reference) =>
            {
                int limit = int.TryParse(request.Query["limit"], out int n) ? n : 100;
                var open = store.Orders.Where(o => o.Status == OrderStatus.Open && o.TargetCurrency == target && o.ReferenceCurrency == reference);
                string[][] Book(OrderSide side, bool descending)
                {
                    var levels = open.Where(o => o.OrderSide == side).GroupBy(o => o.Price);
                    return (descending ? levels.OrderByDescending(g => g.Key) : levels.OrderBy(g => g.Key)).Take(limit).Select(g => new[] { Number(g.Key), Number(g.Sum(o => o.Coins)) }).ToArray();
                }
                return new { lastUpdateId = store.Orders.Count, bids = Book(OrderSide.Buy, true), asks = Book(OrderSide.Sell, false) };
            }));
        }
    }
}
