namespace DravaRo.Client.Models
{
    /// <summary>
    /// The sales events lists of a customer; the collision list goes by two names.
    /// </summary>
    public enum SalesEventsCategory
    {
        Collison,
        Commercial,
        Prospective = Collison
    }
}
