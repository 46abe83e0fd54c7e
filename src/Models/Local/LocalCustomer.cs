/*
 * A SQLite row caching one customer's address, type, status, target flags, location and sales
 * figures for local use. Only the three yearly-value strings raise PropertyChanged, through
 * SetProperty; every other property is a plain auto-property that bindings are not told about. The
 * technician count and annual shop sales each carry their own updated time, pending-changes flag
 * and pushed time.
 */
using MvvmHelpers;
using SQLite;
using System;

namespace DravaRo.Client.Models.Local
{
    public class LocalCustomer : ObservableObject
    {
        private string distributorEstimatedYearlySales;
        private string estimatedYearlyPurchasesAtDistributor;
        private string yearlyValueAtDRAREBEXJobberCost;

        /// <summary>
        /// Local key that sqlite-net assigns on insert; it is separate from CtsId.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int Id { get; set; }

        /// <summary>
        /// Indexed so lookups by this id avoid a full table scan.
        /// </summary>
        [Indexed]
        public int CtsId { get; set; }

        /// <summary>
        /// The only indexed text column, so queries filtering on it can use the index.
        /// </summary>
        [Indexed]
        public string CustomerFirstName { get; set; }
        public string Address { get; set; }

        public string City { get; set; }

        public string State { get; set; }

        public string Zip { get; set; }

        public string ZipExt { get; set; }

        public string Phone { get; set; }

        public string CustomerTypeName { get; set; }

        public string CustomerTypeId { get; set; }

        public string CustomerCountry { get; set; }

        public string Status { get; set; }

        public string StatusValue { get; set; }

        public string StatusId { get; set; }

        public bool ApprovedCollisionTarget { get; set; }

        public bool ApprovedCommercialTarget { get; set; }

        public bool UnapprovedCollisionTarget { get; set; }

        public bool UnapprovedCommercialTarget { get; set; }

        public string Distributors { get; set; }

        public string PaintLines { get; set; }


        public CustomerAppType AppType { get; set; }

        public string Target { get; set; }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        /// <summary>
        /// SetProperty updates the backing field and raises PropertyChanged only when the value
        /// differs.
        /// </summary>
        public string DistributorEstimatedYearlySales
        {
            get => distributorEstimatedYearlySales;
            set => SetProperty(ref distributorEstimatedYearlySales, value);
        }

        /// <summary>
        /// Stored as its own column next to the value it names; nothing here links the two.
        /// </summary>
        public bool ShowDistributorEstimatedYearlySales{ get; set; }

        public string EstimatedYearlyPurchasesAtDistributor
        {
            get => estimatedYearlyPurchasesAtDistributor;
            set => SetProperty(ref estimatedYearlyPurchasesAtDistributor, value);
        }

        public bool ShowEstimatedYearlyPurchasesAtDistributor { get; set; }

        public string YearlyValueAtDRAREBEXJobberCost
        {
            get => yearlyValueAtDRAREBEXJobberCost;
            set => SetProperty(ref yearlyValueAtDRAREBEXJobberCost, value);
        }

        public bool ShowYearlyValueAtDRAREBEXJobberCost { get; set; }

        public int NumberOfTechnicians
        {
            get;
            set;
        }

        public float AnnualShopSales
        {
            get;
            set;
        }

        /// <summary>
        /// Timestamp, flag and pushed time for NumberOfTechnicians are separate columns that
        /// callers must keep consistent; this class sets none of them.
        /// </summary>
        public DateTime NumberOfTechsUpdatedAtUtc
        {
            get;
            set;
        }

        public bool NumberOfTechsHasPendingChanges
        {
            get;
            set;
        }

        public DateTime NumberOfTechsPushedAtUtc
        {
            get;
            set;
        }

        /// <summary>
        /// Same trio for AnnualShopSales, kept apart from the technician fields so each value can
        /// be tracked on its own.
        /// </summary>
        public DateTime AnnualShopSalesUpdatedAtUtc
        {
            get;
            set;
        }

        public bool AnnualShopSalesHasPendingChanges
        {
            get;
            set;
        }

        public DateTime AnnualShopSalesPushedAtUtc
        {
            get;
            set;
        }
    }
}
