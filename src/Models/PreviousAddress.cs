/*
 * The three address lines of a member's earlier address, kept as plain strings.
 */
namespace IxbeVan.Models
{
    public class PreviousAddress
    {
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
    }
}
