/*
 * Data shapes for coins, exchange pairs, rates and the option objects sent with coin queries. All
 * are plain auto-properties with no validation, and GetCoinExchangeTypeOptions pairs each
 * coin-type filter value with an Apply flag.
 */
using System;
using System.Collections.Generic;

namespace ElvaTor.OrdersApi
{
    /// <summary>
    /// Numbering starts at 1, so default(CoinType), as in a freshly created options object, matches
    /// no named coin.
    /// </summary>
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

    /// <summary>
    /// Only OneDay is defined and it is 0, so a new GetCoinRatesOptions already asks for daily
    /// density.
    /// </summary>
    public enum CoinRateDensity
    {
        OneDay = 0
    }

    public class CryptoCoin
    {
        public CoinType CoinType { get; set; }
        public string CoinName { get; set; }
        public string CoinAbbreviation { get; set; }
        public List<Network> Networks { get; set; }
    }

    public class CurrencyRate
    {
        public string Currency { get; set; }
        public double Rate { get; set; }
    }

    public class CoinExchangeType
    {
        public CryptoCoin TargetCoin { get; set; }
        public CryptoCoin ReferenceCoin { get; set; }
        public string Source { get; set; }
        /// <summary>
        /// Rate is decimal here while CurrencyRate.Rate is double, so mixing the two needs an
        /// explicit cast.
        /// </summary>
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
        public CoinRateDensity RateDensity { get; set; }
    }

    public class OHLCCoinRate
    {
        public decimal Closed { get; set; }
    }
}
