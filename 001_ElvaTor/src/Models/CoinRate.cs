/*
 * Holds one coin's rate at a point in time; Coin defaults to CoinType.Bitkin.
 */
using System;
using static ElvaTor.OrdersApi.ExchangeClient;
using ElvaTor.OrdersApi;

namespace ElvaTor.Models
{
    public class CoinRate
    {
        public CoinType Coin { get; set; } = CoinType.Bitkin;
        public decimal Rate { get; set; }
        public DateTime Time { get; set; }
    }
}
