using Aspire.Common.Models;
using Aspire.Common.Utilities;
using System.Net;
using System.Net.Http.Json;
using System.Net.Security;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;

namespace Aspire.Common.Services.Remote
{
    public static class MobileRequest
    {
        /// <summary>
        /// Used for every JSON StringContent body built by the request methods; GetNewAccessToken
        /// passes Encoding.UTF8 directly instead.
        /// </summary>
        private static readonly Encoding _Encoding = Encoding.UTF8;

        /// <summary>
        /// One HttpClient is shared by all calls for the life of the app, so these handler settings
        /// apply everywhere: connections are limited to TLS 1.2, and the callback accepts a server
        /// certificate only when validation reported no SslPolicyErrors.
        /// </summary>
        private static readonly HttpClient _HttpClient = new(new HttpClientHandler
        {
            SslProtocols = SslProtocols.Tls12,
            ServerCertificateCustomValidationCallback = (sender,certificate, chain, sslPolicyErrors) =>
            {
                return sslPolicyErrors == SslPolicyErrors.None;
            }
        })
        {
        };

        public static async Task<T?> GetRequest<T>(string endpoint, Dictionary<string, string> parameters, bool useAuth = true)
        {
            // Declared outside the try so the catch can log the URL being requested; they stay
            // empty if the failure happened before they were set.
            var url = string.Empty;
            var queryParams = string.Empty;

            try
            {
                url = $"https://{SessionService.CurrentClientDomain}/";
                queryParams = GetQueryParameterString(parameters);

                // create the request
                var uriRequest = new Uri($"{url}{endpoint}{queryParams}");
                // The token is read even when useAuth is false; it only reaches the request when
                // useAuth is true.
                var accessToken = await SessionService.GetCurrentAccessToken();
                var httpRequestMessage = new HttpRequestMessage();

                httpRequestMessage.Method = HttpMethod.Get;
                httpRequestMessage.RequestUri = uriRequest;
                if (useAuth)
                {
                    httpRequestMessage.Headers.Add("Authorization", $"Bearer {accessToken}");
                }
                var httpResponseMessage = await _HttpClient.SendAsync(httpRequestMessage);
                return await HandleResult<T>(httpResponseMessage);
            }
            catch (Exception ex)
            {
                AppLogger.LogError("MobileRequest", "GET", $"{url}{endpoint}{queryParams}, ERROR MSG: {ex.Message}");
                return default;// the referring class can deal with null
            }
        }


        /// <summary>
        /// Uploads files plus string fields as multipart/form-data and returns the deserialized
        /// reply. Unlike GetRequest, the catch returns a fresh new T(), which is why T needs a
        /// parameterless constructor. HandleResult can still yield default for error statuses.
        /// </summary>
        public static async Task<T> PostMultiPartForm<T>(string endpoint, List<string> pathsOfFilesToInclude, Dictionary<string, string> parameters, bool useAuth = true)
            where T : new()
        {
            var url = string.Empty;

            try
            {
                url = $"https://{SessionService.CurrentClientDomain}/";

                // create the request
                var uriRequest = new Uri($"{url}{endpoint}");
                var accessToken = await SessionService.GetCurrentAccessToken();
                var httpRequestMessage = new HttpRequestMessage();

                httpRequestMessage.Method = HttpMethod.Post;
                httpRequestMessage.RequestUri = uriRequest;
                if (useAuth)
                {
                    httpRequestMessage.Headers.Add("Authorization", $"Bearer {accessToken}");
                }

                // Disposed when the method exits, after SendAsync has completed; disposing
                // multipart content also disposes the StreamContent parts and the file streams
                // they wrap.
                using var content = new MultipartFormDataContent();
                // Each parameter becomes a plain text part named by its key.
                foreach (var key in parameters.Keys)
                {
                    content.Add(new StringContent(parameters[key]), key);
                }

                foreach (var path in pathsOfFilesToInclude)
                {
                    // The last non-empty segment after '/' becomes the upload name, e.g.
                    // "/data/files/photo.jpg" gives "photo.jpg". A path with no segments, such as
                    // "" or "/", falls back to a new GUID. Only '/' is treated as a separator.
                    var filename = path.Split("/", StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).LastOrDefault()
                                    ?? Guid.NewGuid().ToString();

                    // A missing or unreadable path throws here, which abandons the whole upload
                    // and returns new T() from the catch.
                    var fileToUpload = File.OpenRead(path);
                    // Divides by 1024 twice, so 2,097,152 bytes logs as 2; float division keeps
                    // fractions such as 0.5.
                    var fileSize = $"File Size {fileToUpload.Length / 1024f / 1024f} mb";
                    AppLogger.LogInformation("MobileRequest", "PostMultiPartForm", fileSize);

                    var fileContent = new StreamContent(fileToUpload);
                    fileContent.Headers.Add("Content-Type", "application/octet-stream");
                    fileContent.Headers.Add("Content-Disposition", $"form-data; name=\"file\"; filename=\"{filename}\"");

                    // Every file is added under the same part name "file" and is followed by a
                    // "fileName" text part, so several files produce repeated pairs in path order.
                    content.Add(fileContent, "file", filename);
                    content.Add(new StringContent(filename), "fileName");
                }

                httpRequestMessage.Content = content;
                var httpResponseMessage = await _HttpClient.SendAsync(httpRequestMessage);
                return await HandleResult<T>(httpResponseMessage);
            }
            catch (Exception ex)
            {
                AppLogger.LogError("MobileRequest", "POST", $"{url}{endpoint}, ERROR MSG: {ex.Message}");
                return new T();// the referring class can deal with default (T)
            }
        }

