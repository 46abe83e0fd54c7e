/*
 * Server calls behind the new-customer and win/loss wizards: base data, distributor lists, a
 * duplicate check, a VAT format check and the two saves, which return the same response type.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DravaRo.Client.Models.Requests.CustomerWizard;
using DravaRo.Client.Models.Requests.WonLossCustomerWizard;
using DravaRo.Client.Models.Responses.CustomerWizard;

namespace DravaRo.Client.Services
{
    public interface ICustomerWizardService
    {
        Task<CustomerWizardDataResponse> GetCustomerWizardBaseDataAsync(string authToken);
        /// <summary>
        /// Distributors come either by territory or by customer. Both of these ids are long, while
        /// the other ids in this interface are int.
        /// </summary>
        Task<List<DistributorsResponse>> GetDistributorsByTerritoryAsync(string authToken, long territoryID);
        Task<List<DistributorsResponse>> GetDistributorsByCustomerAsync(string authToken, long customerID);
        /// <summary>
        /// The only call here that takes a CancellationToken, so a pending duplicate count can be
        /// cancelled.
        /// </summary>
        Task<DuplicatedCustomersResponse> GetDuplicatedCustomerCountAsync(DuplicatedCustomerRequest requestData, CancellationToken cancellationToken);
        Task<SaveCustomerWizardDataResponse> SubmitCustomerWizardDataAsync(SaveCustomerWizardData requestData);
        Task<SaveCustomerWizardDataResponse> SubmitCustomerWinLossWizardDataAsync(SaveCustomerWonLossWizardData requestData);
        Task<CustomerWinLossWizardDataResponse> GetCustomerWinLossWizardDataAsync(string authToken, int customerID, int segmentID);
        Task<bool> IsValidValueAddedTaxFormatAsync(string authToken, string vatID);
    }
}
