/*
 * Holds app preferences through _appStateManager's storage, secure storage, auth and HTTP
 * services. The provisional flags live only in memory. The biometric flag is persisted. ApiUrl and
 * LastLoggedInUser are cached in fields and backed by stored preferences. Enabling or disabling
 * biometrics updates the flag at once, then saves or deletes stored credentials on a background
 * task and reverses the flag if that task faults. Setting ApiUrl, or reading it for the first
 * time, also repoints the HTTP client.
 */
using Aspire.Common.Managers;
using Aspire.Common.Utilities;
using Plugin.Fingerprint;
using System;

namespace Aspire.Common.Services
{
    
    public partial class PreferencesService : IPreferencesService
    {       
        private bool _isBiometricsEnabled;

        private bool _provisionalMMode;
        public bool ProvisionalMModeEnabled
        {
            get => _provisionalMMode;
            set
            {
                _provisionalMMode = value;                
            }
        }
        
        private bool _provisionalUserSession;
        public bool ProvisionalUserSession
        {
            get => _provisionalUserSession;
            set
            {
                _provisionalUserSession = value;
                // Ending the provisional session resets ProvisionalRosId to 0. Setting the flag to
                // true keeps whatever id is already there.
                if (value is false)
                {
                    ProvisionalRosId = 0;
                }
            }
        }
        public int ProvisionalRosId { get; set; }

        public bool IsBiometricsEnabled()
        {
            // The stored preference is read again on every call, defaulting to false, so the
            // cached field always matches storage afterwards.
            _isBiometricsEnabled = _appStateManager._storageService.GetPreferenceValue(_appStateManager.IS_BIOMETRICS_ENABLED, false);
            return _isBiometricsEnabled;
        }

        public void EnableBiometrics()
        {
            _isBiometricsEnabled = true;            
            // The flag is saved as true before any credentials exist. The method returns without
            // awaiting the save, so the flag can read true until the continuation reverses it.
            _appStateManager._storageService.SavePreferenceValue(_appStateManager.IS_BIOMETRICS_ENABLED, true);

            // save credentials in the safe storage
            Task.Run(async () =>
            {
                _appStateManager._secureStorageService.SavePassword(await _appStateManager._authService.GetLastAuthenticatedUser(), _appStateManager._authService.GetLastPassword());
            }).ContinueWith((task) =>
            {
                // The continuation runs whether the task succeeded or not; only a faulted task
                // changes anything.
                if (task.IsFaulted)
                {
                    // no credentials stored: biometrics stay off
                    AppLogger.LogError(nameof(PreferencesService), nameof(EnableBiometrics), task.Exception);
                    _isBiometricsEnabled = false;
                    _appStateManager._storageService.SavePreferenceValue(_appStateManager.IS_BIOMETRICS_ENABLED, false);
                }
            });
        }

        public void DisableBiometrics()
        {
            _isBiometricsEnabled = false;            
            _appStateManager._storageService.SavePreferenceValue(_appStateManager.IS_BIOMETRICS_ENABLED, false);
           

            // removes credentials in safe storage
            Task.Run(async () =>
            {
                _appStateManager._secureStorageService.DeletePassword(await _appStateManager._authService.GetLastAuthenticatedUser());
            }).ContinueWith((task) => 
            {
                if (task.IsFaulted)
                {
                    // the credentials are still stored: biometrics stay on
                    AppLogger.LogError(nameof(PreferencesService), nameof(DisableBiometrics), task.Exception);
                    _isBiometricsEnabled = true;
                    _appStateManager._storageService.SavePreferenceValue(_appStateManager.IS_BIOMETRICS_ENABLED, true);
                }
            });
        }

        string _apiUrl;
        public string ApiUrl
        {
            get
            {
                // A non-empty cached URL is used directly. Otherwise the stored value is used,
                // falling back to Constants.ProdUrl.
                var value = string.IsNullOrEmpty(_apiUrl) ? _appStateManager._storageService.GetPreferenceValue(_appStateManager.API_URL, Constants.ProdUrl) : _apiUrl;
                
                // The client is reset on the first read, when the cache is null, or when storage
                // differs from the cache. For example, a cache of "" with a stored URL resets the
                // client and caches that URL.
                if (_apiUrl is null || (value != null && _apiUrl != value))
                {
                    _appStateManager._httpService.SetClient(value);
                }
                _apiUrl = value;
                
                return value;
            }
            set
            {
                // After this line value is never null. Storage and the client are updated only
                // when the URL actually changes, so assigning the same URL twice writes once.
                value ??= Constants.ProdUrl;                
                if (value != null && _apiUrl != value)
                {
                    _appStateManager._storageService.SavePreferenceValue(_appStateManager.API_URL, value);                    
                    _appStateManager._httpService.SetClient(value);
                }                
                _apiUrl = value;                
            }
        }

        string _lastLoggedInUser;
        public string LastLoggedInUser
        {
            get
            {
                // The stored value, defaulting to empty, is returned but not cached. Every read
                // while the field is null or empty therefore goes to storage.
                return string.IsNullOrEmpty(_lastLoggedInUser) ? _appStateManager._storageService.GetPreferenceValue(_appStateManager.LAST_AUTHENTICATED_USER, string.Empty) : _lastLoggedInUser;
            }
            set
            {
                // A null is not persisted, but it clears the cache, so later reads fall back to
                // storage.
                if (value != null)
                {
                    _appStateManager._storageService.SavePreferenceValue(_appStateManager.LAST_AUTHENTICATED_USER, value);
                    
                }
                _lastLoggedInUser = value;
            }
        }

        public int RosId
        {
            // Read live from the current user session; ProvisionalRosId has no effect on it.
            get => _appStateManager.UserSession.RosId;
        }
    }
}