        /// <summary>
        /// Serializes jsonBody with default System.Text.Json options (runtime type used, property
        /// names kept as written) and posts it as UTF-8 JSON. A null jsonBody sends an empty body
        /// that still carries the application/json type. On an exception it returns default!, which
        /// is null for reference types and false or 0 for value types despite the new() constraint.
        /// </summary>
        public static async Task<T> PostRequest<T>(string endpoint, object? jsonBody, bool useAuth = true)
            where T : new()
        {
            var url = string.Empty;

            try
            {
                url = $"https://{SessionService.CurrentClientDomain}/";

                // create the request
                var uriRequest = new Uri($"{url}{endpoint}");
                var accessToken = await SessionService.GetCurrentAccessToken();
                var jsonRequestBody = jsonBody != null
                                        ? JsonSerializer.Serialize(jsonBody)
                                        : string.Empty;

                var httpRequestMessage = new HttpRequestMessage();
                httpRequestMessage.Method = HttpMethod.Post;
                httpRequestMessage.RequestUri = uriRequest;
                if (useAuth)
                {
                    httpRequestMessage.Headers.Add("Authorization", $"Bearer {accessToken}");
                }
                httpRequestMessage.Content = new StringContent(jsonRequestBody, _Encoding, "application/json");
                var httpResponseMessage = await _HttpClient.SendAsync(httpRequestMessage);
                return await HandleResult<T>(httpResponseMessage);
            }
            catch (Exception ex)
            {
                AppLogger.LogError("MobileRequest", "POST", $"{url}{endpoint}, ERROR MSG: {ex.Message}");
                return default!;// the referring class can deal with default (T)
            }
        }

        /// <summary>
        /// Posts a JSON body and returns the raw response bytes without going through HandleResult.
        /// Only 200 OK yields data. Any other status, including other 2xx codes, and any exception
        /// give a zero-length array, the same result as an empty file.
        /// </summary>
        public static async Task<byte[]> FileViaPost(string endpoint, object jsonBody, bool useAuth = true)
        {
            string url = String.Empty;

            try
            {
                url = $"https://{SessionService.CurrentClientDomain}/";

                // create the request
                var uriRequest = new Uri($"{url}{endpoint}");
                var accessToken = await SessionService.GetCurrentAccessToken();
                var jsonRequestBody = jsonBody != null
                                        ? JsonSerializer.Serialize(jsonBody)
                                        : string.Empty;
                var httpRequestMessage = new HttpRequestMessage();
                httpRequestMessage.Method = HttpMethod.Post;
                httpRequestMessage.RequestUri = uriRequest;
                if (useAuth)
                {
                    httpRequestMessage.Headers.Add("Authorization", $"Bearer {accessToken}");
                }
                httpRequestMessage.Content = new StringContent(jsonRequestBody, _Encoding, "application/json");
                var response = await _HttpClient.SendAsync(httpRequestMessage);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    // The whole body is buffered in memory before being returned as an array.
                    var responseStream = await response.Content.ReadAsStreamAsync();
                    var ms = new MemoryStream();
                    responseStream.CopyTo(ms);

                    return ms.ToArray();
                }
                return new byte[0];
            }
            catch (Exception ex)
            {
                AppLogger.LogError("MobileRequest", "POST", $"{url}{endpoint}, ERROR MSG: {ex.Message}");
                return new byte[0];
            }
        }

