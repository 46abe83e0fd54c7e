/*
 * Request models for customer search: every search carries an auth token and four sales-structure
 * filter ids, and the two concrete variants add either the user's latitude and longitude or a
 * name-or-CtsId search text.
 */
namespace DravaRo.Client.Models.Requests
{
	public abstract class AuthenticatedRequest
	{
		public string AuthToken { get; set; }
	}

    public class SearchCustomerByCoordinatesRequestModel:SearchCustomerRequestModel
    {
		public double UserLatitude { get; set; }
		public double UserLongitude { get; set; }
    }

    public class SearchCustomerByNameOrCtsIdRequestModel:SearchCustomerRequestModel
    {
		public string NameOrCtsId { get; set; }
    }

    public class SearchCustomerRequestModel:AuthenticatedRequest
    {
		public int SelectedSegmentItemId { get; set; }
        public int SelectedZoneItemId { get; set; }
        public int SelectedRegionItemId{ get; set; }
        public int SelectedTerritoryItemId { get; set; }
    }
}
