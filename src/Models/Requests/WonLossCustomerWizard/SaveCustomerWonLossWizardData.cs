/*
 * Bundles a won/loss save request model with the auth token, which the constructor requires and
 * stores.
 */
namespace DravaRo.Client.Models.Requests.WonLossCustomerWizard
{
    public class SaveCustomerWonLossWizardData : AuthenticatedRequest
    {
        public SaveCustomerWonLossWizardData(string authToken)
        {
            AuthToken = authToken;
        }

        public SaveCustomerWonLossRequestModel RequestModel { get; set; }
    }
}
