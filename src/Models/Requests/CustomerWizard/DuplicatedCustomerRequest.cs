/*
 * Builds the request for finding an existing customer with the same name, type, country and
 * address as the one entered in the wizard, and compares two such requests. The constructor copies
 * values from the demographics and address sections into a one-element address array. Equals
 * checks the scalar fields first and then the first address field by field.
 */
using DravaRo.Client.ViewModels.CustomerWizard;
using System;

namespace DravaRo.Client.Models.Requests.CustomerWizard
{
    public class DuplicatedCustomerRequest : AuthenticatedRequest
    {
        public String CustomerName { get; set; }
        public Int64 CustomerTypeID { get; set; }
        public Int64 CustomerCountryID { get; set; }
        public DuplicatedCustomerAddress[] CustomerAddresses { get; set; }

        /// <summary>
        /// CustomerCountryID comes from the address section, not from demographics; the customer
        /// type and state pickers need a selection or reading SelectedItem throws.
        /// </summary>
        public DuplicatedCustomerRequest(String authToken, Demographics demographics, Addresses address)
        {
            AuthToken = authToken;
            CustomerName = demographics.CustomerName.Value;
            CustomerTypeID = demographics.CustomerType.SelectedItem.ID;
            CustomerCountryID = address.CountryID;

            CustomerAddresses = new[]
            {
                new DuplicatedCustomerAddress()
                {
                    Line1 = address.Address.Value,
                    City = address.City.Value,
                    State = address.State.SelectedItem.Name,
                    StateID = address.State.SelectedItem.ID,
                    PostalCode = address.PostalCode.Value,
                    CountryID = address.CountryID
                }
            };
        }

        /// <summary>
        /// An overload taking this type, not an override of object.Equals, so it runs only when
        /// called with a DuplicatedCustomerRequest argument; string fields compare ordinally and
        /// case-sensitively, so "Main St" and "main st" differ.
        /// </summary>
        public bool Equals(DuplicatedCustomerRequest other)
        {
            if (CustomerName != other.CustomerName)
                return false;
            if (CustomerTypeID != other.CustomerTypeID)
                return false;
            if (CustomerCountryID != other.CustomerCountryID)
                return false;
            if (!CustomerAddresses[0].Equals(other.CustomerAddresses[0]))
                return false;

            return true;
        }
    }

    public class DuplicatedCustomerAddress
    {
        public int TypeID = 1;
        public String Line1 { get; set; }
        public String City { get; set; }
        public String State { get; set; }
        public Int64 StateID { get; set; }
        public String PostalCode { get; set; }
        public Int64 CountryID { get; set; }

        /// <summary>
        /// TypeID is not compared, so two addresses that differ only there count as equal.
        /// </summary>
        public bool Equals(DuplicatedCustomerAddress other)
        {
            if (Line1 != other.Line1)
                return false;
            if (City != other.City)
                return false;
            if (State != other.State)
                return false;
            if (StateID != other.StateID)
                return false;
            if (PostalCode != other.PostalCode)
                return false;
            if (CountryID != other.CountryID)
                return false;

            return true;
        }
    }
}
