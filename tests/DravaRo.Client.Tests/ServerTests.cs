using System.Linq;
using System.Threading.Tasks;
using DravaRo.Client.Helpers;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.Services;
using Xamarin.Forms;
using Xunit;

namespace DravaRo.Client.Tests
{
	/// <summary>The app's own services against the server stand-in.</summary>
	public class ServerTests : AppTest
	{
		[Fact]
		public async Task LogsInThroughLoginServiceAndReadsCustomersThroughCustomerSearchService()
		{
			Settings.Current.ApiEndpoint = Settings.Current.ProdApiEndpoint;
			var login = await DependencyService.Get<ILoginService>().LoginAsync(new LoginRequestModel { UserId = "10001", Pin = "1234", DeviceId = "d", DevicePlatform = "Android" });
			Assert.True(login.Success);

			Settings.Current.UserIsLoggedIn = true;
			var customers = await DependencyService.Get<ICustomerSearchService>().SearchByNameOrCtsIdAsync(
				new SearchCustomerByNameOrCtsIdRequestModel { AuthToken = login.AccessToken, NameOrCtsId = "100101" });

			Assert.Equal(100101, customers.Single().ID);
		}
	}
}
