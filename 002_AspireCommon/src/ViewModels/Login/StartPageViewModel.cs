/*
 * View model for the start page. It shows the signing-in text as the page name, reads whether
 * biometrics are enabled and available, and chooses the biometric button's text and colour by
 * platform.
 */
using Aspire.Common.Enums;
using Aspire.Common.Managers;
using Aspire.Common.Resources.Images;
using Aspire.Common.Resources.Localization;
using Aspire.Common.Services;
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.ViewModels.Login;

public partial class StartPageViewModel : BasePageViewModel
{
    [ObservableProperty]
    ImageSource imgSource;

    [ObservableProperty]
    bool isBiometricsEnabled;

    [ObservableProperty]
    bool isBiometricsAvailable;

    [ObservableProperty]
    string biometricBtnText;

    [ObservableProperty]
    Color biometricColor;

    public StartPageViewModel() : base() 
    {
        _isLoggingIn = TerminologyManager.GetTerminology(TerminologyEnum.IS_SIGNING_IN);
        PageName = _isLoggingIn;

        // Both biometric values are read once during construction. A later change is not reflected
        // until these properties are assigned again.
        IsBiometricsEnabled = Preferences.IsBiometricsEnabled();  
        // The fingerprint service is resolved straight from the container here; an unregistered
        // service makes this call fail on null.
        IsBiometricsAvailable = App.Current.Handler.MauiContext.Services.GetService<IFingerprintService>().IsAvailable();

        // Android gets the BiometricAllowStrong text with kOverridePurple; every other platform
        // gets BiometricAllow with BlackWhiteColor.
        if (DeviceInfo.Current.Platform == DevicePlatform.Android)
        {
            BiometricBtnText = AppResources.BiometricAllowStrong;
            BiometricColor = kOverridePurple;
        }
        else
        {
            BiometricBtnText = AppResources.BiometricAllow;
            BiometricColor = ColorManager.BlackWhiteColor;
        }

        IsBusy = false;
    }    
}
