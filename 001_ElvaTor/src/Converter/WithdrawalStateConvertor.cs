/*
 * Shows a withdrawal state as its enum name, via CoinTypeTextConvertor unchanged.
 */
namespace ElvaTor.Converter
{
    public class WithdrawalStateConvertor : CoinTypeTextConvertor
    {
    }
}
