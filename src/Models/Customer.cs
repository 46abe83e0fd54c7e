/*
 * Holds one sales account's identity, address, map position and a block of survey-style values.
 * Most values go through ObservableObject.SetProperty, so bound views hear when a value actually
 * changes. Auto-properties such as ID, Latitude, the target flags and every Show flag raise no
 * notification, and neither do the derived strings, so a view bound to LocationInfo or
 * TargetStatus won't refresh when City or a flag changes. The derived properties rebuild their
 * text on each read: location, localized target labels, name with address, and a distance whose
 * unit depends on the logged-in user's country. ShallowCopy duplicates the object but shares its
 * collections.
 */
using MvvmHelpers;
using DravaRo.Client.UI.Localization;
using DravaRo.Client.UI;
using System;
using System.Diagnostics.CodeAnalysis;
using DravaRo.Client.Helpers;

namespace DravaRo.Client.Models
{
    /// <summary>
    /// sales account model
    /// </summary>
    public class Customer : ObservableObject
    {
        /// <summary>
        /// Plain auto-property, so assigning it raises no PropertyChanged, unlike the
        /// SetProperty-backed members below.
        /// </summary>
        public int ID { get; set; }
        private string customerName;
        public string CustomerName
        {
            get
            {
                return customerName;
            }
            set
            {
                // SetProperty stores the value and raises PropertyChanged only when it differs
                // from the current one; DetailsForSalesEvent reads this value but gets no
                // notification of its own.
                SetProperty(ref customerName, value);
            }
        }
        private string customerFirstName;
        public string CustomerFirstName
        {
            get
            {
                return customerFirstName;
            }
            set
            {
                SetProperty(ref customerFirstName, value);
            }
        }
        private string address;
        public string Address
        {
            get
            {
                return address;
            }
            set
            {
                SetProperty(ref address, value);
            }
        }
        /// <summary>
        /// AddressId and CustomerCountryID are ints while StateId below is a string, so each needs
        /// its own type when values are mapped in or out.
        /// </summary>
        private int addressId;
        public int AddressId
        {
            get
            {
                return addressId;
            }
            set
            {
                SetProperty(ref addressId, value);
            }
        }
        private string city;
        public string City
        {
            get
            {
                return city;
            }
            set
            {
                SetProperty(ref city, value);
            }
        }
        private string customerCountry;
        public string CustomerCountry
        {
            get
            {
                return customerCountry;
            }
            set
            {
                SetProperty(ref customerCountry, value);
            }
        }
        private int _customerCountryID;
        public int CustomerCountryID
        {
            get
            {
                return _customerCountryID;
            }
            set
            {
                SetProperty(ref _customerCountryID, value);
            }
        }
        /// <summary>
        /// LocationInfo reads this as this.State; the separate Models.State class, which holds an
        /// Id and Name, is not used by this class.
        /// </summary>
        private string state;
        public string State
        {
            get
            {
                return state;
            }
            set
            {
                SetProperty(ref state, value);
            }
        }
        private string stateId;
        public string StateId
        {
            get
            {
                return stateId;
            }
            set
            {
                SetProperty(ref stateId, value);
            }
        }
        private string zip;
        public string Zip
        {
            get
            {
                return zip;
            }
            set
            {
                SetProperty(ref zip, value);
            }
        }
        private string zipExt;
        public string ZipExt
        {
            get
            {
                return zipExt;
            }
            set
            {
                SetProperty(ref zipExt, value);
            }
        }
        /// <summary>
        /// Null means no distance is known, and DistanceFormatted then shows "N/A" instead of a
        /// number.
        /// </summary>
        private float? distance;
        public float? Distance
        {
            get
            {
                return distance;
            }
            set
            {
                SetProperty(ref distance, value);
            }
        }
        private string target;
        public string Target
        {
            get
            {
                return target;
            }
            set
            {
                SetProperty(ref target, value);
            }
        }
        /// <summary>
        /// From here to AppType the members are plain auto-properties with no change notification.
        /// </summary>
        public int PrimaryContactId { get; set; }
        public string CustomerCategoryForGeoMap { get; set; }
        public string InfoWindowHtml { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int WinLossAction { get; set; }
        public CustomerAppType AppType { get; set; }
        /// <summary>
        /// Actions and Segments start as empty collections, so callers can add items without a null
        /// check; ShallowCopy hands these same instances to the copy.
        /// </summary>
        public ObservableRangeCollection<SwitchItem> Actions { get; set; } = new ObservableRangeCollection<SwitchItem>();
        public ObservableRangeCollection<SwitchItem> Segments { get; set; } = new ObservableRangeCollection<SwitchItem>();
        /// <summary>
        /// Leaves every string null and every number zero; only Actions and Segments are created,
        /// by their initializers.
        /// </summary>
        public Customer()
        { }
        public string Title { get; set; }
        private string name;
        /// <summary>
        /// Name is stored apart from CustomerName and CustomerFirstName, and nothing in this class
        /// keeps them in step.
        /// </summary>
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                SetProperty(ref name, value);
            }
        }
        private string status;
        public string Status
        {
            get
            {
                return status;
            }
            set
            {
                SetProperty(ref status, value);
            }
        }