        /// <summary>
        /// Downloads from an absolute URL exactly as given, without the client domain and without
        /// any Authorization header. It follows the same 200-only and empty-array rules as
        /// FileViaPost.
        /// </summary>
        public static async Task<byte[]> GetFileFrom(string url)
        {
            try
            {
                // create the request
                var uriRequest = new Uri(url);
                var httpRequestMessage = new HttpRequestMessage();
                httpRequestMessage.Method = HttpMethod.Get;
                httpRequestMessage.RequestUri = uriRequest;
                var response = await _HttpClient.SendAsync(httpRequestMessage);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    var responseStream = await response.Content.ReadAsStreamAsync();
                    var ms = new MemoryStream();
                    responseStream.CopyTo(ms);

                    return ms.ToArray();
                }
                return new byte[0];
            }
            catch (Exception ex)
            {
                AppLogger.LogError("MobileRequest", "GET", $"{url}, ERROR MSG: {ex.Message}");
                return new byte[0];
            }
        }

        /// <summary>
        /// Sends DELETE with a JSON body; a null jsonBody sends an empty application/json body.
        /// Failures are logged under "Delete" with the endpoint as the second field and return new
        /// T(), as PostMultiPartForm does.
        /// </summary>
        public static async Task<T> Delete<T>(string endpoint, object? jsonBody, bool useAuth = true)
            where T : new()
        {
            var url = string.Empty;

            try
            {
                url = $"https://{SessionService.CurrentClientDomain}/";
                var uriRequest = new Uri($"{url}{endpoint}");
                var accessToken = await SessionService.GetCurrentAccessToken();
                var jsonRequestBody = jsonBody != null
                                        ? JsonSerializer.Serialize(jsonBody)
                                        : string.Empty;
                var httpRequestMessage = new HttpRequestMessage();
                httpRequestMessage.RequestUri = uriRequest;
                httpRequestMessage.Method = HttpMethod.Delete;
                httpRequestMessage.Content = new StringContent(jsonRequestBody, _Encoding, "application/json");
                if (useAuth)
                {
                    httpRequestMessage.Headers.Add("Authorization", $"Bearer {accessToken}");
                }
                var httpResponseMessage = await _HttpClient.SendAsync(httpRequestMessage);
                return await HandleResult<T>(httpResponseMessage);
            }
            catch (Exception ex)
            {
                AppLogger.LogError("Delete", endpoint, $"{url}{endpoint}, ERROR MSG: {ex.Message}");
                return new T();// the referring class can deal with default (T)
            }
        }

        /// <summary>
        /// Reads the body first, then chooses by status. 400, 404, 500 and 503 are logged with the
        /// request path and give default. 401 and 403 log nothing but send an "appuseraccess"
        /// message through AppMessagingService and give default. Every other status, including
        /// other 4xx and 5xx codes, is deserialized as if it succeeded.
        /// </summary>
        private static async Task<T?> HandleResult<T>(HttpResponseMessage responseMessage)
        {
            var responseStr = await responseMessage.Content.ReadAsStringAsync();
            // An empty body becomes an empty JSON object so Deserialize has input. A class T then
            // becomes an instance with default members, while a list or bool T fails to parse and
            // yields default through the catch below.
            responseStr = string.IsNullOrEmpty(responseStr) ? "{ }" : responseStr;

            switch (responseMessage.StatusCode)
            {
                case HttpStatusCode.BadRequest:
                    AppLogger.LogError("MobileRequest", "HandleResult", $"BadRequest {responseMessage.RequestMessage?.RequestUri?.PathAndQuery}");
                    return default;
                case HttpStatusCode.Unauthorized:
                case HttpStatusCode.Forbidden:
                    AppMessagingService.Send("appuseraccess", "Access Denied", "Invalid username or password.");
                    return default;
                case HttpStatusCode.NotFound:
                    AppLogger.LogError("MobileRequest", "HandleResult", $"NotFound {responseMessage.RequestMessage?.RequestUri?.PathAndQuery}");
                    return default;
                case HttpStatusCode.InternalServerError:
                case HttpStatusCode.ServiceUnavailable:
                    AppLogger.LogError("MobileRequest", "HandleResult", $"ServerError {responseMessage.RequestMessage?.RequestUri?.PathAndQuery}");
                    return default;
                default:
                    try
                    {
                        // A literal "null" body deserializes to null, which also returns default.
                        var responseObj = JsonSerializer.Deserialize<T>(responseStr);
                        return responseObj ?? default;
                    }
                    catch (Exception ex)
                    {
                        AppLogger.LogError("MobileRequest", "HandleResult", ex.Message);
                        return default;
                    }
            }
        }


        /// <summary>
        /// Posts the stored token pair to api/token/refresh and saves the reply through
        /// SessionService.SaveAuth. It does nothing unless both stored tokens are non-blank. The
        /// request carries no Authorization header, and there is no catch here, so network or JSON
        /// errors reach the caller.
        /// </summary>
        public static async Task GetNewAccessToken()
        {
            var accessToken = await SessionService.GetCurrentAccessToken();
            var refreshToken = await SessionService.GetCurrentRefreshToken();

            if (!string.IsNullOrWhiteSpace(accessToken) && !string.IsNullOrWhiteSpace(refreshToken))
            {
                var body = new
                {
                    accessToken = accessToken ?? "",
                    refreshToken = refreshToken ?? ""
                };

                var requestJson = JsonSerializer.Serialize(body);
                var requestContent = new StringContent(requestJson, Encoding.UTF8, "application/json");
                var url = $"https://{SessionService.CurrentClientDomain}/";

                var response = await _HttpClient.PostAsync($"{url}api/token/refresh", requestContent);
                var responseBody = await response.Content.ReadAsStringAsync();

                // The reply is checked as text, case-insensitively, for known refusal phrases
                // before any JSON parsing; a match stores empty strings for both tokens.
                if (responseBody.Contains("refresh token cannot be generated", StringComparison.CurrentCultureIgnoreCase) ||
                    responseBody.Contains("unable to generate refresh token", StringComparison.CurrentCultureIgnoreCase) ||
                    responseBody.Contains("access denied", StringComparison.CurrentCultureIgnoreCase))
                {
                    AppLogger.LogInformation("LogToCloud", "GetNewAccessToken", $"AUTH REFRESH FAIL >>> {responseBody} <<<");
                    await SessionService.SaveAuth("", "");
                }
                else
                {
                    // Expects a flat object of string values; a non-string value makes Deserialize
                    // throw.
                    var tokens = JsonSerializer.Deserialize<Dictionary<string, string>>(responseBody);
                    if (tokens != null)
                    {
                        // A missing or empty accessToken saves an empty access token, while a
                        // missing refreshToken keeps the old one. For example, a reply of only
                        // {"accessToken":"X"} saves X with the previous refresh token.
                        var newAccessToken = string.Empty;
                        var newRefreshToken = refreshToken ?? "";

                        if (tokens.TryGetValue("accessToken", out string? value) && !string.IsNullOrEmpty(value))
                        {
                            newAccessToken = value;
                        }

                        if (tokens.TryGetValue("refreshToken", out string? val) && !string.IsNullOrEmpty(val))
                        {
                            newRefreshToken = val;
                        }
                        await SessionService.SaveAuth(newAccessToken, newRefreshToken);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the query suffix including its leading '?'. Values are URL-encoded and keys are
        /// not; null or empty input gives "", so the URL ends at the endpoint. Example: {name: "a
        /// b", id: "7"} gives "?name=a+b&amp;id=7" in dictionary enumeration order.
        /// </summary>
        static string GetQueryParameterString(Dictionary<string, string> queryParameters)
        {
            if (queryParameters is null)
            {
                return string.Empty;
            }

            if (queryParameters.Count == 0)
            {// empty dictionary
                return string.Empty;
            }

            return $"?{string.Join("&", queryParameters.Select(param => $"{param.Key}={WebUtility.UrlEncode(param.Value)}"))}";
        }

    }
}
