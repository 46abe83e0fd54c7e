namespace DravaRo.Client.Models.Requests.WonLossCustomerWizard
{
    /// <summary>
    /// What a saved win or loss does to a relationship: keep it, create it, change it or
    /// delete it.
    /// </summary>
    public enum EntityAction
    {
        NoAction,
        Created,
        Modified,
        Deleted
    }
}
