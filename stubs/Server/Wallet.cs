// Stand-in for the exchange's wallet service (orders API area "Wallets", and the fiat coins and confirmations of "Coins"): balances, deposit addresses, coin sends, transactions and bank withdrawal requests.
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using ElvaTor.Services;

namespace ElvaTor.Server
{
    public enum WalletTransactionType
    {
        Received = 0,
        Sent = 1
    }

    public enum WithdrawalState
    {
        Pending = 0,
        Cancelled = 1
    }

    public class UserWallet
    {
        [JsonIgnore]
        public string UserId { get; set; }
        [JsonIgnore]
        public CoinType Coin { get; set; }
        public string WalletAddress { get; set; }
        public string AddressType { get; set; }
        public Network Network { get; set; }
    }

    public class Transaction
    {
        [JsonIgnore]
        public string UserId { get; set; }
        public string TransactionId { get; set; }
        public WalletTransactionType TransactionType { get; set; }
        public CoinType TypeOfCoin { get; set; }
        public decimal Amount { get; set; }
        public string ReceiverAddress { get; set; }
        public DateTime TransactionTime { get; set; }
    }

    public class GetTransactionOptions
    {
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public bool ApplyTransactionType { get; set; }
        public WalletTransactionType TransactionType { get; set; }
        public bool ApplyTypeOfCoin { get; set; }
        public CoinType TypeOfCoin { get; set; }
    }

    public class WithdrawalRequest
    {
        public string Id { get; set; }
        public string UserId { get; set; }
        public CoinType CoinType { get; set; }
        public decimal Amount { get; set; }
        public WithdrawalState State { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? ClosedAt { get; set; }
        [JsonIgnore]
        public decimal Held { get; set; }
    }

    public partial class Store
    {
        public List<UserWallet> Wallets { get; } = new List<UserWallet>();
        public List<Transaction> Transactions { get; } = new List<Transaction>();
        public List<WithdrawalRequest> WithdrawalRequests { get; } = new List<WithdrawalRequest>();

        public UserWallet Wallet(string userId, CoinType coin, Network network)
        {
            UserWallet wallet = Wallets.FirstOrDefault(w => w.UserId == userId && w.Coin == coin && w.Network == network);
            if (wallet == null)
            {
                string address;
                do
                    address = NewAddress(coin, network);
                while (Wallets.Any(w => w.WalletAddress == address));
                Wallets.Add(wallet = new UserWallet { UserId = userId, Coin = coin, Network = network, WalletAddress = address, AddressType = "new" });
            }
            return wallet;
        }

        /// <summary>
        /// Each address is random characters in the network's outward shape, not derived from any
        /// key, and is unique only among this store's wallets; real bc1 and Tron addresses end in a
        /// checksum over their data, which these random tails do not compute, so a real wallet or
        /// chain would reject nearly all of them.
        /// </summary>
        string NewAddress(CoinType coin, Network network)
        {
            switch (network)
            {
                case Network.Ethereum:
                case Network.BinanceSC:
                case Network.EvviRa:
                    return "0x" + Convert.ToHexString(RandomNumberGenerator.GetBytes(20)).ToLowerInvariant();
                case Network.Tron:
                    return "T" + RandomNumberGenerator.GetString("123456789ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz", 33);
                default:
                    return (coin == CoinType.Bitcoin ? "bc1q" : Coin(coin).CoinAbbreviation.ToLowerInvariant() + "1q") + RandomNumberGenerator.GetString("qpzry9x8gf2tvdw0s3jn54khce6mua7l", 38);
            }
        }

        public static decimal Fee(CryptoCoin coin, decimal amount)
        {
            return Math.Max(amount * coin.WithdrawFees.Fees / 100, coin.WithdrawFees.MinimumFees);
        }

        public Transaction Record(string userId, WalletTransactionType type, CoinType coin, decimal amount, string address)
        {
            var transaction = new Transaction { UserId = userId, TransactionId = Convert.ToHexString(RandomNumberGenerator.GetBytes(32)).ToLowerInvariant(), TransactionType = type, TypeOfCoin = coin, Amount = amount, ReceiverAddress = address, TransactionTime = DateTime.Now };
            Transactions.Add(transaction);
            return transaction;
        }
    }

    public static partial class ServerHost
    {
        static User WalletUser(JsonNode body)
        {
            return Store.Current.CheckToken((string)body["userId"], (string)body["token"]);
        }

        static CryptoCoin WalletCoin(JsonNode node)
        {
            return Store.Current.Coin((CoinType)(int)node) ?? throw new ArgumentException("Unknown coin");
        }

        static object WalletBalance(string userId, CoinType coin)
        {
            Balance balance = Store.Current.Balance(userId, coin);
            return new { AvailableBalance = balance.Available, PendingBalance = balance.Pending };
        }

