/*
 * Declares the service interfaces, session model and static helpers that the shared page view
 * models and PreferencesService depend on, along with the TerminologyEnum and IPreferencesService
 * they use. IAppStateManager bundles the services, the session and the preference key names into
 * the single object that PreferencesService receives in its constructor. TerminologyManager maps
 * enum values to display text, while ColorManager and Constants read SessionService each time a
 * value is requested.
 */
using Aspire.Common.Enums;
using Aspire.Common.Services;

// The managers layer that BasePageViewModel, StartPageViewModel and PreferencesService are written against.
// Nothing in the app constructs or registers those classes; this is the least that lets them compile and run.
namespace Aspire.Common.Managers
{
    public interface IStorageService
    {
        T GetPreferenceValue<T>(string key, T defaultValue);
        void SavePreferenceValue<T>(string key, T value);
    }

    public interface ISecureStorageService
    {
        void SavePassword(string user, string password);
        void DeletePassword(string user);
    }

    public interface IAuthService
    {
        Task<string> GetLastAuthenticatedUser();
        string GetLastPassword();
    }

    public interface IHttpService
    {
        void SetClient(string baseUrl);
    }

    public interface INfcService
    {
    }

    public interface IFingerprintService
    {
        bool IsAvailable();
    }

    public class UserSession
    {
        public int RosId { get; set; }
    }

    public interface IAppStateManager
    {
        IStorageService _storageService { get; }
        ISecureStorageService _secureStorageService { get; }
        IAuthService _authService { get; }
        IHttpService _httpService { get; }
        INfcService _nfcService { get; }
        IFingerprintService _fingerprintService { get; }
        UserSession UserSession { get; }
        string IS_BIOMETRICS_ENABLED { get; }
        string API_URL { get; }
        string LAST_AUTHENTICATED_USER { get; }
    }

    public class TerminologyManager
    {
        /// <summary>
        /// Only two terms have their own text; any other value falls back to the enum member's name
        /// as written.
        /// </summary>
        public static string GetTerminology(TerminologyEnum term) => term switch
        {
            TerminologyEnum.APP_TITLE_NAME => "Aspire",
            TerminologyEnum.IS_SIGNING_IN => "Signing In",
            _ => term.ToString(),
        };
    }

    public class ColorManager
    {
        /// <summary>
        /// A hex string rather than a Color, so callers must convert it before use.
        /// </summary>
        public static string ApplicationGrey => "#8E8E93";

        /// <summary>
        /// Evaluated on each read, so it follows SessionService.IsDarkModeOn at that moment: white
        /// in dark mode, black otherwise.
        /// </summary>
        public static Color BlackWhiteColor => SessionService.IsDarkModeOn ? Colors.White : Colors.Black;
    }

    public class EducationManager
    {
    }

    public class PALSEventsManager
    {
    }

    public static class Constants
    {
        /// <summary>The portal the app talks to: the company's address.</summary>
        public static string ProdUrl => $"https://{SessionService.CurrentClientDomain}/";
    }
}

namespace Aspire.Common.Enums
{
    public enum TerminologyEnum
    {
        APP_TITLE_NAME,
        IS_SIGNING_IN,
    }
}

namespace Aspire.Common.Services
{
    public interface IPreferencesService
    {
        bool ProvisionalMModeEnabled { get; set; }
        bool ProvisionalUserSession { get; set; }
        int ProvisionalRosId { get; set; }
        bool IsBiometricsEnabled();
        void EnableBiometrics();
        void DisableBiometrics();
        string ApiUrl { get; set; }
        string LastLoggedInUser { get; set; }
        /// <summary>
        /// Read-only here, unlike ProvisionalRosId, which can also be set.
        /// </summary>
        int RosId { get; }
    }

    public partial class PreferencesService
    {
        readonly Managers.IAppStateManager _appStateManager;

        public PreferencesService(Managers.IAppStateManager appStateManager)
        {
            _appStateManager = appStateManager;
        }
    }
}
