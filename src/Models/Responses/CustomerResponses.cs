/*
 * Plain response models for customer data: customer details in two shapes, extended data
 * components and their values, market segments, sales-structure lists and sales events. The types
 * hold only properties and no logic; they are filled by deserialization or by callers.
 * CustomerDetailsForVPMobile repeats most CustomerDetailsResponse fields, some with different
 * types (Country and ContactId are strings there), and adds contact data, a distance and the
 * customer's sales events. Action is the selectable ID and Name pair used for segments and actions
 * in both detail types.
 */
using System;
using System.Collections.Generic;
using Acr.UserDialogs;
using Newtonsoft.Json;
using System.Net.Http;
using Plugin.Geolocator.Abstractions;
using Plugin.Settings.Abstractions;
using DravaRo.Client.Helpers;
using DravaRo.Client.Helpers.DependencyRules;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;
using DravaRo.Client.Models.Requests;
using Xamarin.Forms;
using DravaRo.Client.Models.Responses;

namespace DravaRo.Client.Models.Responses
{
    /// <summary>
    /// Pairs the text to show with the value behind it; both are strings.
    /// </summary>
    public class StatusType
    {
        public string DisplayText { get; set; }
        public string Value { get; set; }
    }
    
    public class CustomerDetailsResponse
    {
        /// <summary>
        /// Action here is this namespace's class, not System.Action, because a type in the
        /// enclosing namespace takes precedence over types brought in by using directives.
        /// </summary>
        public Action[] Segments { get; set; }
        public Action[] Actions { get; set; }
        public string Address { get; set; }
        public int AddressId { get; set; }
        public int AddressTypeId { get; set; }
        public string CustomerFirstName { get; set; }
        public string CustomerCountry { get; set; }
        public string CustomerTypeName { get; set; }
        public string CustomerTypeId { get; set; }
        public int ContactId { get; set; }
        public string Status { get; set; }
        public string StatusValue { get; set; }
        public string StatusId { get; set; }
        public string Distributors { get; set; }
        public string PaintLines { get; set; }
        public CustomerAppType AppType { get; set; }
        public bool ApprovedCollisionTarget { get; set; }
        public bool ApprovedCommercialTarget { get; set; }
        public bool UnapprovedCollisionTarget { get; set; }
        public bool UnapprovedCommercialTarget { get; set; }
        public string City { get; set; }
        public string Zip { get; set; }
        public string ZipExt { get; set; }
        public string State { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        /// <summary>
        /// Country is an int here, while CustomerDetailsForVPMobile keeps it as a string.
        /// </summary>
        public int Country { get; set; }
        public int WinLossAction { get; set; }
    }
    
    /// <summary>
    /// Selectable entry with a string ID; the CustomerWizard namespace declares its own Action with
    /// a long Id and nullable flags.
    /// </summary>
    public class Action
    {
        public bool Selected { get; set; }
        public string ID { get; set; }
        public string Name { get; set; }
    }

    public class CustomerExtendedDataResponse
    {
        /// <summary>
        /// Both lists start empty, so a new instance can be enumerated or appended to without null
        /// checks; the public setters can still replace them with null.
        /// </summary>
        public CustomerExtendedDataResponse()
        {
            CustExtendedDataComponent = new List<CustomerExtendedDataComponent>();
            CustomerExtendedDataValue = new List<CustomerExtendedDataValue>();
        }

        public List<CustomerExtendedDataComponent> CustExtendedDataComponent { get; set; }
        /// <summary>
        /// Each value names its component through ComponentId, the same key
        /// CustomerExtendedDataComponent carries.
        /// </summary>
        public List<CustomerExtendedDataValue> CustomerExtendedDataValue { get; set; }
    }

    public class CustomerExtendedDataComponent
    {
        public int ComponentId { get; set; }
        public string ComponentName { get; set; }
    }

    public class CustomerExtendedDataValue
    {
        public int CustomerId { get; set; }
        public int ComponentId { get; set; }
        public bool VisibleForCustomer { get; set; }
        public string Value { get; set; }
        public bool ModifiedFlag { get; set; }
    }

    /// <summary>
    /// Category and subcategory ids with a display name and a selection flag.
    /// </summary>
    public class CustomerMarketSegmentResponseItem
    {
        public int CategoryId { get; set; }
        public int SubCategoryId { get; set; }
        public string Name { get; set; }
        public bool IsSelected { get; set; }
    }

    /// <summary>
    /// Each level is a list of string-to-string dictionaries, so ids and names arrive as untyped
    /// text; the four levels match the four Selected*ItemId filters of SearchCustomerRequestModel,
    /// which are ints.
    /// </summary>
    public class SalesStructureDataResponse
    {
        public List<Dictionary<string, string>> SegmentList { get; set; }
        public List<Dictionary<string, string>> ZoneList { get; set; }
        public List<Dictionary<string, string>> RegionList { get; set; }
        public List<Dictionary<string, string>> TerritoryList { get; set; }
    }


    public class CustomerDetailsForVPMobile
    {
        public Action[] Segments { get; set; }
        public Action[] Actions { get; set; }
        public int Id { get; set; }
        public string CustomerFirstName { get; set; }
        public int AddressTypeId { get; set; }
        public int AddressId { get; set; }
        public string Address { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string Zip { get; set; }
        public string ZipExt { get; set; }
        public string Phone { get; set; }
        public string Country { get; set; }
        public string CustomerTypeName { get; set; }
        public string CustomerTypeId { get; set; }
        public string CustomerCountry { get; set; }
        public string ContactId { get; set; }
        public string ContactName { get; set; }
        public string ContactPhone { get; set; }
        public string ContactEmail { get; set; }
        public string ContactPhoneId { get; set; }
        public string ContactEmailId { get; set; }
        public string Status { get; set; }
        public string StatusValue { get; set; }
        public string StatusId { get; set; }
        public long CustomerAddressId { get; set; }
        public bool ApprovedCollisionTarget { get; set; }
        public bool ApprovedCommercialTarget { get; set; }
        public bool UnapprovedCollisionTarget { get; set; }
        public bool UnapprovedCommercialTarget { get; set; }
        public string Distributors { get; set; }
        public string PaintLines { get; set; }
        public CustomerAppType AppType { get; set; }
        public long TerritoryChanged { get; set; }
        /// <summary>
        /// Nullable, so a missing distance stays null and is not confused with a real zero.
        /// </summary>
        public float? Distance { get; set; }
        public string Target { get; set; }
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public int WinLossAction { get; set; }

        public SalesEvent[] SalesEvents { get; set; }
    }

    public class SalesEvent
    {
        public long ActivityId { get; set; }
        public string ActivityTypeName { get; set; }
        public string Comments { get; set; }
        public string JobberPresent { get; set; }
        /// <summary>
        /// Dates and flags are kept as raw strings; nothing here parses them.
        /// </summary>
        public string CompletedDate { get; set; }
        public string CreatedBy { get; set; }
        public string EventStatus { get; set; }
        public string EventStatusDescription { get; set; }
        public string OutlookSentFlag { get; set; }
    }
    public class GetSalesEventAssignees
    {
    }
}
