/*
 * JSON contracts for the customer wizard and the win/loss wizard, read and written with
 * Newtonsoft.Json. JsonProperty attributes pin each property to the exact key the service uses,
 * mostly upper-case ID suffixes such as CountryID and ComponentID. Paint lines come as three flat
 * lists, manufacturers, brands and lines, tied together by ManufactureId and BrandId rather than
 * by nesting. Several names, among them Action, CustomerExtendedDataValue and PaintLines, repeat
 * types from other namespaces; inside this namespace they resolve to the ones declared here.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using DravaRo.Client.Helpers.DependencyRules;

namespace DravaRo.Client.Models.Responses.CustomerWizard
{
    public class CustomerWizardDataResponse
    {
        /// <summary>
        /// The attribute fixes the key both ways: serialization writes "CountryID" instead of the
        /// property name, and deserialization reads that key into CountryId.
        /// </summary>
        [JsonProperty("CountryID")]
        public long CountryId { get; set; }

        [JsonProperty("CountryName")]
        public string CountryName { get; set; }

        [JsonProperty("LanguageID")]
        public long LanguageId { get; set; }

        [JsonProperty("CustomerStatus")]
        public string CustomerStatus { get; set; }

        /// <summary>
        /// The status id is a string even though CountryId and LanguageId are numbers.
        /// </summary>
        [JsonProperty("CustomerStatusID")]
        public string CustomerStatusId { get; set; }

        /// <summary>
        /// Action resolves to the class declared in this namespace, which nested name lookup finds
        /// before DravaRo.Client.Models.Responses.Action and System.Action.
        /// </summary>
        [JsonProperty("CustomerTypes")]
        public Action[] CustomerTypes { get; set; }

        [JsonProperty("SalesStructure")]
        public SalesStructure SalesStructure { get; set; }

        [JsonProperty("States")]
        public Action[] States { get; set; }

        [JsonProperty("Segments")]
        public Action[] Segments { get; set; }

        [JsonProperty("Actions")]
        public Action[] Actions { get; set; }

        [JsonProperty("ExtendedDataComponents")]
        public ExtendedDataComponents ExtendedDataComponents { get; set; }

        [JsonProperty("PaintLines")]
        public PaintLines PaintLines { get; set; }

        [JsonProperty("DistributorRequired")]
        public bool DistributorRequired { get; set; }
    }

    /// <summary>
    /// Selected and Enabled are nullable, so a missing or null JSON value stays distinct from
    /// false.
    /// </summary>
    public class Action
    {
        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("Selected")]
        public bool? Selected { get; set; }

        [JsonProperty("Enabled")]
        public bool? Enabled { get; set; }
    }

    public class ExtendedDataComponents
    {
        [JsonProperty("CustExtendedDataComponent")]
        public CustExtendedDataComponent[] CustExtendedDataComponent { get; set; }

        [JsonProperty("CustomerExtendedDataValue")]
        public CustomerExtendedDataValue[] CustomerExtendedDataValue { get; set; }
    }

    public class CustExtendedDataComponent
    {
        [JsonProperty("ComponentID")]
        public long ComponentId { get; set; }

        [JsonProperty("ComponentName")]
        public string ComponentName { get; set; }
    }

    /// <summary>
    /// Same name as the class in DravaRo.Client.Models.Responses, but VisibleForCustomer is a long
    /// here rather than a bool, and each value may carry dependency rules.
    /// </summary>
    public class CustomerExtendedDataValue
    {
        [JsonProperty("DataDependencyRule")]
        public DataDependencyRuleWrapper DataDependencyRule { get; set; }

        [JsonProperty("CustomerID")]
        public long CustomerId { get; set; }

        [JsonProperty("ComponentID")]
        public long ComponentId { get; set; }

        [JsonProperty("VisibleForCustomer")]
        public long VisibleForCustomer { get; set; }

        [JsonProperty("Value")]
        public string Value { get; set; }
    }

    /// <summary>
    /// Wraps the rule set groups so the JSON object with a RuleSetGroups key maps onto one
    /// property.
    /// </summary>
    public class DataDependencyRuleWrapper
    {
        [JsonProperty("RuleSetGroups")]
        public List<DataDependencyRuleSetGroup> RuleSetGroups { get; set; }
    }

    /// <summary>
    /// Flat lists linked by parent ids: each Brand points to a manufacturer Action through
    /// ManufactureId, and each Line points to a Brand through BrandId.
    /// </summary>
    public class PaintLines
    {
        [JsonProperty("Manufacturers")]
        public List<Action> Manufacturers { get; set; }

        [JsonProperty("Brands")]
        public List<Brand> Brands { get; set; }

        [JsonProperty("Lines")]
        public List<Line> Lines { get; set; }
    }

    public class Brand
    {
        [JsonProperty("ManufactureID")]
        public long ManufactureId { get; set; }

        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// NullValueHandling.Ignore leaves the key out when a null percentage is serialized and
        /// skips a JSON null on reading, so the property keeps null.
        /// </summary>
        [JsonProperty("Percentage", NullValueHandling = NullValueHandling.Ignore)]
        public long? Percentage { get; set; }
    }

    public class Line
    {
        [JsonProperty("BrandID")]
        public long BrandId { get; set; }

        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Same null handling as Brand.Percentage, so a null id is not written at all.
        /// </summary>
        [JsonProperty("CustomerPaintLineID", NullValueHandling = NullValueHandling.Ignore)]
        public long? CustomerPaintLineId { get; set; }
    }

    public class SalesStructure
    {
        [JsonProperty("SegmentList")]
        public SegmentList[] SegmentList { get; set; }

        [JsonProperty("TerritoryList")]
        public TerritoryList[] TerritoryList { get; set; }
    }

    public class SegmentList
    {
        /// <summary>
        /// The JSON key Required is bound to SegmentListRequired.
        /// </summary>
        [JsonProperty("Required")]
        public bool SegmentListRequired { get; set; }

        /// <summary>
        /// DefaultId is text while Id is a number, so comparing them needs a conversion.
        /// </summary>
        [JsonProperty("DefaultID")]
        public string DefaultId { get; set; }

        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }

    public class TerritoryList
    {
        [JsonProperty("ParentSalesStructureId")]
        public long ParentSalesStructureId { get; set; }

        [JsonProperty("PrimaryManager")]
        public long PrimaryManager { get; set; }

        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }

    /// <summary>
    /// No JsonProperty attributes here: the default mapping uses the property names, which already
    /// match the upper-case ID keys.
    /// </summary>
    public class DistributorsResponse
    {
        public long TerritoryID { get; set; }

        public long ID { get; set; }

        public string Name { get; set; }
    }

    public class DuplicatedCustomersResponse
    {
        [JsonProperty("DuplicateCount")]
        public int DuplicateCount { get; set; }
    }

    public class SaveCustomerWizardDataResponse
    {
        public string WizardStatus { get; set; }
        
        /// <summary>
        /// Nullable, so a response without a customer id leaves it null rather than 0.
        /// </summary>
        public int? CustomerId { get; set; }
    }

    /// <summary>
    /// Every value-type field here is nullable, so fields absent from the response stay null
    /// instead of taking default values.
    /// </summary>
    public class CustomerWinLossWizardDataResponse
    {
        [JsonProperty("WinLossType")]
        public long? WinLossType { get; set; }
        
        [JsonProperty("WinLossDate")]
        public DateTime? WinLossDate { get; set; }

        [JsonProperty("FutureCustomerStatusID")]
        public long? FutureCustomerStatusId { get; set; }

        [JsonProperty("CollisionSegmentTypeID")]
        public int? CollisionSegmentTypeId { get; set; }

        [JsonProperty("CommercialSegmentTypeID")]
        public int? CommercialSegmentTypeId { get; set; }

        /// <summary>
        /// Three separate PaintLines sets arrive, this one, CustomerPaintLines and PaintLines, each
        /// with its own manufacturer, brand and line lists.
        /// </summary>
        [JsonProperty("WonFromLossToPaintLines")]
        public PaintLines WonFromLossToPaintLines { get; set; }

        [JsonProperty("Segments")]
        public List<Action> Segments { get; set; }

        [JsonProperty("Actions")]
        public List<Action> Actions { get; set; }

        [JsonProperty("ExtendedDataComponents")]
        public ExtendedDataComponents ExtendedDataComponents { get; set; }

        [JsonProperty("CustomerPaintLines")]
        public PaintLines CustomerPaintLines { get; set; }

        [JsonProperty("PaintLines")]
        public PaintLines PaintLines { get; set; }

        [JsonProperty("Relationships")] 
        public List<Relationship> Relationships { get; set; }

        /// <summary>
        /// Managers reuse Reason as a plain ID and Name pair.
        /// </summary>
        [JsonProperty("TerritoryManagers")]
        public List<Reason> TerritoryManagers { get; set; }

        [JsonProperty("Reasons")]
        public List<Reason> Reasons { get; set; }

        [JsonProperty("CustomerStatuses")] 
        public List<CustomerStatus> CustomerStatuses { get; set; }
    }

    public class Reason
    {
        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }
    }

    public class CustomerStatus
    {
        [JsonProperty("ID")]
        public long Id { get; set; }

        [JsonProperty("Name")]
        public string Name { get; set; }

        [JsonProperty("EnglishName")]
        public string EnglishName { get; set; }
    }

    public class Relationship
    {
        [JsonProperty("CustomerRelationshipID")]
        public long? CustomerRelationshipId { get; set; }

        [JsonProperty("RelationshipCustomer")]
        public RelationshipCustomer RelationshipCustomer { get; set; }
    }

    public class RelationshipCustomer
    {
        [JsonProperty("CustomerID")]
        public long? CustomerId { get; set; }

        [JsonProperty("CustomerName")]
        public string CustomerName { get; set; }
    }

    public class IsValidValueAddedTaxFormat 
    {
        /// <summary>
        /// A public field, not a property; Newtonsoft.Json reads and writes public fields by
        /// default, so it still maps to the Success key.
        /// </summary>
        public bool Success;
    }
}
