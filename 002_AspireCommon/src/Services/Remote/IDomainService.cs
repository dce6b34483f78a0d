/*
 * Remote domain lookups for domain info, redirect strings and a survey id found from a session id.
 * GetWebViewRedirect takes either a type and id or a URL.
 */
using Aspire.Common.Models;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public  interface IDomainService
    {
        Task<DomainInfo> GetDomainInfo();
        Task<string> GetCourseContentRedirect(int courseID);
        Task<string> GetWebViewRedirect(string type, string id);
        Task<string> GetWebViewRedirect(string givenUrl);
        Task<int> GetSurveyIDFromSessionID(string sessionID);
    }
}
