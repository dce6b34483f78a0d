/*
 * Keeps session and app settings as static properties backed by device preferences, and keeps the
 * access and refresh tokens in secure storage, so values outlive a restart. Flags are stored as
 * "1" or "0", and integers are stored as text that falls back to a default when it won't parse.
 * The class also checks token expiry from the JWT exp claim, performs the manual login request,
 * and builds the JavaScript that hands the token and roles to the web content. LogOut resets the
 * login flags; with clearClient it also wipes storage and the local tables.
 */
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Microsoft.Maui.Storage;
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Text.Json;
using System.Threading.Tasks;

namespace Aspire.Common.Services
{
    public static class SessionService
    {
        public static async Task<string> GetCurrentAccessToken ()
        {
            string accessToken = await StorageService.GetSecureStorage("product_accessToken");
            // Secure storage yields null for a missing key; that becomes "", which
            // IsAuthTokenExpired treats as expired.
            return accessToken ?? "";
        }
        public static async Task<string> GetCurrentRefreshToken()
        {
            string refreshToken = await StorageService.GetSecureStorage("product_refreshToken");
            return refreshToken ?? "";
        }
        /// <summary>
        /// A missing token, or any failure reading or parsing it, counts as expired. Otherwise the
        /// token is expired only once the current UTC time is strictly after the exp time, so it is
        /// still valid at the exact second of expiry.
        /// </summary>
        public static async Task<bool> IsAuthTokenExpired()
        {
            try
            {
                string accessToken = await GetCurrentAccessToken();
                if (string.IsNullOrEmpty(accessToken))
                {
                    return true;
                }
                DateTime utcNow = DateTime.UtcNow;
                DateTime expDate = GetExpirationDateFromToken(accessToken);
                int diff = DateTime.Compare(utcNow, expDate);
                return diff > 0;
            }
            catch (Exception e) 
            {
                AppLogger.LogError("SessionService", "IsAuthTokenExpired()", e.Message);
                return true;
            }
        }

        public static bool IsSystemTheme
        {
            get
            {
                string value = StorageService.GetPreferences("SYSTHEME");
                // Any stored value other than "1", including a missing one, reads as false. The
                // other flag properties follow the same rule.
                return value == "1";
            }
            set
            {
                StorageService.SavePreferences("SYSTHEME", value ? "1" : "0");
            }
        }
        public static bool IsLoggedIn
        {
            get
            {
                string value = StorageService.GetPreferences("kSomeoneIsLoggedIn");
                return value == "1";
            }
            set
            {
                if(value)
                {
                    StorageService.SavePreferences("kSomeoneIsLoggedIn", "1");
                }
                else
                {
                    StorageService.SavePreferences("kSomeoneIsLoggedIn", "0");
                }                
            }
        }
        public static bool IsDarkModeOn
        {
            get
            {
                string value = StorageService.GetPreferences("kIsDarkModeOn");
                return value == "1";
            }
            set
            {
                if(value)
                {
                    StorageService.SavePreferences("kIsDarkModeOn", "1");
                }
                else
                {
                    StorageService.SavePreferences("kIsDarkModeOn", "0");
                }                
            }
        }
        /// <summary>
        /// An empty stored or assigned culture always becomes "en-US", so LanguageService always
        /// gets a culture name it can build.
        /// </summary>
        public static string CurrentCulture
        {
            get
            {
                string text = StorageService.GetPreferences("kCurrentCulture");
                if (!string.IsNullOrEmpty(text))
                {
                    return text;
                }
                return "en-US";
            }
            set
            {
                if (string.IsNullOrEmpty(value))
                {
                    StorageService.SavePreferences("kCurrentCulture", "en-US");
                }
                else
                {
                    StorageService.SavePreferences("kCurrentCulture", value);
                }                    
            }
        }

