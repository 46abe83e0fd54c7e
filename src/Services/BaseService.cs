/*
 * Shares one HttpClient across all service subclasses and routes authenticated calls through a
 * single core sender. The typed overload wraps that sender with a callback. The callback reads the
 * body and deserializes JSON into T on success, or reports the failure and throws. The core sender
 * does nothing when the user is logged out or offline. Otherwise it rewrites GET as POST, attaches
 * the bearer token and any stored session cookie, and sends a TokenExpired message on a 401. The
 * endpoint property falls back to a built-in default that it stores in Settings.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using DravaRo.Client.Helpers;
using DravaRo.Client.UI;
using Xamarin.Forms;

namespace DravaRo.Client.Services
{
    public abstract class BaseService
    {
        /// <summary>
        /// Static, so one handler and connection pool serve every subclass. With UseCookies off,
        /// the handler keeps no cookie store, so the Cookie header added per request is the only
        /// cookie source.
        /// </summary>
        protected static readonly HttpClient client;

        static BaseService()
        {
            client = new HttpClient(new HttpClientHandler() { UseCookies = false });
            // A request running past five minutes surfaces from SendAsync as a
            // TaskCanceledException.
            client.Timeout = TimeSpan.FromSeconds(300);
        }

        public string ApiEndpoint
        {
            get
            {
                // A null or empty setting is replaced by the default and saved, so later reads
                // return the stored value.
                if (string.IsNullOrEmpty(Settings.Current.ApiEndpoint))
                {
                    Settings.Current.ApiEndpoint = "https://webservices.example/RefinishWebAPI";
                }
                return Settings.Current.ApiEndpoint;
            }
            set
            {
                Settings.Current.ApiEndpoint = value;
            }
        }

        /// <summary>
        /// These overloads pass a token from a fresh source that nothing cancels, so the call runs
        /// until it completes or hits the client timeout.
        /// </summary>
        protected async Task SendAuthenticatedRequestAsync(HttpRequestMessage request, string accessToken) => await SendAuthenticatedRequestAsync(request, accessToken, null, new CancellationTokenSource().Token);
        protected async Task SendAuthenticatedRequestAsync(HttpRequestMessage request, string accessToken, CancellationToken cancellationToken) => await SendAuthenticatedRequestAsync(request, accessToken, null, cancellationToken);
        protected async Task<T> SendAuthenticatedRequestAsync<T>(HttpRequestMessage request, string authToken, T defaultValue) => await SendAuthenticatedRequestAsync<T>(request, authToken, defaultValue, new CancellationTokenSource().Token);

        protected async Task<T> SendAuthenticatedRequestAsync<T>(HttpRequestMessage request, string authToken, T defaultValue, CancellationToken cancellationToken)
        {
            // Stays defaultValue when the call is skipped (logged out or offline), when a 401
            // stops the callback from running, or when the body is empty or exactly "[]".
            T responseData = defaultValue;

            await SendAuthenticatedRequestAsync(request, authToken, async (response) =>
            {
                string result = await response.Content.ReadAsStringAsync();
                if (response.IsSuccessStatusCode)
                {
                    // An empty JSON array counts as no content, so a list-typed T gets
                    // defaultValue instead of an empty list.
                    if (!string.IsNullOrEmpty(result) && result != "[]")
                    {
                        responseData = JsonConvert.DeserializeObject<T>(result);
                    }
                }
                else
                {
                    // Only non-success statuses other than 401 reach here. The body becomes the
                    // exception message and is attached, with the request line and status, to the
                    // crash report before the exception is thrown to the caller.
                    HttpRequestException ex = new HttpRequestException(result);
                    Crashes.TrackError(ex, null, ErrorAttachmentLog.AttachmentWithText($"Request:\n{request.Method} {request.RequestUri}\n\nResponse:\n{(int)response.StatusCode} {response.ReasonPhrase}\n\nContant:\n{result}", "data.txt"));
                    throw ex;
                }

            }, cancellationToken);

            return responseData;
        }

        protected async Task SendAuthenticatedRequestAsync(HttpRequestMessage request, string accessToken, Func<HttpResponseMessage, Task> onAuthorised, CancellationToken cancellationToken)
        {
            if (!Settings.Current.UserIsLoggedIn) 
                return;

            if (Settings.Current.IsNotConnected)
                return;

            // The GET is swapped for a new POST to the same URI with an empty JSON body, so
            // headers set on the original message are not carried over.
            if (request.Method == HttpMethod.Get)
            {
                request = new HttpRequestMessage(HttpMethod.Post, request.RequestUri) { Content = new StringContent(string.Empty, Encoding.UTF8, "application/json") };
            }

            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accessToken);
            // The Cookie header is added only when a session cookie has been saved.
            // TryAddWithoutValidation skips header format checks.
            if (!string.IsNullOrEmpty(Settings.Current.SessionCookie))
            {
                request.Headers.TryAddWithoutValidation("Cookie", Settings.Current.SessionCookie);
            }

            HttpResponseMessage response;
            try
            {
                response = await client.SendAsync(request, cancellationToken);
            }
            catch(HttpRequestException ex)
            {
                throw ex;
            }
            catch(TaskCanceledException ex)
            {
                throw ex;
            }
            catch (Exception ex)
            {
                // Only failures other than HTTP and cancellation errors show a user alert before
                // being rethrown.
                MessagingCenter.Send<object, AlertMessage>(this, "Message", new AlertMessage { Title = "", Message = ex.Message });
                throw ex;
            }

            // Any status except 401 counts as authorized. For example, a 500 passes here and is
            // left to the callback or to the last branch.
            var isRequestAuthorized = response.IsSuccessStatusCode || response.StatusCode != System.Net.HttpStatusCode.Unauthorized;
            if (!isRequestAuthorized)
            {
                // A 401 is not thrown: control returns normally and subscribers to the message
                // handle the expired token.
                MessagingCenter.Send(this, "TokenExpired");
            }
            else if (isRequestAuthorized && onAuthorised != null)
            {
                try
                {
                    await onAuthorised.Invoke(response);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            else if (isRequestAuthorized && onAuthorised == null && !response.IsSuccessStatusCode)
            {
                // Without a callback, a non-401 failure status becomes an exception, so the
                // untyped overloads still signal errors.
                throw new HttpRequestException();
            }
        }
    }
}
