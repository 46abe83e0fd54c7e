namespace DravaRo.Client.Models
{
    public enum SalesEventsCategory
    {
        Collison,
        Commercial,
        Prospective
    }
}
