/*
 * Logs in from a request model and registers a device by id, model, platform and OS version.
 */
using System.Threading.Tasks;
using DravaRo.Client.Models.Requests;

namespace DravaRo.Client.Services
{
    public interface ILoginService
    {
        Task<LoginResult> LoginAsync(LoginRequestModel loginRequest);
        Task SaveDeviceAsync(string accessToken, string id, string model, string platform, string osVersion);
    }
}
