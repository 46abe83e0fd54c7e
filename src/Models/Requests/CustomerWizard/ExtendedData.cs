/*
 * Optional numeric customer figures for a request; nullable longs let an unset figure be sent as
 * null instead of 0.
 */
namespace DravaRo.Client.Models.Requests.CustomerWizard
{
    public class ExtendedData
    {
        public string ValueAddedTaxId { get; set; }

        public long? MonthlyCarsPerShop { get; set; }

        public long? ShopValue { get; set; }

        public long? DistributorSales { get; set; }

        public long? EstimatedYearlyJobberPurchases { get; set; }
    }
}
