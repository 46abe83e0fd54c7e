/*
 * The four lookup lists: states, customer types, and collision and commercial shop types.
 */
namespace DravaRo.Client.Models.Local
{
    public enum LookupDataType
    {
        State,
        CustomerType,
        CollisionShopType,
        CommercialShopType
    }
}