        public static string CurrentNotificationToken
        {
            get
            {
                return StorageService.GetPreferences("CurrentNotifDeviceToken");
            }
            set
            {
                StorageService.SavePreferences("CurrentNotifDeviceToken", value);
            }
        }
        public static string CurrentNotificationData
        {
            get
            {
                return StorageService.GetPreferences("kCurrentNotif");
            }
            set
            {
                StorageService.SavePreferences("kCurrentNotif", value);
            }
        }
        public static bool IsBiometricsEnabled
        {
            get
            {
                string result = StorageService.GetPreferences("kBioSignOnEnabled");
                return result == "1";
            }
            set
            {
                StorageService.SavePreferences("kBioSignOnEnabled", value ? "1" : "0");
            }
        }
        public static int BitAllowSSO
        {
            get
            {
                int result;
                // A missing or non-numeric value reads as 0. PKCourseID, LicenseType, IntStatus
                // and RosterID do the same.
                if (!int.TryParse(StorageService.GetPreferences("BitAllowSSO"), out result))
                {
                    return 0;
                }
                return result;
            }
            set
            {
                StorageService.SavePreferences("BitAllowSSO", $"{value}");
            }
        }
        public static int PKCourseID
        {
            get
            {
                int result;
                if (!int.TryParse(StorageService.GetPreferences("kPKCourseID"), out result))
                {
                    return 0;
                }
                return result;
            }
            set
            {
                StorageService.SavePreferences("kPKCourseID", $"{value}");
            }
        }
        public static int LicenseType
        {
            get
            {
                int result;
                if (!int.TryParse(StorageService.GetPreferences("kfkLicenseTypeID"), out result))
                {
                    return 0;
                }
                return result;
            }
            set
            {
                StorageService.SavePreferences("kfkLicenseTypeID", $"{value}");
            }
        }
        public static string CurrentDeepLinkURL
        {
            get
            {
                return StorageService.GetPreferences("kDeepLinkURL");
            }
            set
            {
                StorageService.SavePreferences("kDeepLinkURL", value);
            }
        }

        /// <summary>
        /// Returns true when the stored deep-link path is exactly "/app" or contains "/login?ocl=".
        /// In that case it logs out without clearing the client and broadcasts "qr-auto-handshake"
        /// for listeners to start a new client handshake. Other paths leave the session untouched.
        /// </summary>
        public static bool HasClientSwitched()
        {
            AppLogger.LogInformation("SessionService", "HasClientSwitched", $"CurrentDeepLinkUrl {CurrentDeepLinkURL}|CurrentDeepLinkQuery {CurrentDeepLinkQuery}");

            var result = false;
            if(CurrentDeepLinkQuery == "/app" || CurrentDeepLinkQuery.Contains("/login?ocl="))
            {
                LogOut(false);
                AppMessagingService.Send(controlId: "SessionService", messageType: "qr-auto-handshake", messageData: new { });
                result = true;
            }

            return result;
            
        }

        public static bool ShouldIOSShareLogs
        {
            get
            {
                string result = StorageService.GetPreferences("ios_share_logs");
                return result == "1";
            }
            set
            {
                StorageService.SavePreferences("ios_share_logs", value ? "1" : "0");
            }
        }
        public static int IntStatus
        {
            get
            {
                int result;
                if (!int.TryParse(StorageService.GetPreferences("kIntStatus"), out result))
                {
                    return 0;
                }
                return result;
            }
            set
            {
                StorageService.SavePreferences("kIntStatus", $"{value}");
            }
        }
        public static string AngularRole
        {
            get
            {
                string pref = StorageService.GetPreferences("ls.role");
                return pref ?? "";
            }
            set
            {
                StorageService.SavePreferences("ls.role", value);
            }
        }
        public static string AngularDatabase
        {
            get
            {
                string pref = StorageService.GetPreferences("ls.database");
                return pref ?? "";
            }
            set
            {
                StorageService.SavePreferences("ls.database", value);
            }
        }
        public static bool IsHarcodedClient
        {
            get
            {
                var boolString = StorageService.GetPreferences("IHC");
                if(boolString == null)
                {
                    boolString = "0";
                }
                return boolString == "1";
            }
            set
            {
                StorageService.SavePreferences("IHC", value ? "1" : "0");
            }
        }
        public static bool HasCheckedAnnouncementThisSession
        {
            get
            {
                var boolString = StorageService.GetPreferences("HCATS");
                if (boolString == null)
                {
                    boolString = "0";
                }
                return boolString == "1";
            }
            set
            {
                StorageService.SavePreferences("HCATS", value ? "1" : "0");
            }
        }
        public static bool UserHasGivenNotificationPermission
        {
            get
            {
                var boolString = StorageService.GetPreferences("UHGNP");
                if (boolString == null)
                {
                    boolString = "0";
                }
                return boolString == "1";
            }
            set
            {
                StorageService.SavePreferences("UHGNP", value ? "1" : "0");
            }
        }
        public static string CurrentNotifTokenPerms
        {
            get
            {
                var storedValue = StorageService.GetPreferences("CNTP");
                if (storedValue == null)
                {
                    storedValue = "";
                }
                return storedValue;
            }
            set
            {
                StorageService.SavePreferences("CNTP", value);
            }
        }
        public static bool OnPostResumedFired = false; 
        /// <summary>
        /// Builds a self-invoking script that marks the web app as mobile, stores the target path,
        /// and calls LoginWithToken. Serializing each value to JSON gives quoted string literals
        /// with escaping, so quotes in a token or path cannot break the script. For example, path
        /// "/dashboard" gives the content path "content2/dashboard". The script evaluates to
        /// "success", or to "failure-" followed by the caught error.
        /// </summary>
        public static async Task<string> GetAngularLoginFunction(string goToPath)
        {
            string token = await GetCurrentAccessToken();
            string path = goToPath ?? "";
            string pathLiteral = JsonSerializer.Serialize(path);
            string tokenLiteral = JsonSerializer.Serialize(token);
            string contentPathLiteral = JsonSerializer.Serialize("content2" + path);
            string script =
                $@"
(function triggerLogin() {{
    try {{
        localStorage.setItem('ls.ismobile', '1');        
        localStorage.setItem('ls.lastUrlBeforeLogin', {pathLiteral});
        AspireAppFuncs.namespace.LoginWithToken({tokenLiteral},{contentPathLiteral});
        return `success`;
    }} catch (e) {{
        return `failure-${{e}}`;
    }}
}})();";
            return script;
        }

