/*
 * Holds mailing instruction values as plain strings: three address lines, start and end dates, and
 * a mail frequency.
 */
namespace IxbeVan.Models
{
    public class MailingInstruction
    {
        public string address1 { get; set; }
        public string address2 { get; set; }
        public string address3 { get; set; }
        public string startdate { get; set; }
        public string enddate { get; set; }
        public string mailfrequency { get; set; }
    }
}
