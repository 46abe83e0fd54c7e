/*
 * Shows the customers of one target listing without searching. The given list becomes both the
 * filter source and the displayed Customers, and the listing name becomes the title.
 */
using MvvmHelpers;
using DravaRo.Client.Models;
using System.Collections.Generic;

namespace DravaRo.Client.ViewModels
{
    public class CustomerTargetListingDetailsViewModel : CustomerSearchViewModelBase
    {
        public CustomerTargetListingDetailsViewModel(string targetListingName, List<Customer> customers)
        {
            originalCustomersResponse = customers;
            Title = targetListingName;
            Customers.AddRange(customers);
        }
    }
}
