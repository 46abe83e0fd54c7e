namespace DravaRo.Client.Models
{
    /// <summary>
    /// The segments a customer belongs to; Collision and Commercial carry their segment ids.
    /// </summary>
    public enum CustomerAppType
    {
        Collision = 1,
        Commercial = 2,
        CollisionCommercial = 3
    }
}
