/*
 * Plain id and name pair, separate from Customer's string State property.
 */
namespace DravaRo.Client.Models
{
    public class State
    {
        public int Id { get; set; }
        public string Name { get; set; }

        public State()
        {
        }
    }
}
