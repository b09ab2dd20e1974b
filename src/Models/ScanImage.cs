/*
 * Data holder for one scanned image: its id, action and scan date.
 */
namespace IxbeVan.Models
{
    public class ScanImage
    {
        public string ImageID { get; set; }
        public string Action { get; set; }
        public DateTime ScanDate { get; set; }
    }
}
