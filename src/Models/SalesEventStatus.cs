/*
 * Pairs a sales event status text with its id, both held as strings.
 */
namespace DravaRo.Client.Models
{
    public class SalesEventStatus
    {
        public string Status { get; set; }
        public string StatusID { get; set; }
    }
}
