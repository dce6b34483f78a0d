/*
 * Base view model for pages. CommunityToolkit's [ObservableProperty] generates the bindable
 * properties, such as PageName and IsBusy, from the lowercase fields. The constructor resolves
 * shared services from the running MAUI app's service provider, so App.Current.Handler must
 * already exist when a page model is created. By default the footer and top bar are shown, the
 * footer is ApplicationGrey, and the page is neither busy nor read-only.
 */
using Aspire.Common.Enums;
using Aspire.Common.Managers;
using Aspire.Common.Resources.Localization;
using Aspire.Common.Services;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Text.Json;

namespace Aspire.Common.ViewModels;

public partial class BasePageViewModel : ObservableObject
{
    [ObservableProperty]
    string pageName;

    [ObservableProperty]
    bool isCustomMenu;

    [ObservableProperty]
    bool isLoaded;

    [ObservableProperty]
    bool showFooter = true;

    [ObservableProperty]
    bool showTopBar = true;

    [ObservableProperty]
    string footerColor = ColorManager.ApplicationGrey;

    [ObservableProperty]
    string actionMenuString;

    [ObservableProperty]
    bool isBusy;

    [ObservableProperty]
    bool isReadOnly = false;
    public BasePageViewModel(string title = null)
    {
        // GetService returns null for an unregistered type, leaving the field null.
        _preferencesService = App.Current.Handler.MauiContext.Services.GetService<IPreferencesService>();
        _appStateManager = App.Current.Handler.MauiContext.Services.GetService<IAppStateManager>();
        // These services come from the app state manager rather than the container, so
        // _appStateManager must resolve first.
        _storageService = _appStateManager._storageService;
        _httpService = _appStateManager._httpService;
        _nfcService = _appStateManager._nfcService;
        _fingerprintService = _appStateManager._fingerprintService;
        _secureStorageService = _appStateManager._secureStorageService;
        _terminologyManager = App.Current.Handler.MauiContext.Services.GetService<TerminologyManager>();
        _educationManager = App.Current.Handler.MauiContext.Services.GetService<EducationManager>();
        _palsEventsManager = App.Current.Handler.MauiContext.Services.GetService<PALSEventsManager>();
        _authService = _appStateManager._authService;

        

        // Only a null title falls back to the localized app title; an empty string is kept as
        // given.
        PageName = title != null ? title : TerminologyManager.GetTerminology(TerminologyEnum.APP_TITLE_NAME);
        IsLoaded = false;
    }
}
