namespace DravaRo.Client.Models
{
    /// <summary>
    /// The segment ids App.SelectedSegment takes for the sales events calls.
    /// </summary>
    public static class ApplicationSegment
    {
        public const int CommercialAllDRAREBEX = 2;
        public const int Prospective = 1;
    }
}