        #region SSO specific fields
        private string statusValue;
        public string StatusValue
        {
            get
            {
                return statusValue;
            }
            set
            {
                SetProperty(ref statusValue, value);
            }
        }
        /// <summary>
        /// StatusId is a plain string with no notification, unlike StatusValue and Status beside
        /// it.
        /// </summary>
        public string StatusId { get; set; }

        public string SsoStatus { get; set; }
        public string CustomerTypeName { get; set; }
        public string CustomerTypeId { get; set; }
        public string Distributor { get; set; }
        public string PaintLines { get; set; }
        /// <summary>
        /// These four flags are the only inputs to TargetStatus, and setting them raises no
        /// notification for it.
        /// </summary>
        public bool ApprovedCollisionTarget { get; set; }
        public bool ApprovedCommercialTarget { get; set; }
        public bool UnapprovedCollisionTarget { get; set; }
        public bool UnapprovedCommercialTarget { get; set; }
        public string SelectedCategories { get; set; }


        /// <summary>
        /// From here on each value is a string, even where it reads as a count or a price, and this
        /// class never parses it. Each value has a paired Show flag, a plain bool that this class
        /// never reads.
        /// </summary>
        private string commercialShopType;
        public string CommercialShopType
        {
            get
            {
                return commercialShopType;
            }
            set
            {
                SetProperty(ref commercialShopType, value);
            }
        }
        public bool ShowCommercialShopType { get; set; }

        private string collisionShopType;
        public string CollisionShopType
        {
            get
            {
                return collisionShopType;
            }
            set
            {
                SetProperty(ref collisionShopType, value);

            }
        }
        public bool ShowCollisionShopType { get; set; }

        private string distributorEstimatedYearlySales;
        public string DistributorEstimatedYearlySales
        {
            get
            {
                return distributorEstimatedYearlySales;
            }
            set
            {
                SetProperty(ref distributorEstimatedYearlySales, value);
            }
        }
        public bool ShowDistributorEstimatedYearlySales { get; set; }

        private string numberOfTechnicians;
        public string NumberOfTechnicians
        {
            get
            {
                return numberOfTechnicians;
            }
            set
            {
                SetProperty(ref numberOfTechnicians, value);
            }
        }
        public bool ShowNumberOfTechnicians { get; set; }

        private string shopValue;
        public string ShopValue
        {
            get
            {
                return shopValue;
            }
            set
            {
                SetProperty(ref shopValue, value);
            }
        }
        public bool ShowShopValue { get; set; }

        private string monthlyCarsPerShop;
        public string MonthlyCarsPerShop
        {
            get
            {
                return monthlyCarsPerShop;
            }
            set
            {
                SetProperty(ref monthlyCarsPerShop, value);
            }
        }
        public bool ShowMonthlyCarsPerShop { get; set; }

        private string pricePerLiter;
        public string PricePerLiter
        {
            get
            {
                return pricePerLiter;
            }
            set
            {
                SetProperty(ref pricePerLiter, value);
            }
        }
        public bool ShowPricePerLiter { get; set; }

        private string volumePerCar;
        public string VolumePerCar
        {
            get
            {
                return volumePerCar;
            }
            set
            {
                SetProperty(ref volumePerCar, value);
            }
        }
        public bool ShowVolumePerCar { get; set; }


