/*
 * Shared HTTP layer for the API client classes, which all pass relative paths that are appended to
 * BaseUrl. SendPostAsync and SendGetAsync add the optional X-SessionId and X-ContactId headers,
 * send the request through the injected HttpClient, and deserialize the JSON body as an
 * ApiResponse<T>. Failures are converted into ApiResponse error results carrying a numeric code
 * and a message. DownloadFilePostAsync and DownloadFileGetAsync save a binary body to a file in
 * the Personal folder. They report JSON or non-OK replies as a failed DownloadResult. Exceptions
 * are logged through Analytics, except when the device reports no network access.
 */
using Newtonsoft.Json;
using TorvaNia.Base.Models;
using TorvaNia.Base.Services.Diagnostics;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text;
using System.Threading.Tasks;
using Xamarin.Essentials;

namespace TorvaNia.RxWebApi
{
    public class BaseApi
    {
        /// <summary>
        /// Supplied by the caller and used for every request. It is never disposed here, so one
        /// instance can be shared between the API classes.
        /// </summary>
        protected HttpClient HttpClient;
        private readonly string SessionHeader = "X-SessionId";
        private readonly string ContactHeader = "X-ContactId";
        private readonly string ProductionLevelHeader = "X-ProductionLevel";
        /// <summary>
        /// Concatenated directly in front of each partial path with nothing inserted, so any
        /// trailing separator has to be part of BaseUrl itself.
        /// </summary>
        protected string BaseUrl = string.Empty;
        /// <summary>
        /// Used for every ApiResponse&lt;T&gt; deserialization except the error replies inside the
        /// download methods.
        /// </summary>
        private JsonSerializerSettings SerializerSettings = new JsonSerializerSettings
        {
            Error = HandleDeserializationError
        };

        public BaseApi(string baseUrl, HttpClient httpClient)
        {
            BaseUrl = baseUrl;
            HttpClient = httpClient;
        }

        /// <summary>
        /// The handler leaves ErrorContext.Handled unset, so Json.NET still throws on bad JSON and
        /// the exception reaches the catch blocks around the deserialize calls.
        /// </summary>
        public static void HandleDeserializationError(object sender, Newtonsoft.Json.Serialization.ErrorEventArgs errorArgs)
        {
        }

