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
        Task<CustomerWizardDataResponse> GetCustomerWizardBaseData(string authToken);
        Task<List<DistributorsResponse>> GetDistributorsByTerritory(string authToken, long territoryID);
        Task<List<DistributorsResponse>> GetDistributorsByCustomer(string authToken, long customerID);
        Task<DuplicatedCustomersResponse> GetDuplicatedCustomerCount(DuplicatedCustomerRequest requestData, CancellationToken cancellationToken);
        Task<SaveCustomerWizardDataResponse> SubmitCustomerWizardData(SaveCustomerWizardData requestData);
        Task<SaveCustomerWizardDataResponse> SubmitCustomerWinLossWizardData(SaveCustomerWonLossWizardData requestData);
        Task<CustomerWinLossWizardDataResponse> GetCustomerWinLossWizardData(string authToken, int customerID, int SegmentID);
        Task<bool> IsValidValueAddedTaxFormat(string authToken, string vatID);
    }
}