        static partial void MapWallet(WebApplication app)
        {
            Api.Handlers["Coins/GetFiatCoins"] = (body, context) => Store.Current.Coins.Where(c => c.Fiat).ToList();
            Api.Handlers["Coins/GetRequiredCoinConfirmations"] = (body, context) => Store.Current.Coin((CoinType)(int)body["coinType"])?.Confirmations ?? -1;
            Api.Handlers["Wallets/GetUserWalletBalances"] = (body, context) =>
            {
                User user = WalletUser(body);
                return Store.Current.Coins.Select(c => new { Coin = c.CoinType, c.CoinName, c.CoinAbbreviation, Balance = WalletBalance(user.Id, c.CoinType) }).ToList();
            };
            Api.Handlers["Wallets/GetUserWalletBalance"] = (body, context) => WalletBalance(WalletUser(body).Id, WalletCoin(body["coinType"]).CoinType);
            Api.Handlers["Wallets/GetUserWallet"] = (body, context) =>
            {
                User user = WalletUser(body);
                CryptoCoin coin = WalletCoin(body["coinType"]);
                int network = (int?)body["network"] ?? -1;
                var networks = coin.Networks.Count > 0 ? coin.Networks : new List<Network> { Network.Own };
                if (network >= 0)
                    return networks.Contains((Network)network) ? new List<UserWallet> { Store.Current.Wallet(user.Id, coin.CoinType, (Network)network) } : new List<UserWallet>();
                return networks.Select(n => Store.Current.Wallet(user.Id, coin.CoinType, n)).ToList();
            };
            Api.Handlers["Wallets/GetCoinWithdrawFees"] = (body, context) =>
            {
                WalletUser(body);
                return WalletCoin(body["walletType"]).WithdrawFees;
            };
            Api.Handlers["Wallets/SendCoin"] = (body, context) =>
            {
                User user = WalletUser(body);
                CryptoCoin coin = WalletCoin(body["coinType"]);
                string address = ((string)body["address"])?.Trim();
                var network = (Network)(int)body["network"];
                decimal amount = (decimal)body["amount"];
                Balance balance = Store.Current.Balance(user.Id, coin.CoinType);
                decimal fee = Store.Fee(coin, amount);
                if (coin.Fiat || amount <= 0 || string.IsNullOrEmpty(address) || !(coin.Networks.Count > 0 ? coin.Networks.Contains(network) : network == Network.Own) || balance.Available < amount + fee)
                    return "";
                balance.Available -= amount + fee;
                Transaction sent = Store.Current.Record(user.Id, WalletTransactionType.Sent, coin.CoinType, amount, address);
                UserWallet receiver = Store.Current.Wallets.FirstOrDefault(w => w.WalletAddress == address && w.Coin == coin.CoinType && w.Network == network);
                if (receiver != null)
                {
                    Store.Current.Balance(receiver.UserId, coin.CoinType).Available += amount;
                    Store.Current.Record(receiver.UserId, WalletTransactionType.Received, coin.CoinType, amount, address);
                }
                return sent.TransactionId;
            };
            Api.Handlers["Wallets/GetWalletTransactions"] = (body, context) =>
            {
                User user = WalletUser(body);
                GetTransactionOptions options = Read<GetTransactionOptions>(body, "options");
                return Store.Current.Transactions
                    .Where(t => t.UserId == user.Id && (!options.ApplyTypeOfCoin || t.TypeOfCoin == options.TypeOfCoin) && (!options.ApplyTransactionType || t.TransactionType == options.TransactionType))
                    .OrderByDescending(t => t.TransactionTime).Skip(options.PageNumber * options.PageSize).Take(options.PageSize).ToList();
            };
            Api.Handlers["Wallets/CreatewithdrawalRequest"] = (body, context) =>
            {
                User user = WalletUser(body);
                WithdrawalRequest request = Read<WithdrawalRequest>(body, "request");
                CryptoCoin coin = Store.Current.Coin(request.CoinType);
                if (request.UserId != user.Id || coin == null || !coin.Fiat || request.Amount <= 0 || user.BankDetails?.Status != BankStatus.Accepted)
                    return false;
                Balance balance = Store.Current.Balance(user.Id, coin.CoinType);
                decimal held = request.Amount + Store.Fee(coin, request.Amount);
                if (balance.Available < held)
                    return false;
                balance.Available -= held;
                balance.Pending += held;
                Store.Current.WithdrawalRequests.Add(new WithdrawalRequest { Id = Guid.NewGuid().ToString("N"), UserId = user.Id, CoinType = coin.CoinType, Amount = request.Amount, State = WithdrawalState.Pending, CreatedOn = DateTime.Now, Held = held });
                return true;
            };
            Api.Handlers["Wallets/CancelWithdrawalRequest"] = (body, context) =>
            {
                User user = WalletUser(body);
                string id = Read<WithdrawalRequest>(body, "request").Id;
                WithdrawalRequest request = Store.Current.WithdrawalRequests.FirstOrDefault(r => r.Id == id && r.UserId == user.Id && r.State == WithdrawalState.Pending);
                if (request == null)
                    return false;
                request.State = WithdrawalState.Cancelled;
                request.ClosedAt = DateTime.Now;
                Balance balance = Store.Current.Balance(user.Id, request.CoinType);
                balance.Pending -= request.Held;
                balance.Available += request.Held;
                return true;
            };
            Api.Handlers["Wallets/GetWithdrawalRequests"] = (body, context) =>
            {
                User user = WalletUser(body);
                int pageNumber = (int)body["pageNumber"], pageSize = (int)body["pageSize"];
                return Store.Current.WithdrawalRequests.Where(r => r.UserId == user.Id).OrderByDescending(r => r.CreatedOn).Skip(pageNumber * pageSize).Take(pageSize).ToList();
            };
        }
    }
}
