namespace DravaRo.Client.Models.Local
{
    /// <summary>
    /// The levels of the sales structure, from the top: segment, zone, region, territory.
    /// </summary>
    public enum SalesStructureItemType
    {
        Segment,
        Zone,
        Region,
        Territory
    }
}
