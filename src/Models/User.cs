/*
 * Member fields kept in App.user; the dates are held as strings.
 */
namespace IxbeVan.Models
{
    public class User
    {
        public int memid { get; set; }
        public string ExpireDt { get; set; }
        public string firstexpiredt { get; set; }
    }
}