        /// <summary>
        /// The authorization object is serialized twice: first to JSON text, then to a quoted
        /// literal of that text, because localStorage stores only strings. Role and database come
        /// from the stored Angular values. extraScript is inserted as-is at the end of the function
        /// body.
        /// </summary>
        public static async Task<string> GetAngularKeysSetFunction(string extraScript="")
        {
            string token = await GetCurrentAccessToken();
            string authorizationData = JsonSerializer.Serialize(new
            {
                isLoggedIn = true,
                token = token,
                idToken = "",
                clientPIN = "",
                userName = "",
                useRefreshTokens = false,
                isOpenInBrowser = true,
                access_token = "",
                refreshtoken = ""
            });
            string authorizationLiteral = JsonSerializer.Serialize(authorizationData);
            string databaseLiteral = JsonSerializer.Serialize(AngularDatabase);
            string roleLiteral = JsonSerializer.Serialize(AngularRole);
            string script =
                $@"
(function triggerKeysSet() {{    
    localStorage.setItem('ls.authorizationData', {authorizationLiteral});
    localStorage.setItem('{"ls.database"}', {databaseLiteral});
    localStorage.setItem('{"ls.role"}', {roleLiteral});
    localStorage.setItem('ls.ismobile', '1');
    {extraScript}
}})();";
            return script;
        }

        public static string CurrentClientDomain
        {
            get
            {
                return StorageService.GetPreferences("ClientDomain");
            }
            set
            {
                StorageService.SavePreferences("ClientDomain", value);
            }
        }

		public static string CurrentDeepLinkQuery
		{
			get
			{
				// Holds only the path and query that the setter extracted, or "" when none has
				// been stored.
				return StorageService.GetPreferences("kDeepLinkQuery");
			}
			set
			{
                try
                {
                    if (string.IsNullOrEmpty(value))
                    {
                        StorageService.SavePreferences("kDeepLinkQuery", "");
                    }
                    else
                    {
                        Uri uri = new Uri(value);

                        // Extract the path and query
                        string path = uri.PathAndQuery;
                        StorageService.SavePreferences("kDeepLinkQuery", path);
                    }
                }
                catch(Exception e)
                {
                    AppLogger.LogError("SessionService", "CurrentDeepLinkQuery", e.Message);
                }
			}
		}     
        /// <summary>
        /// Roles are kept as JSON under one preference. An empty value, or JSON that fails to
        /// deserialize, yields a default role with empty names and a null Menu, so callers never
        /// get null. Failures are logged with the stored text.
        /// </summary>
        public static AngularRole AngularRoles
        {
            get
            {
                AngularRole angularRoles = null;
                string currentRoles = StorageService.GetPreferences("kNGRLS");
                try
                {
                    if (!string.IsNullOrEmpty(currentRoles))
                    {
                        angularRoles = JsonSerializer.Deserialize<AngularRole>(currentRoles);
                    }
                }
                catch (Exception e)
                {
                    AppLogger.LogInformation("LogToCloud", "AngularRoles", $"Stored string {currentRoles} | {e}", null);
                }
                return angularRoles ?? new AngularRole { Menu = null, MenuName = "", RoleName = "" };
            }
            set
            {
                string rolesString = "";
                try
                {
                    // If serialization throws, the failure is logged and the previously stored
                    // roles are kept.
                    rolesString = JsonSerializer.Serialize(value);
                    StorageService.SavePreferences("kNGRLS", rolesString);
                    
                }
                catch (Exception e)
                {
                    AppLogger.LogInformation("LogToCloud", "AngularRoles", $"Failed to save string {rolesString} | {e}", null);
                }                
            }
        }

