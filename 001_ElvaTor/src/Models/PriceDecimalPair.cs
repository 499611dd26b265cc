/*
 * Pairs a display title with an integer value, with no behaviour.
 */
namespace ElvaTor.Models
{
    public class PriceDecimalPair
    {
        public string Title { get; set; }
        public int Value { get; set; }
    }
}