        private string piecesPerCar;
        public string PiecesPerCar
        {
            get
            {
                return piecesPerCar;
            }
            set
            {
                SetProperty(ref piecesPerCar, value);
            }
        }
        public bool ShowPiecesPerCar { get; set; }

        private string pricePerPiece;
        public string PricePerPiece
        {
            get
            {
                return pricePerPiece;
            }
            set
            {
                SetProperty(ref pricePerPiece, value);
            }
        }
        public bool ShowPricePerPiece { get; set; }

        private string estimatedYearlyPurchasesAtDistributor;
        public string EstimatedYearlyPurchasesAtDistributor
        {
            get
            {
                return estimatedYearlyPurchasesAtDistributor;
            }
            set
            {
                SetProperty(ref estimatedYearlyPurchasesAtDistributor, value);
            }
        }
        public bool ShowEstimatedYearlyPurchasesAtDistributor { get; set; }


        private string yearlyValueAtDRAREBEXJobberCost;
        public string YearlyValueAtDRAREBEXJobberCost
        {
            get
            {
                return yearlyValueAtDRAREBEXJobberCost;
            }
            set
            {
                SetProperty(ref yearlyValueAtDRAREBEXJobberCost, value);
            }
        }
        public bool ShowYearlyValueAtDRAREBEXJobberCost { get; set; }
        #endregion

        public string LocationInfo
        {
            get
            {
                // Parts are joined with ", " and a null part becomes empty, so City "Springfield",
                // State null and Zip "12345" give "Springfield, , 12345".
                return $"{City}, {this.State}, {Zip}";
            }
        }
        public string TargetStatus
        {
            get
            {
                // Each set flag appends its localized label followed by a comma, in a fixed order:
                // approved collision, approved commercial, unapproved collision, unapproved
                // commercial.
                var result = string.Empty;
                if (ApprovedCollisionTarget)
                {
                    // Plain assignment here matches appending, because result is still empty at
                    // this point.
                    result = $"{LocalResourcesManager.Instance.GetString("ApprovedCollisionSSO")},";
                }
                if (ApprovedCommercialTarget)
                {
                    result += $"{LocalResourcesManager.Instance.GetString("ApprovedCommercialSSO")},";
                }
                if (UnapprovedCollisionTarget)
                {
                    result += $"{LocalResourcesManager.Instance.GetString("UnapprovedCollisionSSO")},";
                }
                if (UnapprovedCommercialTarget)
                {
                    result += $"{LocalResourcesManager.Instance.GetString("UnapprovedCommercialSSO")},";
                }
                // Any set flag leaves a trailing comma, which is cut off. Approved collision plus
                // unapproved commercial gives those two labels joined by one comma with nothing
                // after it. With no flags set, result stays empty and the else branch turns it
                // into "-".
                if (result.EndsWith(",", StringComparison.CurrentCultureIgnoreCase))
                {
                    result = result.Remove(result.Length - 1);
                }
                else if (string.IsNullOrWhiteSpace(result))
                {
                    result = "-";
                }
                return result;
            }
        }
        public string DetailsForSalesEvent
        {
            get
            {
                // Joins name and address with ", ", and a null part becomes empty.
                return $"{this.CustomerName}, {this.Address}";
            }
        }
        public string DistanceFormatted
        {
            get
            {
                string unit;
                // The unit is picked on every read: "MI" only when the logged-in user's country
                // name equals "USA" ignoring case, otherwise "KM".
                if (Settings.Current.LoggedUserCountryName.Equals("USA", StringComparison.OrdinalIgnoreCase))
                {
                    unit = "MI";
                }
                else
                {
                    unit = "KM";
                }
                // Only the label changes; the number itself is not converted. N2 rounds to two
                // decimals with current-culture grouping, and the unit follows with no space, so
                // 3.5 gives "3.50KM" and 1234.5 gives "1,234.50KM" under an en-US culture.
                return this.Distance.HasValue ? string.Format("{0:N2}", this.Distance.Value) + unit : "N/A";
            }
        }
        public Customer ShallowCopy()
        {
            // MemberwiseClone copies each field value. Strings and numbers end up independent, but
            // Actions and Segments point to the same collections, so adding to the copy's Actions
            // also changes the original's.
            return (Customer)this.MemberwiseClone();
        }
    }  
}
