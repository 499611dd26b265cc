/*
 * Plain data holder for a currency name, its display symbol and decimal rate.
 */
namespace ElvaTor.Models
{
    public class CurrencyData
    {
        public string CurrencyName { get; set; }
        public string Symbol { get; set; }
        public decimal Rate { get; set; }
    }
}
