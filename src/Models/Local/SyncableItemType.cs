/*
 * Names each of the six kinds of server data the app syncs.
 */
namespace DravaRo.Client.Models.Local
{
    public enum SyncableItemType
    {
        AppResources,
        SalesStructure,
        LookupData,
        Customers,
        CustomersContacts,
        SalesEvents
    }
}