        public static bool NeedsToUpdateApp
        {
            get
            {
                var boolString = StorageService.GetPreferences("NTUA");
                if (boolString == null)
                {
                    boolString = "0";
                }
                return boolString == "1";
            }
            set
            {
                StorageService.SavePreferences("NTUA", value ? "1" : "0");
            }
        }
        public static IntPtr IOSBGTASKINT
        {
            get
            {
                int result;
                // Reading parses the stored text as an int and converts it to IntPtr, with -1 when
                // nothing parses. Only values within int range come back as written.
                return int.TryParse(StorageService.GetPreferences("IOSBGTASKINT"), out result) ? result : -1;
            }
            set
            {
                StorageService.SavePreferences("IOSBGTASKINT", value.ToString());
            }
        }

        public static bool NeedsToAcceptTermsAndConditions
        {
            get
            {
                var boolString = StorageService.GetPreferences("kNTATAC");
                if (boolString == null)
                {
                    boolString = "0";
                }
                return boolString == "1";
            }
            set
            {
                StorageService.SavePreferences("kNTATAC", value ? "1" : "0");
            }
        }

        public static string BannerColorHex
        {
            get
            {
                var color = StorageService.GetPreferences("BCH");
                return color ?? "";
            }
            set
            {
                StorageService.SavePreferences("BCH", value);
            }
        }

        public static bool HideForgotPassword
        {
            get
            {
                var hide = StorageService.GetPreferences("HFG9");                
                return hide == "1";
            }
            set
            {
                StorageService.SavePreferences("HFG9", value ? "1" : "0");
            }
        }
       
        /// <summary>
        /// Holds the Base64 database key created by DatabaseService. It reads as "" when unset,
        /// which makes the next DatabaseService construction create a new key and delete the old
        /// file.
        /// </summary>
        public static string DBKey
        {
            get
            {
                string key = StorageService.GetPreferences("VWtWS1RGSldhejA9");
                return key ?? "";
            }
            set
            {
                StorageService.SavePreferences("VWtWS1RGSldhejA9", value);
            }
        }

        /// <summary>
        /// The roster id that SaveAuth takes from the token. DatabaseService uses it to stamp
        /// inserted rows and to filter reads.
        /// </summary>
        public static int RosterID
        {
            get
            {
                int retValue;
                if (!int.TryParse(StorageService.GetPreferences("rid") ?? "0", out retValue))
                {
                    return 0;
                }
                return retValue;
            }
            set
            {
                StorageService.SavePreferences("rid", value.ToString());
            }
        }

        /// <summary>
        /// These URLs are rebuilt from CurrentClientDomain on every read, so they follow a change
        /// of client at once.
        /// </summary>
        public static string AngularDashboardUrl => $"https://{CurrentClientDomain}/content2/dashboard/mobile";
        public static string AngularActivityDashboardUrl => $"https://{CurrentClientDomain}/content2/dashboard/activity";

        public static string AngularVoyagerSelectionUrl => $"https://{CurrentClientDomain}/content2/voyagerselection";
        public static string AngularLoginUrl => $"https://{CurrentClientDomain}/content2/access/login";

