/*
 * Plain data holder for a country's name, dialling code and country code.
 */
namespace ElvaTor.Models
{
    public class CountryDetail
    {
        public string Name { get; set; }
        public string DialCode { get; set; }
        public string CountryCode { get; set; }
    }
}
