namespace DravaRo.Client.Models.Requests.WonLossCustomerWizard
{
    /// <summary>
    /// What a saved win or loss does to a relationship: keep it, create it, change it or
    /// delete it. A new row is 2, as the new customer wizard sends its new rows to the same save.
    /// </summary>
    public enum EntityAction
    {
        NoAction,
        Modified,
        Created,
        Deleted
    }
}
