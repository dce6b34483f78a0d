/*
 * Uploads media files and calls delete operations against the mediarecord API, and fetches the
 * tokens and data that go with them. One HttpClient per instance carries the upload traffic. Each
 * upload builds its URL from the client domain, the method and a token. When the session is logged
 * in, that token is first refreshed through GetRedisToken. Any exception during an upload is
 * logged and turns into an empty MediaRecordResponse.
 */
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Text.Json;
using Aspire.Common.Models;
using Aspire.Common.Utilities;

namespace Aspire.Common.Services.Remote;

public class FileServices : IFileServices
{
    /// <summary>
    /// Reused for every upload from this instance. It accepts only TLS 1.2 and allows ten minutes
    /// per request, so large video files can finish.
    /// </summary>
    HttpClient _client;

    public FileServices()
    {
        var handler = new HttpClientHandler
        {
            SslProtocols = SslProtocols.Tls12
        };

        _client = new HttpClient(handler);
        _client.Timeout = TimeSpan.FromMinutes(10);
    }

    public async Task<MediaRecordResponse> UploadMediaRecordingAngular(string redisToken,
        string filePath, string method, int genericId = 0,
        string fileName = "", string fileNameWithExtension = "",
        string deleteVirtualPath = "", int genericType = 0)
    {
        try
        {
            if (SessionService.IsLoggedIn)
            {
                // When logged in, the caller's redisToken is discarded and a fresh one is
                // generated for this method and genericId. Otherwise the passed token is sent as
                // is.
                redisToken = await GetRedisToken(method, genericId);
            }
                
            var route = APIEndpoint.UploadFileAngular;

            var baseUri = String.Format(APIEndpoint.BaseURL, SessionService.CurrentClientDomain);

            var url = baseUri + route + @$"?method={method}&rtok={redisToken}";

            var request = new HttpRequestMessage();
            request.RequestUri = new Uri(url);
            request.Method = HttpMethod.Post;

            using var content = new MultipartFormDataContent();

            // A non-empty deleteVirtualPath switches to a form-only request that sends no file. In
            // that case filePath is never opened.
            if (!string.IsNullOrEmpty(deleteVirtualPath))
            {
                content.Add(new StringContent(deleteVirtualPath), "deleteVirtualPath");
                content.Add(new StringContent(genericId.ToString()), "genericId");
                content.Add(new StringContent(genericType.ToString()), "genericType");

                request.Content = content;

                var resp = await _client.SendAsync(request);

                var json = await resp.Content.ReadAsStringAsync();

                return JsonSerializer.Deserialize<MediaRecordResponse>(json) ?? new MediaRecordResponse();
            }
            else
            {
                // The stream is disposed when this block exits, which is after SendAsync and the
                // response read have completed.
                using var fileStreamForParam = File.OpenRead(filePath);

                // Bytes are divided twice by 1024, so 5,242,880 bytes logs as "Video Size 5 mb".
                var fileSizeMsg = @$"Video Size {fileStreamForParam.Length / 1024f / 1024f} mb";
                AppLogger.LogInformation(nameof(FileServices), nameof(UploadMediaRecordingAngular), fileSizeMsg);

                var fileContent = new StreamContent(fileStreamForParam);
                fileContent.Headers.Add("Content-Type", "multipart/form-data");
                fileContent.Headers.Add("Content-Disposition", @$"form-data; name=""file""; filename=""" + fileNameWithExtension + @"""");

                content.Add(fileContent, "file", fileNameWithExtension);
                content.Add(new StringContent(fileName), "fileName");
                content.Add(new StringContent(genericId.ToString()), "genericId");

                request.Content = content;

                var resp = await _client.SendAsync(request);

                var json = await resp.Content.ReadAsStringAsync();

                // A 413 answer comes back as text rather than JSON, so it is detected by substring
                // and mapped to the "failure-too-large" status instead of failing in Deserialize.
                if (json.ToLower().Contains("413 request entity too large"))
                {
                    return new MediaRecordResponse()
                    {
                        Message = "FileTooLarge",
                        Status = "failure-too-large"
                    };
                }

                return JsonSerializer.Deserialize<MediaRecordResponse>(json) ?? new MediaRecordResponse();
            }
        }
        catch (Exception ex)
        {
            AppLogger.LogError(nameof(FileServices), "UploadMediaRecord", ex);
            return new MediaRecordResponse();
        }
    }

    public async Task<MediaRecordData> GetRedisDataFor(string token)
    {
        var values = new Dictionary<string, string>
        {
            { "token", token }
        };
        // A null reply becomes an empty MediaRecordData, so callers need no null check.
        var response = await MobileRequest.GetRequest<MediaRecordData>(APIEndpoint.GetRedisData, values, true);

        if (response == null)
            response = new MediaRecordData();

        return response;
    }

    /// <summary>
    /// Gets the json web token that acts as a server token for uploading to the mediarecord api.
    /// </summary>
    public async Task<string> GetRedisToken(string type, int genID = -1)
    {
        // The JSON is built by string interpolation. For type "video" and genID 7, it produces
        // {"type":"video","genericId":7}.
        var mediaRequestData = $"{{\"type\":\"{type}\",\"genericId\":{genID}}}";
        var values = new Dictionary<string, string>
        {
            { "mediaRequestData", mediaRequestData }
        };
        var response = await MobileRequest.GetRequest<string>(APIEndpoint.GenerateRedisToken, values, true);

        return response ?? "";
    }
}
