using Aspire.Common.Managers;
using Aspire.Common.Services;

namespace Aspire.Common.ViewModels;

/// <summary>What BasePageViewModel and StartPageViewModel read from the managers layer (nothing constructs either).</summary>
public partial class BasePageViewModel
{
    /// <summary>The running app, as the view models name it.</summary>
    protected static class App
    {
        /// <summary>
        /// Forwards to Application.Current on every read, so view-model code can write App.Current.
        /// </summary>
        public static Application Current => Application.Current;
    }

    IPreferencesService _preferencesService;
    IAppStateManager _appStateManager;
    IStorageService _storageService;
    IHttpService _httpService;
    INfcService _nfcService;
    IFingerprintService _fingerprintService;
    ISecureStorageService _secureStorageService;
    TerminologyManager _terminologyManager;
    EducationManager _educationManager;
    PALSEventsManager _palsEventsManager;
    IAuthService _authService;

    protected string _isLoggingIn;

    protected IPreferencesService Preferences => _preferencesService;

    /// <summary>
    /// Expression-bodied, so each read builds a new Color. A 6-digit hex is parsed as RGB with full
    /// alpha.
    /// </summary>
    protected static Color kOverridePurple => Color.FromArgb("#6B4EFF");
}
