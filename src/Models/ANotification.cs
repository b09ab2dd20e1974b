/*
 * Holds the display text of one notification: title, subtitle, body and a time string.
 */
namespace IxbeVan.Models
{
    public class ANotification
    {
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string Body { get; set; }
        public string Time { get; set; }

        public ANotification()
        {
        }
    }
}
