/*
 * Static string helpers for a MAUI app: URL and query-string parsing, image and logo URLs built
 * from session state, cache file paths, time and date formatting, HTML stripping, email checks,
 * and reading a user ID from the session's JWT. Several methods read SessionService (client
 * domain, course ID, access token), so their results depend on what it holds when called.
 * GetUploadMethodFrom and GetGenericIdFrom test the same four markers in the same order, so one
 * path piece yields a matching method name and ID. No method keeps state of its own.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Microsoft.Maui;
using System.IdentityModel.Tokens.Jwt;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.IdentityModel.Tokens;
using System.Web;
using Aspire.Common.Services;
using System.Globalization;
using Microsoft.Maui.Storage;

namespace Aspire.Common.Utilities
{
    public static class StringUtils
    {
        public static string GetLastURLPathFrom(this string url)
        {
            // Takes the text after the last slash, then drops any query string; "a/b/c.png?x=1"
            // gives "c.png", and a null url gives "".
            return (url?.Split('/').LastOrDefault() ?? "").Split('?').First();
        }

        public static string ValidateImageUrlString(string url)
        {
            // Absolute https URLs pass through unchanged; anything else is treated as a path on
            // the static host, with backslashes turned into forward slashes.
            return (Uri.TryCreate(url, UriKind.Absolute, out Uri urlObj) && urlObj.Scheme == Uri.UriSchemeHttps)
                ? url
                : "https://static.learning.example" + url.Replace(@"\", @"/");
        }

        public static string GetCompanyImageSource()
        {

            string subDomain = $"https://{SessionService.CurrentClientDomain}/";

            // The logo URL is built from the client domain and course ID that SessionService holds
            // at call time.
            string pathToCompanyLogo = $"/courses/course_{SessionService.PKCourseID}/Masterimages/logo.png";
            return (subDomain + pathToCompanyLogo);
        }
        public static string GeneratePathForFileWithExtension(string extension, string prefix = "/AppRecord")
        {
            // The extension is appended directly to the prefix, so callers include the dot; ".mp4"
            // gives the cache directory plus "/AppRecord.mp4", and the same arguments always give
            // the same path.
            var fileName = prefix + extension;

            var basePath = FileSystem.Current.CacheDirectory;         
            // Creating the cache directory when missing lets callers write to the returned path
            // straight away.
            if (!Directory.Exists(basePath))
            {
                Directory.CreateDirectory(basePath);
            }

            return basePath + fileName;
        }

        public static string MillisToString(int millis)
        {
            var timeSpan = TimeSpan.FromMilliseconds(millis);
            var formatString = "mm\\:ss";
            var unit = "s";

            // Under an hour shows minutes:seconds with "s", otherwise hours:minutes with "min";
            // 90,000 ms gives "01:30s" and 5,400,000 ms gives "01:30min". The "hh" part omits
            // whole days.
            if (timeSpan.TotalHours >= 1)
            {
                formatString = "hh\\:mm";
                unit = "min";
            }

            return timeSpan.ToString(formatString) + unit;
        }

        public static string GetFinalElementFromPath(string path)
        {
            // Empty segments are dropped, so a trailing slash is ignored; "a/b/" gives "b".
            return path.Split('/', StringSplitOptions.RemoveEmptyEntries).Last();
        }

        public static string GetPastDueDateStr(string supposedPastDueDateStr)
        {
            var pastDueDateStr = "";
            try
            {
                DateTime today = DateTime.Today;
                // Parsing uses the current culture; only a date strictly before today is returned
                // formatted, while today, future dates or unparseable text give "".
                if (DateTime.TryParse(supposedPastDueDateStr, out DateTime supposedPastDueDate))
                {

                    if (supposedPastDueDate < today)
                    {
                        pastDueDateStr = supposedPastDueDate.ToString("M/dd/yy");
                    }
                }
            }
            catch (Exception e)
            {
                if (supposedPastDueDateStr != null)
                {
                    AppLogger.LogError("StringUtils", $"GetPastDueDateStr({supposedPastDueDateStr})", e);
                }
            }

            return pastDueDateStr;
        }

        /// <summary>
        /// Keeps only the digit characters, in order; "a1-2b3" gives "123".
        /// </summary>
        public static string GetNumbers(string text)=> new string(text.Where(c => char.IsDigit(c)).ToArray());

        public static string GetUploadMethodFrom(string lastPathPiece)
        {
            // The markers are checked in a fixed order and the first one found wins; no match
            // gives "".
            if (lastPathPiece.Contains("profilegreetingvideo"))
            {
                return "profilegreetingvideo";
            }
            if (lastPathPiece.Contains("profilepicture"))
            {
                return "profilepicture";
            }
            if (lastPathPiece.Contains("coursevideoresponse"))
            {
                return "coursevideoresponse";
            }
            if (lastPathPiece.Contains("learningplanvideoresponse"))
            {
                return "learningplanvideoresponse";
            }

            return "";
        }

        public static int GetGenericIdFrom(string lastPathPiece)
        {
            int queryFormID = -1;
            string perhapsID = "";

            // The marker is removed and the rest parsed as the ID; "profilepicture42" gives 42,
            // while no marker or a non-integer remainder leaves -1.
            if (lastPathPiece.Contains("profilegreetingvideo"))
            {
                perhapsID = lastPathPiece.Replace("profilegreetingvideo", "");
            }

            else if (lastPathPiece.Contains("profilepicture"))
            {
                perhapsID = lastPathPiece.Replace("profilepicture", "");
            }
            else if (lastPathPiece.Contains("coursevideoresponse"))
            {
                perhapsID = lastPathPiece.Replace("coursevideoresponse", "");
            }
            else if (lastPathPiece.Contains("learningplanvideoresponse"))
            {
                perhapsID = lastPathPiece.Replace("learningplanvideoresponse", "");
            }

            if (int.TryParse(perhapsID, out int parsedID))
            {
                queryFormID = parsedID;
            }
            return queryFormID;
        }

        public static async Task<int> GetUserIDFromJWT()
        {
            string bearerJWT = await SessionService.GetCurrentAccessToken();
            var handler = new JwtSecurityTokenHandler();
            var token = handler.ReadToken(bearerJWT) as JwtSecurityToken;

            int userID = 0;
            // Looks for the sid claim among the payload entries; if it is absent the result stays
            // 0.
            foreach (KeyValuePair<string, object> keyvalueitem in token.Payload)
            {
                if (keyvalueitem.Key == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid")
                {
                    userID = Convert.ToInt32(keyvalueitem.Value);
                }

            }

            return userID;
        }

        public static string StripHTML(string input)
        {
            if (input == null) return string.Empty;
            // Entities are decoded before tags are removed, so an encoded "&lt;b&gt;" becomes
            // "<b>" and is stripped too; tags holding characters outside the class, such as ".",
            // are left in place.
            return Regex.Replace(HttpUtility.HtmlDecode(input), @"<[\/a-zA-Z0-9= ""\""''#;:()$_-]*?>", string.Empty);
        }
    
        public static bool IsValidEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
                return false;
    
            // The domain part is converted to its ASCII form before the pattern check, with a 200
            // ms limit on the replacement.
            try
            {
                // Normalize the domain
                // Examples from https://docs.microsoft.com/en-us/dotnet/standard/base-types/regular-expression-language-quick-reference#unicode-general-category
                // замена.рф => замена.xn--p1acf
                // Xn--Mxac.Xn--P1Acf => xn--mxac.xn--p1acf - Facebook: Arab country names
                // ModiseTour@Microsoft.CC => modisetour@microsoft.cc
    
                email = Regex.Replace(email, @"(@)(.+)$", DomainMapper, RegexOptions.None, TimeSpan.FromMilliseconds(200));
            }
            catch (RegexMatchTimeoutException)
            {
                // The domain mapping took too long
                return false;
            }
            catch (ArgumentException)
            {
                // If anything fails during normalizaiton, treat it as having failed validation
                return false;
            }
            
            try
            {
                return Regex.IsMatch(
                    email,
                    @"^[^@\s]+@[^@\s]+\.[^@\s]+$",
                    RegexOptions.IgnoreCase, TimeSpan.FromMilliseconds(250));
            }
            catch (RegexMatchTimeoutException)
            {
                // The regex took too long
                return false;
            }
            
            string DomainMapper(Match match)
            {
                // IdnMapping class with default property values.
                IdnMapping idnMapping = new IdnMapping();
    
                // GetAscii throws ArgumentException on an invalid domain label, which the
                // enclosing catch turns into false.
                var domainName = idnMapping.GetAscii(match.Groups[2].Value);
                return match.Groups[1].Value + domainName;
            }
        }

        public static int GetIntFrom(string queryParams, string key)
        {
            //"?id=93423211"
            if (string.IsNullOrEmpty(queryParams)) return 0;
            // A leading "?" is optional. Pairs split on "&", the key match is case-sensitive and
            // the first match wins; "?id=93423211&x=1" with key "id" gives 93423211. A pair whose
            // value contains "=" fails the length check and is skipped. A missing key or a
            // non-integer value gives 0.
            if (queryParams[0] == '?') queryParams = queryParams.Substring(1);

            var splitURL = queryParams.Split('&');
            for (int i = 0; i < splitURL.Length; ++i)
            {
                var splitParam = splitURL[i].Split('=');
                if (splitParam.Length == 2 && splitParam[0] == key)
                {
                    if (!int.TryParse(splitParam[1], out int result))
                    {
                        return 0;
                    }

                    return result;
                }
            }

            return 0;
        }

        public static string GetStringFrom(string queryParams, string key)
        {
            if (string.IsNullOrEmpty(queryParams)) return string.Empty;
            // Same parsing as GetIntFrom, but the raw value is returned without URL decoding, or
            // "" when the key is absent.
            if (queryParams[0] == '?') queryParams = queryParams.Substring(1);

            var splitURL = queryParams.Split('&');
            for (int i = 0; i < splitURL.Length; ++i)
            {
                var splitParam = splitURL[i].Split('=');
                if (splitParam.Length == 2 && splitParam[0] == key)
                {
                    return splitParam[1];
                }
            }

            return string.Empty;
        }
    }
}
