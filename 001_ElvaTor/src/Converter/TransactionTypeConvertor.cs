/*
 * Shows a transaction type as its enum name, via CoinTypeTextConvertor unchanged.
 */
namespace ElvaTor.Converter
{
    public class TransactionTypeConvertor : CoinTypeTextConvertor
    {
    }
}