        public static void LogOut(bool clearClient=false)
        {
            // These two flags are always reset; the rest of the teardown happens only with
            // clearClient.
            IsLoggedIn = false;
            NeedsToAcceptTermsAndConditions = false;

            if(clearClient)
            {
				CurrentClientDomain = "";

                StorageService.RemoveSecureStorage("product_accessToken");
                StorageService.RemoveSecureStorage("product_refreshToken");
                // Clears every preference-backed property in this class, including DBKey,
                // RosterID, culture and theme, but not the secure-storage tokens, which are
                // removed separately above.
                StorageService.RemoveAllPreferences();
                StorageService.RemoveSecureStorage("ClientDomain");

                // Create the tables.
                DatabaseService.Current.CreateTable<VideoCoachingResult>();
                DatabaseService.Current.CreateTable<VideoCoachingSettings>();
                DatabaseService.Current.CreateTable<WrittenSpeech>();

                //we need to clear all the tables so if they come back they start from a clean slate
                try
                {
                    DatabaseService.Current.Clear<VideoCoachingResult>();
                }
                catch { }
                try
                {
                    DatabaseService.Current.Clear<VideoCoachingSettings>();
                }
				catch { }
                try
                {
                    DatabaseService.Current.Clear<WrittenSpeech>();
                }
				catch { }
			}
        }
        /// <summary>
        /// The token is parsed only to read its sid claim. A token that fails to parse, lacks the
        /// claim, or has a non-numeric sid leaves RosterID unchanged. Both tokens are then saved in
        /// every case. For example, sid "42" sets RosterID to 42, which later scopes the
        /// DatabaseService rows.
        /// </summary>
        public static async Task SaveAuth(string accessToken, string refreshToken)
        {
            try
            {
                var sid = ((JwtSecurityToken)new JwtSecurityTokenHandler().ReadToken(accessToken)).Claims
                    .First(claim => claim.Type == "http://schemas.xmlsoap.org/ws/2005/05/identity/claims/sid").Value;
                int pkPPL;
                if(int.TryParse(sid, out pkPPL))
                {
                    RosterID = pkPPL;
                }
            }
            catch
            {
            }
            
            await StorageService.SaveSecureStorage("product_accessToken", accessToken);
            await StorageService.SaveSecureStorage("product_refreshToken", refreshToken);
        }

        /// <summary>
        /// Nothing is saved, not even dark mode, when the preferences or their language are
        /// missing. The language is matched by description to pick a culture code; when no match is
        /// found, "" is written, which CurrentCulture stores as "en-US".
        /// </summary>
        public static void SaveUserPreferences(AspireUserPreferences preferences)
        {
            if(preferences == null)
            {
                return;
            }
            if (string.IsNullOrEmpty(preferences.CurrentLanguage))
            {
                return;
            }

            var settingLanguage = preferences.AvailableCultures == null ? null : preferences.AvailableCultures.FirstOrDefault(language => language.Description == preferences.CurrentLanguage);
            CurrentCulture = settingLanguage == null ? "" : settingLanguage.CultureCode;

            IsDarkModeOn = preferences.IsDarkModeOn;
        }

        private static DateTime GetExpirationDateFromToken(string token)
        {                
            // exp holds seconds since the Unix epoch, so the date is the epoch plus that many
            // seconds. For example, an exp of 90 gives 90 seconds past midnight on the epoch day,
            // UTC.
            var expireDate = new JwtSecurityToken(token).Payload.First(payload => payload.Key == "exp").Value;
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            epoch = epoch.AddSeconds((double)((long)expireDate));
            return epoch;
        }

        /// <summary>
        /// Nothing is stored here; the caller gets back the token values and flags under their
        /// storage key names. On a null response or null data the dictionary is empty. On an
        /// exception it holds one "Error" entry with the message.
        /// </summary>
        public static async Task<Dictionary<string, string>> DoManualLogin(string username, string password, int pkCourseID)
        {
            var dictReturn = new Dictionary<string, string>();
            try
            {
                // The username is trimmed and joined with the course id, so " user " with course
                // 12 is sent as "user###12".
                var postDict = new Dictionary<string, string> { { "uname", $"{username.Trim()}###{pkCourseID}" }, { "password", password } };
                var returnData = await MobileRequest.GetRequest<LoginPMUserResponse>(endpoint: $"api/mobile/login", parameters: postDict, useAuth: false);
                if (returnData != null && returnData.data != null)
                {
                    dictReturn.Add("product_accessToken", returnData?.data?.token ?? "");
                    dictReturn.Add("product_refreshToken", returnData?.data?.refreshtoken ?? "");
                    dictReturn.Add("kNeedsPWDUpdate", returnData?.needsPasswordUpdate == true ? "1" : "0");
                    // The terms flag is the inverse of hasAcceptedTerms: "1" means the terms still
                    // have to be accepted.
                    dictReturn.Add("kNTATAC", returnData?.hasAcceptedTerms == true ? "0" : "1");
                }
            }
            catch (Exception e) 
            {
                dictReturn.Add("Error", e.Message);
            }
            
            return dictReturn;
        }

    }
}
