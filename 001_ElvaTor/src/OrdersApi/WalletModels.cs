/*
 * Wallet, transaction and withdrawal data exchanged with the API. Most types are plain property
 * bags; WithdrawalRequest alone raises change notifications, and only for State and ClosedAt, so a
 * bound view updates those two in place while changes to other properties go unannounced.
 */
using System;
using System.ComponentModel;

namespace ElvaTor.OrdersApi
{
    /// <summary>
    /// Uses the same names and numbers as CoinType, 1 to 4, so casting between the two maps coin to
    /// coin by value.
    /// </summary>
    public enum WalletType
    {
        Bitkin = 1,
        Bitcoin = 2,
        USDT = 3,
        INR = 4
    }

    public enum WalletTransactionType
    {
        Received = 0,
        Sent = 1
    }

    /// <summary>
    /// Pending is 0, so a new WithdrawalRequest starts in the Pending state.
    /// </summary>
    public enum WithdrawalState
    {
        Pending = 0,
        Cancelled = 1
    }

    public class WalletBalance
    {
        /// <summary>
        /// Display code shows AvailableBalance plus PendingBalance as the total.
        /// </summary>
        public decimal AvailableBalance { get; set; }
        public decimal PendingBalance { get; set; }
    }

    public class CryptoCoinBalance
    {
        public WalletType Coin { get; set; }
        public string CoinName { get; set; }
        public string CoinAbbreviation { get; set; }
        public WalletBalance Balance { get; set; }
    }

    public class UserWallet
    {
        public string WalletAddress { get; set; }
        public string AddressType { get; set; }
        public Network Network { get; set; }
    }

    public class WithdrawFees
    {
        public decimal Fees { get; set; }
        public decimal MinimumFees { get; set; }
    }

    public class Transaction
    {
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
        /// <summary>
        /// As with order options, each Apply flag sits beside its value and both are always sent.
        /// </summary>
        public bool ApplyTransactionType { get; set; }
        public WalletTransactionType TransactionType { get; set; }
        public bool ApplyTypeOfCoin { get; set; }
        public CoinType TypeOfCoin { get; set; }
    }

    public class WithdrawalRequest : INotifyPropertyChanged
    {
        WithdrawalState state;
        DateTime? closedAt;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Id { get; set; }
        public string UserId { get; set; }
        public CoinType CoinType { get; set; }
        public decimal Amount { get; set; }
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public WithdrawalState State { get => state; set { state = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(State))); } }
        public DateTime CreatedOn { get; set; }
        public DateTime? ClosedAt { get => closedAt; set { closedAt = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ClosedAt))); } }
    }
}
