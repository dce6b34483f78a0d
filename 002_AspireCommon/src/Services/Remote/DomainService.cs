/*
 * Looks up domain and course information and resolves web-view redirect URLs. The two-argument
 * GetWebViewRedirect builds an AngularAuth.ashx URL and delegates to the one-argument overload.
 * That overload sends a GET with the session token and reads redirect_url from the JSON answer.
 * Both overloads catch and log exceptions, so a failure returns an empty string rather than
 * throwing.
 */
using System.Net.Http.Headers;
using System.Text.Json;
using Aspire.Common.Models;
using Aspire.Common.Utilities;

namespace Aspire.Common.Services.Remote;

public class DomainService : IDomainService
{
    public async Task<DomainInfo> GetDomainInfo()
    {
        var response = await MobileRequest.GetRequest<DomainInfo>(APIEndpoint.GetCourseInfoByDomain, new Dictionary<string, string>(), false);

        return response ?? new DomainInfo();
    }

    public async Task<string?> GetCourseContentRedirect(int courseID)
    {
        return await GetWebViewRedirect("course", courseID.ToString());
    }

    public async Task<string?> GetWebViewRedirect(string type, string id)
    {
        var redirectUrl = "";
        try
        {
            var baseUri = String.Format(APIEndpoint.BaseURL, SessionService.CurrentClientDomain);
            var url = baseUri + APIEndpoint.WebViewRedirect;
            url += @$"?RouteType={type}&GenID={id}";

            redirectUrl = await GetWebViewRedirect(url);
        }
        catch (Exception ex)
        {
            AppLogger.LogError(nameof(DomainService), "GetWebViewRedirect(type, id)", ex);
        }

        return redirectUrl;
    }

    public async Task<string?> GetWebViewRedirect(string givenUrl)
    {
        var redirectUrl = "";

        try
        {
            using var client = new HttpClient();

            using var request = new HttpRequestMessage();
            request.RequestUri = new Uri(givenUrl);
            request.Method = HttpMethod.Get;

            // The access token goes in a header literally named "JWT", not in Authorization.
            request.Headers.Add("JWT", await SessionService.GetCurrentAccessToken());

            using var response = await client.SendAsync(request);

            // The body is read whatever the status code. A non-JSON body makes Deserialize throw
            // into the catch, which ends in "".
            var body = await response.Content.ReadAsStringAsync();

            var bodyObj = JsonSerializer.Deserialize<WebViewRedirectResponse>(body);

            redirectUrl = bodyObj?.redirect_url;
        }
        catch (Exception ex)
        {
            AppLogger.LogError(nameof(DomainService), "GetWebViewRedirect(givenUrl)", ex);
        }

        // A missing redirect_url becomes "" here, so callers never receive null despite the
        // nullable return type.
        return redirectUrl ?? "";
    }

    public async Task<int> GetSurveyIDFromSessionID(string sessionID)
    {
        // The client domain and session id are posted together as a JsonString pair. A null reply
        // is replaced by a default SurveyIDReturn before SurveyID is read.
        var response = await MobileRequest.PostRequest<SurveyIDReturn>(APIEndpoint.GetSurveyID,
            new JsonString<string, string>(SessionService.CurrentClientDomain, sessionID), false);

        if (response == null)
            response = new SurveyIDReturn();

        return response.SurveyID;
    }
}
