namespace DravaRo.Client.UI
{
    /// <summary>
    /// The menus MenuFactory builds: the main menu and the side menu of the sales territories.
    /// </summary>
    public enum MenuType
    {
        Main,
        SalesTerritories
    }
}
