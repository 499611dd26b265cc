/*
 * Order data plus the filter and sort options sent with order queries. CoinOrder carries trading
 * fields alongside an Opacity value for display, and the dashboard converter reads Coins as the
 * unfilled remainder next to FilledCoins. The zero members are Buy, Limit and Open, which is what
 * a new options object carries unless changed.
 */
using System;

namespace ElvaTor.OrdersApi
{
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

    /// <summary>
    /// StatusOfOrder has no Apply flag, so it is always sent and defaults to Open.
    /// </summary>
    public enum OrderStatus
    {
        Open = 0,
        Closed = 1,
        Cancelled = 2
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
    }

    public class GetOrdersOptions
    {
        public string UserId { get; set; }
        public int PageNumber { get; set; }
        public int PageSize { get; set; }
        public OrderStatus StatusOfOrder { get; set; }
        /// <summary>
        /// Each ApplyX flag travels beside its value, and the value is sent even when the flag is
        /// false.
        /// </summary>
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
        /// <summary>
        /// Ordered-on sorting has only a direction and no Apply flag, unlike the price and coin
        /// sorts.
        /// </summary>
        public bool SortByOrderedOnAscending { get; set; }
    }
}
