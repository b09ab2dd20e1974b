/*
 * Holds one discount's percentage text, description and code, all as strings.
 */
namespace IxbeVan.Models
{
    public class Discounts
    {
        public string PercentageText { get; set; }
        public string DiscountDescription { get; set; }
        public string DiscountCode { get; set; }
    }
}