        /// <summary>
        /// Posts content as UTF-8 application/json and returns the parsed ApiResponse&lt;T&gt;.
        /// Network and server failures never escape as exceptions; they come back as error
        /// responses. The two Guids are optional and become headers only when supplied.
        /// </summary>
        protected async Task<ApiResponse<T>> SendPostAsync<T>(string partialUrl, string content, Guid? contactId = null, Guid? sessionId = null)
        {
            try
            {
                Console.WriteLine("POST: " + BaseUrl + partialUrl);
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + partialUrl))
                using (var body = new StringContent(content, Encoding.UTF8, "application/json"))
                {
                    // Only headers set on this request are cleared. HttpClient's own default
                    // headers are still added when it sends.
                    request.Headers.Clear();
                    if (sessionId.HasValue)
                    {
                        // Guid? formats as the plain Guid text, for example 8-4-4-4-12 hex digits
                        // with hyphens.
                        request.Headers.Add(SessionHeader, sessionId.ToString());
                    }
                    if (contactId.HasValue)
                    {
                        request.Headers.Add(ContactHeader, contactId.ToString());
                    }
                    // Only POST requests carry the production level. SendGetAsync sends just the
                    // session and contact headers.
                    request.Headers.Add(ProductionLevelHeader, ((int)WebApi.ProductionLevel).ToString());
                    request.Content = body;

                    using (var response = await HttpClient.SendAsync(request))
                    {
                        // This inner try covers only reading and parsing the body. A failure
                        // inside HttpClient.SendAsync goes straight to the outer catches.
                        try
                        {
                            string json = await response.Content.ReadAsStringAsync();
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                // A non-200 status is returned with the status number as its code,
                                // for example 404 with the raw body appended to the message.
                                return ApiResponse<T>.ErrorResponse((int)response.StatusCode, "Operation " + partialUrl + "Failed: " + json);
                            }
                            return JsonConvert.DeserializeObject<ApiResponse<T>>(json, SerializerSettings);
                        }
                        catch (TaskCanceledException ex)
                        {
                            // These UserExceptions are thrown from inside the outer try, so the
                            // outer catch(Exception) logs them and returns them as an error
                            // response with code 0.
                            throw new UserException("Network Error!", "Server Not Responding!", ex);
                        }
                        catch (TimeoutException ex)
                        {
                            throw new UserException("Network Error!", "Server Not Responding!", ex);
                        }
                        catch (Exception ex)
                        {
                            throw new UserException("Network Error!", "Internal Error: Invalid Server Response!", ex);
                        }
                    }
                }
            }
            catch (HttpRequestException ex)
            {
                // The device's connectivity is checked before logging, so failures while offline
                // return code 2 without an Analytics entry.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    return ApiResponse<T>.ErrorResponse(2, "Network not available, please check your connection.");
                }

                Analytics.LogException(ex, null);

                // .NET's handler reports these by HttpRequestError, not by a nested WebException.
                if (ex.HttpRequestError == HttpRequestError.ConnectionError)
                {
                    return ApiResponse<T>.ErrorResponse(2, "Network connection issue, please ensure a network is available.");
                }
                if (ex.HttpRequestError == HttpRequestError.NameResolutionError)
                {
                    return ApiResponse<T>.ErrorResponse(1, "Network address unknown, please ensure a network is available.");
                }

                // This matches only an inner exception whose exact type is WebException, not a
                // subclass. Codes follow the same grouping as above: 2 for connection, timeout and
                // general faults, 1 for name resolution, and 0 for trust failure.
                if (ex.InnerException != null && ex.InnerException.GetType() == typeof(WebException))
                {
                    var webException = (WebException)ex.InnerException;
                    if (webException.Status == WebExceptionStatus.TrustFailure)
                    {
                        return ApiResponse<T>.ErrorResponse(0, "Could not load data because the server is not trusted.");
                    }
                    if (webException.Status == WebExceptionStatus.Timeout)
                    {
                        return ApiResponse<T>.ErrorResponse(2, "Network connection timed out, please ensure a network is available.");
                    }
                    if (webException.Status == WebExceptionStatus.ConnectFailure || webException.Status == WebExceptionStatus.ConnectionClosed)
                    {
                        return ApiResponse<T>.ErrorResponse(2, "Network connection issue, please ensure a network is available.");
                    }
                    if (webException.Status == WebExceptionStatus.UnknownError)
                    {
                        return ApiResponse<T>.ErrorResponse(2, "General network connection issue, please ensure a network is available.");
                    }
                    if (webException.Status == WebExceptionStatus.NameResolutionFailure)
                    {
                        return ApiResponse<T>.ErrorResponse(1, "Network address unknown, please ensure a network is available.");
                    }
                }
                else if (ex.InnerException is AuthenticationException)
                {
                    // A certificate problem is recognized only by "CertificateUnknown" appearing
                    // in the message of the exception nested inside the AuthenticationException.
                    if (ex.InnerException.InnerException?.Message?.Contains("CertificateUnknown") == true)
                    {
                        return ApiResponse<T>.ErrorResponse(0, "Unrecognized Server, check for available app upgrade");
                    }
                    return ApiResponse<T>.ErrorResponse(0, "Server Authentication Error");
                }
                // Any request failure not matched above returns its own message with code 0.
                return ApiResponse<T>.ErrorResponse(0, ex.Message);
            }
            catch (Exception ex)
            {
                // This catches everything else, including the UserExceptions rethrown from the
                // inner catches, so callers always receive an ApiResponse.
                Analytics.LogException(ex, null);
                return ApiResponse<T>.ErrorResponse(0, ex.Message);
            }
        }

        /// <summary>
        /// The GET version of SendPostAsync. urlContent is appended after "?" without encoding, so
        /// callers must pass an already formed query string such as "dID=5".
        /// </summary>
        protected async Task<ApiResponse<T>> SendGetAsync<T>(string partialUrl, string urlContent, Guid? contactId = null, Guid? sessionId = null)
        {
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + partialUrl + "?" + urlContent))
                {
                    request.Headers.Clear();
                    if (sessionId.HasValue)
                    {
                        request.Headers.Add(SessionHeader, sessionId.ToString());
                    }
                    if (contactId.HasValue)
                    {
                        request.Headers.Add(ContactHeader, contactId.ToString());
                    }

                    using (var response = await HttpClient.SendAsync(request))
                    {
                        try
                        {
                            string json = await response.Content.ReadAsStringAsync();
                            if (response.StatusCode != HttpStatusCode.OK)
                            {
                                return ApiResponse<T>.ErrorResponse((int)response.StatusCode, "Operation " + partialUrl + "Failed: " + json);
                            }
                            return JsonConvert.DeserializeObject<ApiResponse<T>>(json, SerializerSettings);
                        }
                        catch (TaskCanceledException ex)
                        {
                            throw new UserException("Network Error!", "Server Not Responding!", ex);
                        }
                        catch (TimeoutException ex)
                        {
                            throw new UserException("Network Error!", "Server Not Responding!", ex);
                        }
                        catch (Exception ex)
                        {
                            throw new UserException("Network Error!", "Internal Error: Invalid Server Response!", ex);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Unlike SendPostAsync, this one catch handles every failure, so request failures
                // get no per-cause messages and produce only code 2 when offline or code 0 with
                // the exception text.
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    return ApiResponse<T>.ErrorResponse(2, "Network not available, please check your connection.");
                }
                Analytics.LogException(ex, null);
                return ApiResponse<T>.ErrorResponse(0, ex.Message);
            }
        }

        /// <summary>
        /// Posts JSON and saves the reply body under fileName in the Personal folder. On success it
        /// returns the saved file's path; otherwise it returns a failed result whose third argument
        /// holds the message.
        /// </summary>
        protected async Task<DownloadResult> DownloadFilePostAsync(string partialUrl, string content, string fileName)
        {
            string filePath = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Post, BaseUrl + partialUrl))
                using (var body = new StringContent(content, Encoding.UTF8, "application/json"))
                {
                    request.Headers.Clear();
                    request.Content = body;

                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            // The message is the status enum's name, for example "NotFound" rather
                            // than 404.
                            return new DownloadResult(false, string.Empty, response.StatusCode.ToString());
                        }

                        // A JSON content type means the server answered with an ApiResponse
                        // instead of file bytes, so its errorMessage is returned as the failure
                        // text.
                        if (response.Content.Headers.ContentType?.MediaType == "application/json")
                        {
                            string json = await response.Content.ReadAsStringAsync();
                            return new DownloadResult(false, string.Empty, JsonConvert.DeserializeObject<ApiResponse<string>>(json).errorMessage);
                        }

                        byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                        // Any existing file of the same name is deleted and overwritten, so
                        // repeated downloads of one fileName keep only the latest body.
                        filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                        File.WriteAllBytes(filePath, bytes);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    return new DownloadResult(false, string.Empty, "Network not available, please check your connection.");
                }
                Analytics.LogException(ex, null);
                return new DownloadResult(false, string.Empty, ex.Message);
            }
            return new DownloadResult(true, filePath, string.Empty);
        }

        protected async Task<DownloadResult> DownloadFileGetAsync(string partialUrl, string urlContent, string fileName)
        {
            string filePath = string.Empty;
            try
            {
                using (var request = new HttpRequestMessage(HttpMethod.Get, BaseUrl + partialUrl + "?" + urlContent))
                {
                    request.Headers.Clear();

                    using (var response = await HttpClient.SendAsync(request))
                    {
                        if (response.StatusCode != HttpStatusCode.OK)
                        {
                            return new DownloadResult(false, string.Empty, response.StatusCode.ToString());
                        }

                        byte[] bytes = await response.Content.ReadAsByteArrayAsync();
                        // This reply carries no content-type test. A JSON reply is recognized when
                        // the 7 bytes starting at offset 2 read "success", as in a body beginning
                        // {"success". A body shorter than 9 bytes makes GetString throw, which the
                        // catch below turns into a failed result.
                        if (Encoding.Default.GetString(bytes, 2, 7) == "success")
                        {
                            string json = await response.Content.ReadAsStringAsync();
                            return new DownloadResult(false, string.Empty, JsonConvert.DeserializeObject<ApiResponse<string>>(json).errorMessage);
                        }

                        filePath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), fileName);
                        if (File.Exists(filePath))
                        {
                            File.Delete(filePath);
                        }
                        File.WriteAllBytes(filePath, bytes);
                    }
                }
            }
            catch (Exception ex)
            {
                if (Connectivity.NetworkAccess == NetworkAccess.None)
                {
                    return new DownloadResult(false, string.Empty, "Network not available, please check your connection.");
                }
                Analytics.LogException(ex, null);
                return new DownloadResult(false, string.Empty, ex.Message);
            }
            // filePath was set inside the try, so it is only returned here after the file has been
            // written.
            return new DownloadResult(true, filePath, string.Empty);
        }
    }
}
