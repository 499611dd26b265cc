// Stand-in for the exchange's orders API, areas "Coins" and "Exchange": coins, pairs, rates, commissions and orders from the store; and its chart page.
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.SignalR;

namespace ElvaTor.Server
{
    public class CoinExchangeType
    {
        public CryptoCoin TargetCoin { get; set; }
        public CryptoCoin ReferenceCoin { get; set; }
        public string Source { get; set; }
        public decimal Rate { get; set; }
        public DateTime RateLastUpdated { get; set; }
    }

    public class GetCoinExchangeTypeOptions
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public bool ApplyTargetCoinType { get; set; }
        public bool ApplyReferenceCoinType { get; set; }
        public CoinType TargetCoinType { get; set; }
        public CoinType ReferenceCoinType { get; set; }
    }

    public class GetCoinRatesOptions
    {
        public string Symbol { get; set; }
        public DateTime FromTime { get; set; }
        public DateTime ToTime { get; set; }
    }

    public class GetOrdersOptions
    {
        public string UserId { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public OrderStatus StatusOfOrder { get; set; }
        public bool ApplyOrderSide { get; set; }
        public OrderSide OrderSide { get; set; }
        public bool ApplyOrderType { get; set; }
        public OrderType TypeOfOrder { get; set; }
        public bool ApplyTargetCurrency { get; set; }
        public CoinType TargetCurrency { get; set; }
        public bool ApplyReferenceCurrency { get; set; }
        public CoinType ReferenceCurrency { get; set; }
        public bool ApplySortByPrice { get; set; }
        public bool SortByPriceAscending { get; set; }
        public bool ApplySortByCoins { get; set; }
        public bool SortByCoinsAscending { get; set; }
        public bool SortByOrderedOnAscending { get; set; }
    }

    public static partial class ServerHost
    {
        static readonly JsonSerializerOptions TradeOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

        static T Read<T>(JsonNode body, string name)
        {
            return body[name] == null ? default : body[name].Deserialize<T>(TradeOptions);
        }

        static List<CoinOrder> FindOrders(GetOrdersOptions options)
        {
            IEnumerable<CoinOrder> orders = Store.Current.Orders.Where(o => o.Status == options.StatusOfOrder
                && (!options.ApplyOrderSide || o.OrderSide == options.OrderSide)
                && (!options.ApplyOrderType || o.OrderType == options.TypeOfOrder)
                && (!options.ApplyTargetCurrency || o.TargetCurrency == options.TargetCurrency)
                && (!options.ApplyReferenceCurrency || o.ReferenceCurrency == options.ReferenceCurrency)
                && (string.IsNullOrEmpty(options.UserId) || o.UserId == options.UserId));
            IOrderedEnumerable<CoinOrder> sorted = orders.OrderBy(o => 0);
            if (options.ApplySortByPrice)
                sorted = options.SortByPriceAscending ? sorted.ThenBy(o => o.Price) : sorted.ThenByDescending(o => o.Price);
            if (options.ApplySortByCoins)
                sorted = options.SortByCoinsAscending ? sorted.ThenBy(o => o.Coins) : sorted.ThenByDescending(o => o.Coins);
            sorted = options.SortByOrderedOnAscending ? sorted.ThenBy(o => o.OrderDate) : sorted.ThenByDescending(o => o.OrderDate);
            return sorted.Skip(options.PageNumber * options.PageSize).Take(options.PageSize).ToList();
        }

        static void SendToPair(CoinType target, CoinType reference, List<(string Method, object Arg)> messages)
        {
            foreach (var message in messages)
                _ = CoinRates.Clients.Group(CoinRateHub.Group(target, reference)).SendAsync(message.Method, message.Arg);
        }

        // "BTK_INR": the pair's two coins by their abbreviations.
        static (CryptoCoin Target, CryptoCoin Reference) PairOf(string symbol)
        {
            string[] coins = (symbol ?? "").Split('_');
            return (Store.Current.Coins.FirstOrDefault(c => c.CoinAbbreviation == coins[0]), Store.Current.Coins.FirstOrDefault(c => coins.Length == 2 && c.CoinAbbreviation == coins[1]));
        }

        // The chart page: the pair's rate after each second in which its coins' rates changed, oldest first, as plain HTML.
        static IResult ChartDetails(HttpRequest request)
        {
            Store store = Store.Current;
            lock (store)
            {
                (CryptoCoin target, CryptoCoin reference) = PairOf(request.Query["curr"]);
                if (target == null || reference == null)
                    return Results.NotFound();
                var rows = store.RateHistory.Where(r => r.Coin == target.CoinType || r.Coin == reference.CoinType).Select(r => r.Time).OrderBy(t => t)
                    .GroupBy(t => t.ToString("yyyy-MM-dd HH:mm:ss"))
                    .Select(g => "<tr><td>" + g.Key + "</td><td>" + Number(Math.Round(store.PairRate(target.CoinType, reference.CoinType, g.Last()), 8)) + "</td></tr>");
                return Results.Content("<html><body><h1>" + target.CoinAbbreviation + "/" + reference.CoinAbbreviation + "</h1><table><tr><th>Time</th><th>Rate</th></tr>" + string.Concat(rows) + "</table></body></html>", "text/html");
            }
        }

        static partial void MapTrade(WebApplication app)
        {
            Store store = Store.Current;
            app.MapGet("/home/ChartDetails", ChartDetails);
            Api.Handlers["Coins/GetCryptoCoins"] = (body, context) => store.Coins.Where(c => !c.Fiat).ToList();
            Api.Handlers["Coins/GetCurrencyRates"] = (body, context) => store.CurrencyRates.Select(r => new { Currency = r.Key, Rate = r.Value }).ToList();
            Api.Handlers["Coins/GetCoinRate"] = (body, context) => store.UsdRate(Read<CoinType>(body, "coinType"), DateTime.Now);
            Api.Handlers["Coins/GetOHLCCoinRates"] = (body, context) =>
            {
                GetCoinRatesOptions options = Read<GetCoinRatesOptions>(body, "options");
                (CryptoCoin target, CryptoCoin reference) = PairOf(options.Symbol);
                DateTime from = options.FromTime, to = options.ToTime;
                if (target == null || reference == null)
                    return new List<object>();
                return store.RateHistory.Where(r => (r.Coin == target.CoinType || r.Coin == reference.CoinType) && r.Time >= from && r.Time <= to)
                    .GroupBy(r => (int)((r.Time - from).Ticks / TimeSpan.TicksPerDay)).OrderBy(g => g.Key)
                    .Select(g => new { Closed = store.PairRate(target.CoinType, reference.CoinType, g.Max(r => r.Time)) }).ToList<object>();
            };
            Api.Handlers["Coins/GetCoinExchangeTypes"] = (body, context) =>
            {
                GetCoinExchangeTypeOptions options = Read<GetCoinExchangeTypeOptions>(body, "options");
                return store.Pairs.Where(p => (!options.ApplyTargetCoinType || p.TargetCoin == options.TargetCoinType) && (!options.ApplyReferenceCoinType || p.ReferenceCoin == options.ReferenceCoinType))
                    .Skip(options.PageNumber * options.PageSize).Take(options.PageSize)
                    .Select(p => new CoinExchangeType
                    {
                        TargetCoin = store.Coin(p.TargetCoin),
                        ReferenceCoin = store.Coin(p.ReferenceCoin),
                        Source = p.Source,
                        Rate = store.PairRate(p.TargetCoin, p.ReferenceCoin, DateTime.Now),
                        RateLastUpdated = store.PairRateTime(p.TargetCoin, p.ReferenceCoin)
                    }).ToList();
            };
            Api.Handlers["Exchange/GetOrders"] = (body, context) => FindOrders(Read<GetOrdersOptions>(body, "options"));
            Api.Handlers["Exchange/GetUserOrders"] = (body, context) =>
            {
                GetOrdersOptions options = Read<GetOrdersOptions>(body, "options");
                store.CheckToken(options.UserId, (string)body["token"]);
                return FindOrders(options);
            };
            Api.Handlers["Exchange/CreateOrder"] = (body, context) =>
            {
                string userId = (string)body["userId"];
                store.CheckToken(userId, (string)body["token"]);
                CoinOrder order = Read<CoinOrder>(body, "order");
                var messages = new List<(string Method, object Arg)>();
                string orderId = store.CreateOrder(userId, order, messages);
                if (orderId != "")
                    SendToPair(order.TargetCurrency, order.ReferenceCurrency, messages);
                return orderId;
            };
            Api.Handlers["Exchange/CancelOrder"] = (body, context) =>
            {
                string userId = (string)body["userId"];
                store.CheckToken(userId, (string)body["token"]);
                CoinOrder order = store.Orders.FirstOrDefault(o => o.OrderId == (string)body["orderId"] && o.UserId == userId && o.Status == OrderStatus.Open);
                if (order == null)
                    return false;
                store.Release(order, OrderStatus.Cancelled);
                SendToPair(order.TargetCurrency, order.ReferenceCurrency, new List<(string Method, object Arg)> { ("removeCancelledOrder", order.Copy()) });
                return true;
            };
            Api.Handlers["Exchange/GetUserSellOrderLimit"] = (body, context) =>
            {
                string userId = (string)body["userId"];
                store.CheckToken(userId, (string)body["token"]);
                return store.SellLimitLeft(userId);
            };
            Api.Handlers["Exchange/GetCoinCommissions"] = (body, context) => store.Coin(Read<CoinType>(body, "coinType"))?.Commissions ?? new Dictionary<OrderSide, decimal>();
        }
    }
}
