/*
 * Drives the biometric login toggle and the user preference settings. BiometricButtonSetup reads
 * fingerprint availability and the biometrics flag to choose the button label and colour.
 * ToggleBiometrics flips the flag in SessionService, asking for a successful fingerprint scan
 * before turning it on, then reruns the setup so the button shows the new state. GetPreferences
 * loads preferences from the profile service into the session, and SavePreferences sends the
 * current language and dark mode back to the service and the session.
 */
using System.Linq;
using Aspire.Common.Services;
using Aspire.Common.Models;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Controls;
using System.ComponentModel;
using Microsoft.Maui.Platform;
using Plugin.Fingerprint.Abstractions;
using Plugin.Fingerprint;

namespace Aspire.Common.ViewModels;

public partial class SettingsViewModel : BaseViewModel
{
    private readonly IProfileService _profileService;

    [ObservableProperty]
    public bool isBiometricsAvailable;

    AspireUserPreferences _preferences = new();

    [ObservableProperty]
    public bool isBiometricsEnabled = SessionService.IsBiometricsEnabled;

    [ObservableProperty]
    public string biometricBtnText = string.Empty;

    [ObservableProperty]
    public Color biometricColor = Colors.Red;

    [ObservableProperty]
    public AspireUserPreferences preferences = new AspireUserPreferences();

    public SettingsViewModel(IProfileService profileService) : base()
    {
        _profileService = profileService;
    }

    /// <summary>
    /// There are three outcomes. If biometrics are unavailable, the button is grey with "Biometrics
    /// Unavailable". If they are available and enabled, it is red with "Disable". If they are
    /// available but disabled, it is green with "Enable". All labels are looked up through
    /// LangService.
    /// </summary>
    public async void BiometricButtonSetup()
    {
        IsBiometricsAvailable = await CrossFingerprint.Current.IsAvailableAsync();
        if (IsBiometricsAvailable)
        {
            if (IsBiometricsEnabled)
            {
                BiometricBtnText = LangService["Disable Biometrics Authentication"];
                BiometricColor = Colors.Red;
            }
            else
            {
                BiometricBtnText = LangService["Enable Biometrics Authentication"];
                BiometricColor = Colors.Green;
            }
        }
        else
        {
            BiometricColor = Colors.DarkGray;
            BiometricBtnText = LangService["Biometrics Unavailable"];
        }
    }

    public async void ToggleBiometrics()
    {
        // Turning biometrics off needs no authentication. Turning them on only happens when the
        // prompt returns Succeeded, so a cancelled or failed scan leaves the flag off.
        if (SessionService.IsBiometricsEnabled)
        {
            SessionService.IsBiometricsEnabled = false;
        }
        else
        {
            var authRequestConfig = new AuthenticationRequestConfiguration(LanguageService.Instance["Biometric Authentication"], LanguageService.Instance["Would you like to enable biometric login?"]);

            var authResult = await CrossFingerprint.Current.AuthenticateAsync(authRequestConfig);
            if (authResult.Status == FingerprintAuthenticationResultStatus.Succeeded)
            {
                SessionService.IsBiometricsEnabled = true;
            }
        }

        // Copies the session flag back whether or not it changed, then refreshes the button text
        // and colour to match.
        IsBiometricsEnabled = SessionService.IsBiometricsEnabled;
        BiometricButtonSetup();
    }

    public async Task GetPreferences()
    {
        Preferences = await _profileService.GetUserPreferences();
        // Dark mode is copied into the session before the whole preferences object is stored
        // there.
        SessionService.IsDarkModeOn = Preferences.IsDarkModeOn;
        SessionService.SaveUserPreferences(Preferences);
    }

    public async Task SavePreferences()
    {
        // Finds the culture Id whose Description matches the current language. If
        // AvailableCultures is null or nothing matches, Id 1 is sent. Dark mode comes from the
        // session rather than from Preferences and is sent as 1 or 0.
        var languageId = Preferences.AvailableCultures?.FirstOrDefault(lang => lang.Description == Preferences.CurrentLanguage)?.Id ?? 1;
        var darkModeInt = SessionService.IsDarkModeOn ? 1 : 0;
        Preferences.IsDarkModeOn = SessionService.IsDarkModeOn;
        await _profileService.SaveUserPreferences(languageId, darkModeInt);
        SessionService.SaveUserPreferences(Preferences);
    }
}
