/*
 * Logs a user in against the server's login endpoint and registers the device with an
 * authenticated post. LoginAsync builds the request in GetLoginRequest and sends it on the shared
 * client without a token. It then picks how to read the reply by status code: success parses
 * tokens and session data, 400 reads the error description, and any other status maps to a
 * server-error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.AppCenter;
using Newtonsoft.Json;
using DravaRo.Client.Exceptions;
using DravaRo.Client.Models.Requests;
using DravaRo.Client.UI.Resx;
using DravaRo.Client.Versioning;
using Xamarin.Forms;

namespace DravaRo.Client.Services
{
    /// <summary>
    /// Outcome of a login attempt. On failure only Success and ErrorMessage are set, and the rest
    /// keep their defaults.
    /// </summary>
    public class LoginResult
    {
        public bool Success { get; set; }
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string SessionCookie { get; set; }
        public int ExpirationTimeInSeconds { get; set; }
        public string ErrorMessage { get; set; }
        public int DefaultTerritoryId { get; set; }
        public string CountryName { get; set; }
    }

    public class LoginService : BaseService, ILoginService
    {
        public async Task<LoginResult> LoginAsync(LoginRequestModel loginRequest)
        {
            LoginResult loginResult = new LoginResult();

            var request = GetLoginRequest(loginRequest);

            // Sent directly on the client, with no access token attached.
            var response = await client.SendAsync(request);

            if (response.IsSuccessStatusCode)
            {
                // The App Center user id is set to the login id only after a successful status.
                AppCenter.SetUserId(loginRequest.UserId);
                loginResult = await GetLoginSucessResponseAsync(response);
            }
            else if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                loginResult = await HandleBadRequestResponseAsync(response);
            }
            else
            {
                loginResult.Success = false;
                loginResult.ErrorMessage = AppResources.LoginPage_Error_ServerError;
            }

            return loginResult;
        }

        public async Task SaveDeviceAsync(string accessToken, string id, string model, string platform, string osVersion)
        {
            var url = $"{ApiEndpoint}/API/Login/SaveDevice";

            var request = new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(
                new KeyValuePair<string, string>[]{
                    new KeyValuePair<string, string>("MobileDeviceId", id),
                    new KeyValuePair<string, string>("Model", model),
                    new KeyValuePair<string, string>("Platform", platform),
                    new KeyValuePair<string, string>("Version", osVersion)
                })
            };

            // The device details are posted as a form under the caller's access token, and the
            // method returns no result.
            await SendAuthenticatedRequestAsync(request, accessToken);
        }

        private HttpRequestMessage GetLoginRequest(LoginRequestModel loginRequest)
        {
            var url = $"{ApiEndpoint}/Login";

            var request = new HttpRequestMessage(HttpMethod.Post, url);

            request.Headers.Add("DeviceId", loginRequest.DeviceId);

            var versionProvider = DependencyService.Get<IAppVersionProvider>();
            // The env header carries the environment enum's name upper-cased, e.g. a value named
            // Test is sent as TEST.
            request.Headers.Add("env", loginRequest.Environtment.ToString().ToUpper());
            request.Headers.Add("Platform", loginRequest.DevicePlatform);
            request.Headers.Add("ver", versionProvider.AppVersion);

            // The body is an OAuth password grant: the user id goes as username and the PIN as
            // password.
            request.Content = new FormUrlEncodedContent(
                new KeyValuePair<string, string>[]{
                    new KeyValuePair<string, string>("username", loginRequest.UserId),
                    new KeyValuePair<string, string>("password", loginRequest.Pin),
                    new KeyValuePair<string, string>("grant_type", "password")
                });

            return request;
        }

        private async Task<LoginResult> GetLoginSucessResponseAsync(HttpResponseMessage response)
        {
            var loginResult = new LoginResult();
            var content = await response.Content.ReadAsStringAsync();
            var returnedObjects = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            IEnumerable<string> setCookie = Enumerable.Empty<string>();
            // Only the first Set-Cookie value is kept. Without the header, SessionCookie stays
            // null.
            if (response.Headers.TryGetValues("Set-Cookie", out setCookie))
            {
                loginResult.SessionCookie = setCookie.First();
            }
            loginResult.Success = true;
            // Each key is read with the dictionary indexer, so a reply lacking one throws.
            // expires_in and DefaultTerritory must also parse as integers, e.g. "3600" gives 3600
            // seconds.
            loginResult.AccessToken = returnedObjects["access_token"];
            loginResult.RefreshToken = returnedObjects["refresh_token"];
            loginResult.ExpirationTimeInSeconds = int.Parse(returnedObjects["expires_in"]);
            loginResult.DefaultTerritoryId = int.Parse(returnedObjects["DefaultTerritory"]);
            loginResult.CountryName = returnedObjects["CountryName"];

            return loginResult;
        }

        private async Task<LoginResult> HandleBadRequestResponseAsync(HttpResponseMessage response)
        {
            var content = await response.Content.ReadAsStringAsync();
            var returnedObjects = JsonConvert.DeserializeObject<Dictionary<string, string>>(content);
            var errorDescription = returnedObjects["error_description"];

            // A 400 whose error_description equals "Invalid App Version", ignoring case, throws
            // InvalidAppVersionException instead of returning a result. Every other description is
            // reported as invalid credentials.
            if (errorDescription.Equals("Invalid App Version", StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidAppVersionException();
            }
            else
            {
                return new LoginResult
                {
                    Success = false,
                    ErrorMessage = AppResources.LoginPage_Error_InvalidCredentials
                };
            }
        }
    }
}
