// Stand-in for the exchange's trading database: coins, pairs, coin rates, balances and orders, with the matching of crossing orders.
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace ElvaTor.Server
{
    public enum CoinType
    {
        Bitkin = 1,
        Bitcoin = 2,
        USDT = 3,
        INR = 4
    }

    public enum Network
    {
        Own = 0,
        Ethereum = 1,
        BinanceSC = 2,
        Tron = 3,
        EvviRa = 4
    }

    public enum OrderSide
    {
        Buy = 0,
        Sell = 1
    }

    public enum OrderType
    {
        Limit = 0,
        Market = 1,
        StopLimit = 2
    }

    public enum OrderStatus
    {
        Open = 0,
        Closed = 1,
        Cancelled = 2
    }

    public class WithdrawFees
    {
        public decimal Fees { get; set; }
        public decimal MinimumFees { get; set; }
    }

    public class CryptoCoin
    {
        public CoinType CoinType { get; set; }
        public string CoinName { get; set; }
        public string CoinAbbreviation { get; set; }
        public List<Network> Networks { get; set; } = new List<Network>();
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
        public bool Fiat { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public int? Confirmations { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public WithdrawFees WithdrawFees { get; set; }
        [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
        public Dictionary<OrderSide, decimal> Commissions { get; set; }
    }

    public class Pair
    {
        public CoinType TargetCoin { get; set; }
        public CoinType ReferenceCoin { get; set; }
        public string Source { get; set; }
    }

    public class CoinRate
    {
        public CoinType Coin { get; set; }
        public decimal Rate { get; set; }
        public DateTime Time { get; set; }
    }

    public class CoinOrder
    {
        public string OrderId { get; set; }
        public string UserId { get; set; }
        public DateTime OrderDate { get; set; }
        public OrderSide OrderSide { get; set; }
        public OrderType OrderType { get; set; }
        public OrderStatus Status { get; set; }
        public CoinType TargetCurrency { get; set; }
        public CoinType ReferenceCurrency { get; set; }
        public string Symbol { get; set; }
        public string ExchangeSource { get; set; }
        public decimal Price { get; set; }
        public decimal Coins { get; set; }
        public decimal FilledCoins { get; set; }
        public decimal Fees { get; set; }
        public double Opacity { get; set; }
        [JsonIgnore]
        public decimal Locked { get; set; }

        public CoinOrder Copy()
        {
            return (CoinOrder)MemberwiseClone();
        }
    }

    public class Balance
    {
        public decimal Available { get; set; }
        public decimal Pending { get; set; }
        public decimal Total => Available + Pending;
    }

    public partial class Store
    {
        public const decimal DailyBitkinSellLimit = 1000;

        public List<CryptoCoin> Coins { get; } = Seed["coins"].Deserialize<List<CryptoCoin>>(SeedOptions);
        public List<Pair> Pairs { get; } = Seed["pairs"].Deserialize<List<Pair>>(SeedOptions);
        public Dictionary<string, double> CurrencyRates { get; } = Seed["currencyRates"].Deserialize<Dictionary<string, double>>(SeedOptions);
        public List<CoinRate> RateHistory { get; } = Seed["rates"].Deserialize<Dictionary<CoinType, decimal>>(SeedOptions).Select(r => new CoinRate { Coin = r.Key, Rate = r.Value, Time = DateTime.Now }).ToList();
        public Dictionary<(string UserId, CoinType Coin), Balance> Balances { get; } = SeedBalances();
        public List<CoinOrder> Orders { get; } = new List<CoinOrder>();

        static Dictionary<(string, CoinType), Balance> SeedBalances()
        {
            var balances = new Dictionary<(string, CoinType), Balance>();
            foreach (var user in Seed["balances"].AsObject())
                foreach (var coin in user.Value.Deserialize<Dictionary<CoinType, decimal>>(SeedOptions))
                    balances[(user.Key, coin.Key)] = new Balance { Available = coin.Value };
            return balances;
        }

        public Balance Balance(string userId, CoinType coinType)
        {
            if (!Balances.TryGetValue((userId, coinType), out Balance balance))
                Balances[(userId, coinType)] = balance = new Balance();
            return balance;
        }

        public CryptoCoin Coin(CoinType coinType)
        {
            return Coins.FirstOrDefault(c => c.CoinType == coinType);
        }

        public Pair FindPair(CoinType target, CoinType reference)
        {
            return Pairs.FirstOrDefault(p => p.TargetCoin == target && p.ReferenceCoin == reference);
        }

        public decimal UsdRate(CoinType coinType, DateTime at)
        {
            CoinRate rate = RateHistory.LastOrDefault(r => r.Coin == coinType && r.Time <= at) ?? RateHistory.FirstOrDefault(r => r.Coin == coinType);
            if (rate != null)
                return rate.Rate;
            CryptoCoin coin = Coin(coinType);
            return coin != null && coin.Fiat && CurrencyRates.TryGetValue(coin.CoinAbbreviation, out double perUsd) ? 1 / (decimal)perUsd : 0;
        }

        public decimal PairRate(CoinType target, CoinType reference, DateTime at)
        {
            decimal referenceRate = UsdRate(reference, at);
            return referenceRate == 0 ? 0 : UsdRate(target, at) / referenceRate;
        }

        public DateTime PairRateTime(CoinType target, CoinType reference)
        {
            return RateHistory.Where(r => r.Coin == target || r.Coin == reference).Select(r => r.Time).DefaultIfEmpty(DateTime.Now).Max();
        }

        public decimal Commission(CoinType coinType, OrderSide side)
        {
            return Coin(coinType)?.Commissions?.GetValueOrDefault(side) ?? 0;
        }

        public decimal SellLimitLeft(string userId)
        {
            return DailyBitkinSellLimit - Orders.Where(o => o.UserId == userId && o.OrderSide == OrderSide.Sell && o.TargetCurrency == CoinType.Bitkin && o.OrderDate.Date == DateTime.Today)
                .Sum(o => o.FilledCoins + (o.Status == OrderStatus.Open ? o.Coins : 0));
        }

        public string CreateOrder(string userId, CoinOrder order, List<(string Method, object Arg)> messages)
        {
            if (order == null || order.UserId != userId || order.Coins <= 0 || order.Price <= 0 || FindPair(order.TargetCurrency, order.ReferenceCurrency) == null)
                return "";
            bool buy = order.OrderSide == OrderSide.Buy;
            decimal locked = buy ? (order.Coins + order.Coins * Commission(order.TargetCurrency, OrderSide.Buy) / 100) * order.Price : order.Coins;
            Balance funds = Balance(userId, buy ? order.ReferenceCurrency : order.TargetCurrency);
            if (funds.Available < locked || !buy && order.TargetCurrency == CoinType.Bitkin && order.Coins > SellLimitLeft(userId))
                return "";
            if (order.OrderType == OrderType.Market && !Crossing(order).Any())
                return "";
            if (order.OrderType == OrderType.Market && buy)
                locked = funds.Available;
            funds.Available -= locked;
            funds.Pending += locked;
            order.OrderId = Guid.NewGuid().ToString("N");
            order.OrderDate = DateTime.Now;
            order.Status = OrderStatus.Open;
            order.FilledCoins = 0;
            order.Fees = 0;
            order.Locked = locked;
            Orders.Add(order);
            decimal paid = 0;
            foreach (CoinOrder resting in Crossing(order).ToList())
            {
                decimal quantity = Math.Min(order.Coins, resting.Coins);
                if (buy)
                    quantity = Math.Min(quantity, Math.Round(order.Locked / (resting.Price * (1 + Commission(order.TargetCurrency, OrderSide.Buy) / 100)), 8, MidpointRounding.ToZero));
                if (quantity <= 0 || order.Status != OrderStatus.Open)
                    break;
                Fill(buy ? order : resting, buy ? resting : order, resting.Price, quantity);
                paid += quantity * resting.Price;
                messages.Add(("addCompletedOrder", new CoinOrder { OrderId = resting.OrderId, UserId = resting.UserId, OrderSide = resting.OrderSide, Price = resting.Price, Coins = quantity, TargetCurrency = order.TargetCurrency, ReferenceCurrency = order.ReferenceCurrency }));
                messages.Add(("updateNewCoinRate", RateHistory.Last()));
            }
            if (order.OrderType == OrderType.Market && order.FilledCoins > 0)
                order.Price = Math.Round(paid / order.FilledCoins, 8); // what a market order filled at, on average
            if (order.Status == OrderStatus.Open && order.OrderType == OrderType.Market)
                Release(order, OrderStatus.Cancelled);
            if (order.Status == OrderStatus.Open)
                messages.Add(("addNewOrder", order.Copy()));
            return order.OrderId;
        }

        IEnumerable<CoinOrder> Crossing(CoinOrder order)
        {
            bool market = order.OrderType == OrderType.Market;
            var opposite = Orders.Where(o => o.Status == OrderStatus.Open && o != order && o.OrderSide != order.OrderSide && o.TargetCurrency == order.TargetCurrency && o.ReferenceCurrency == order.ReferenceCurrency);
            return order.OrderSide == OrderSide.Buy
                ? opposite.Where(o => market || o.Price <= order.Price).OrderBy(o => o.Price).ThenBy(o => o.OrderDate)
                : opposite.Where(o => market || o.Price >= order.Price).OrderByDescending(o => o.Price).ThenBy(o => o.OrderDate);
        }

        void Fill(CoinOrder buy, CoinOrder sell, decimal price, decimal quantity)
        {
            decimal cost = quantity * price;
            decimal buyFee = cost * Commission(buy.TargetCurrency, OrderSide.Buy) / 100;
            decimal sellFee = cost * Commission(sell.TargetCurrency, OrderSide.Sell) / 100;
            Balance(buy.UserId, buy.ReferenceCurrency).Pending -= cost + buyFee;
            buy.Locked -= cost + buyFee;
            Balance(buy.UserId, buy.TargetCurrency).Available += quantity;
            Balance(sell.UserId, sell.TargetCurrency).Pending -= quantity;
            sell.Locked -= quantity;
            Balance(sell.UserId, sell.ReferenceCurrency).Available += cost - sellFee;
            buy.Fees += buyFee;
            sell.Fees += sellFee;
            foreach (CoinOrder order in new[] { buy, sell })
            {
                order.Coins -= quantity;
                order.FilledCoins += quantity;
                if (order.Coins == 0)
                    Release(order, OrderStatus.Closed);
            }
            DateTime now = DateTime.Now;
            RateHistory.Add(new CoinRate { Coin = buy.TargetCurrency, Rate = price * UsdRate(buy.ReferenceCurrency, now), Time = now });
        }

        public void Release(CoinOrder order, OrderStatus status)
        {
            order.Status = status;
            Balance funds = Balance(order.UserId, order.OrderSide == OrderSide.Buy ? order.ReferenceCurrency : order.TargetCurrency);
            funds.Pending -= order.Locked;
            funds.Available += order.Locked;
            order.Locked = 0;
        }
    }
}
