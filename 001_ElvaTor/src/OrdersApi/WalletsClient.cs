/*
 * Wraps the wallet calls of the orders API. Each method packs its arguments into an anonymous
 * object and hands it to OrdersApiRequest.PostAsync, together with the HttpClient given to the
 * constructor and the fixed area name. It returns that task without awaiting it, so the caller
 * awaits the typed reply. Nothing is kept between calls except the HttpClient.
 */
using System.Collections.ObjectModel;
using System.Net.Http;
using System.Threading.Tasks;

namespace ElvaTor.OrdersApi
{
    public class WalletsClient
    {
        /// <summary>
        /// Every method below uses this one area name.
        /// </summary>
        const string Area = "Wallets";
        /// <summary>
        /// Supplied by the caller and never disposed here; this class only borrows it.
        /// </summary>
        readonly HttpClient httpClient;

        public WalletsClient(HttpClient httpClient)
        {
            this.httpClient = httpClient;
        }

        public Task<ObservableCollection<CryptoCoinBalance>> GetUserWalletBalancesAsync(string userId, string token)
        {
            // An anonymous object takes its member names from the parameter names, so renaming a
            // parameter in any of these methods also renames that member of the payload.
            return OrdersApiRequest.PostAsync<ObservableCollection<CryptoCoinBalance>>(httpClient, Area, new { userId, token });
        }

        public Task<WalletBalance> GetUserWalletBalanceAsync(string userId, CoinType coinType, string token)
        {
            return OrdersApiRequest.PostAsync<WalletBalance>(httpClient, Area, new { userId, coinType, token });
        }

        /// <summary>
        /// network is a nullable int here, while SendCoinAsync takes the Network enum.
        /// </summary>
        public Task<ObservableCollection<UserWallet>> GetUserWalletAsync(string userId, int? network, CoinType coinType, string token)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<UserWallet>>(httpClient, Area, new { userId, network, coinType, token });
        }

        public Task<WithdrawFees> GetCoinWithdrawFeesAsync(WalletType walletType, string userId, string token)
        {
            return OrdersApiRequest.PostAsync<WithdrawFees>(httpClient, Area, new { walletType, userId, token });
        }

        public Task<string> SendCoinAsync(string userId, string address, Network network, CoinType coinType, decimal amount, string token)
        {
            return OrdersApiRequest.PostAsync<string>(httpClient, Area, new { userId, address, network, coinType, amount, token });
        }

        public Task<ObservableCollection<Transaction>> GetWalletTransactionsAsync(string userId, string token, GetTransactionOptions options)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<Transaction>>(httpClient, Area, new { userId, token, options });
        }

        public Task<bool> CreatewithdrawalRequestAsync(string userId, string token, WithdrawalRequest request)
        {
            return OrdersApiRequest.PostAsync<bool>(httpClient, Area, new { userId, token, request });
        }

        public Task<bool> CancelWithdrawalRequestAsync(string userId, string token, WithdrawalRequest request)
        {
            return OrdersApiRequest.PostAsync<bool>(httpClient, Area, new { userId, token, request });
        }

        /// <summary>
        /// The paging values go through unchecked; no range is enforced here.
        /// </summary>
        public Task<ObservableCollection<WithdrawalRequest>> GetWithdrawalRequestsAsync(string userId, int pageNumber, int pageSize, string token)
        {
            return OrdersApiRequest.PostAsync<ObservableCollection<WithdrawalRequest>>(httpClient, Area, new { userId, pageNumber, pageSize, token });
        }
    }
}
