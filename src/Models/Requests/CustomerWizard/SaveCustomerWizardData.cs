/*
 * Pairs an auth token, set in the constructor, with a new-customer wizard model that must be
 * assigned separately to RequestModel.
 */
namespace DravaRo.Client.Models.Requests.CustomerWizard
{
    public class SaveCustomerWizardData : AuthenticatedRequest
    {
        public CustomerWizardRequestModel RequestModel { get; set; }

        public SaveCustomerWizardData(string authToken) : base()
        {
            AuthToken = authToken;
        }
    }
}
