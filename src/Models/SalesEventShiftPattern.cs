namespace DravaRo.Client.Models
{
    /// <summary>
    /// A shift pattern of a UK and Ireland sales event; Name completes the string key
    /// "ShiftPattern" + Name.
    /// </summary>
    public class SalesEventShiftPattern
    {
        public SalesEventShiftPattern(int id, string name)
        {
            Id = id;
            Name = name;
        }

        public int Id { get; }

        public string Name { get; }
    }
}
