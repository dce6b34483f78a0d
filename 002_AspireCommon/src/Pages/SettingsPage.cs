/*
 * Settings screen for theme, language and biometrics, with SettingsViewModel as its binding
 * context. OnAppearing loads preferences under a loading indicator, then fills the language button
 * and checks exactly one theme option. The language and theme handlers update SessionService,
 * reapply the app language or theme and save through SavePreferences, which shows and dismisses
 * the same indicator. A language-changed message re-localizes the texts set in code.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;
using Colors = Microsoft.Maui.Graphics.Colors;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui;
using Aspire.Common.Models;
using Microsoft.Maui.Storage;
using System.Text.Json;

namespace Aspire.Common.Pages;

public class SettingsPage : BasePage
{
	IStatusIndicatorManager _StatusIndicator;
	/// <summary>
	/// A cast view over BindingContext, which the constructor sets to the injected view model.
	/// </summary>
	SettingsViewModel _settingsViewModel { get => (SettingsViewModel)BindingContext; }

	// MAIN COMPONENTS
	VerticalStackLayout _ContentLayout = new VerticalStackLayout()
	{
		Padding = 12,
		Spacing = 24
	};

	// TOP LAYOUT
	Label _LocalizationHeader = new Label().Translate(Label.TextProperty, "Language").FontSize(16).Start().CenterVertical().Bold();
	CommonButton _Localization = new CommonButton();

	Label _BiometricsHeader = new Label().Translate(Label.TextProperty, "Biometrics").FontSize(16).Start().CenterVertical().Bold();
	CommonButton _BiometricsButton = new()
	{
		ButtonType = CommonButtonType.Outlined,
		ForegroundColor = ColorUtils.AppColor("TextColor")
	};

	/// <summary>
	/// The subtitle and option texts are read once when the field is created, which is why
	/// GotInternalMessage sets them again after a language change.
	/// </summary>
	RadioButtonList _ThemeChoice = new RadioButtonList() { SubTitle = LanguageService.Instance["NOTE: dark and light mode selection overwrite the chosen desktop theme."] }.Translate(RadioButtonList.TitleProperty, "Theme");
	RadioButtonModel _System = new() { Icon = IconSet.fas_Circle_Half_Stroke, Text = LanguageService.Instance["System"] };
	RadioButtonModel _Dark = new() { Icon = IconSet.fas_Moon, Text = LanguageService.Instance["Dark"] };
	RadioButtonModel _Light = new() { Icon = IconSet.fas_Sun, Text = LanguageService.Instance["Light"] };

	public SettingsPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announceService, SettingsViewModel settingsViewModel, bool shouldDoSpecialHideOfNav = true) : base(statusIndicator, announceService, shouldDoSpecialHideOfNav)
	{
		_StatusIndicator = statusIndicator;

		BindingContext = settingsViewModel;
		PageTitle.Text = LangService["Settings"];
		NavBar.IsBackEnabled = true;

		// Text and colour are bound by property name, so the view model's biometric state drives
		// the button without code here.
		_BiometricsButton.SetBinding(CommonButton.TextProperty, nameof(settingsViewModel.BiometricBtnText));
        _BiometricsButton.SetBinding(CommonButton.ForegroundColorProperty, nameof(settingsViewModel.BiometricColor));

        _Localization.Icon = IconSet.fas_Language;
        _Localization.ButtonType = CommonButtonType.Outlined;
        // A dynamic resource, so the colour follows a theme switch made on this page.
        _Localization.SetDynamicResource(CommonButton.ForegroundColorProperty, "TextColor");


        _ContentLayout.Add(_ThemeChoice);
        _ContentLayout.Add(new VerticalStackLayout
        {
            Spacing = 0,
            Children =
            {
                _LocalizationHeader,
                _Localization
            }
        });

        _ContentLayout.Add(new VerticalStackLayout
        {
            Spacing = 0,
            Children =
            {
                _BiometricsHeader,
                _BiometricsButton
            }
        });

        Page.Content = _ContentLayout;

		_BiometricsButton.Clicked += ToggleBiometrics;
		_ThemeChoice.ItemChosen += ThemeChosen;
		_Localization.Clicked += LanguageChange;

		ReceivedMessage += GotInternalMessage;
    }

	private void GotInternalMessage(object sender, ReceivedMessage e)
	{
		if (e.Message is null)
		{
			return;
		}

		var message = e.Message;
		// ThemeChosen matches options by comparing their Text with the current translations, so
		// these refreshes also keep theme selection working after a language change.
		if (message.ControlId == "LanguageService" && message.MessageType == "language-changed")
        {
            PageTitle.Text = LanguageService.Instance["Settings"];

            _ThemeChoice.SubTitle = LanguageService.Instance["NOTE: dark and light mode selection overwrite the chosen desktop theme."];
            _System.Text = LanguageService.Instance["System"];
            _Dark.Text = LanguageService.Instance["Dark"];
            _Light.Text = LanguageService.Instance["Light"];

            _settingsViewModel.BiometricButtonSetup();
        }
    }

    private async void LanguageChange(object sender, EventArgs e)
    {
        // The sheet returns the chosen culture description, the cancel text, or null when
        // dismissed. Both non-choices are skipped below.
        var input = await DisplayActionSheet(LanguageService.Instance["Choose Language"], LanguageService.Instance["Cancel"], null, _settingsViewModel.Preferences.Cultures.ToArray());

        if (!string.IsNullOrEmpty(input) && input != LanguageService.Instance["Cancel"])
        {
            // Maps the display name back to a culture code. If no AvailableCultures entry has that
            // description, or the list is null, it uses "en-US".
            var cultureCode = _settingsViewModel.Preferences.AvailableCultures?.FirstOrDefault(culture => culture.Description == input)?.CultureCode ?? "en-US";

            _Localization.Text = input;
            _settingsViewModel.Preferences.CurrentLanguage = input;

            // Apply the chosen culture right away
            SessionService.CurrentCulture = cultureCode;

            // The session culture is set first, so that this check applies the new language before
            // preferences are saved.
            UIUtils.CheckAppLanguage();

            await SavePreferences();
        }
    }

    private async void ThemeChosen(object sender, RBChosenEventArgs e)
	{
		if (e.Model != null)
		{
			// Only Dark and Light set IsDarkModeOn and save. System sets only the flag, and
			// CheckAppTheme below runs for all three.
			if (e.Model.Text == LanguageService.Instance["System"])
			{
				SessionService.IsSystemTheme = true;
            }
			else if (e.Model.Text == LanguageService.Instance["Dark"])
			{
				SessionService.IsSystemTheme = false;
				SessionService.IsDarkModeOn = true;

				await SavePreferences();
            }
			else if (e.Model.Text == LanguageService.Instance["Light"])
			{
				SessionService.IsSystemTheme = false;
				SessionService.IsDarkModeOn = false;

				await SavePreferences();
			}

			UIUtils.CheckAppTheme();
        }
	}

	private async Task SavePreferences()
	{
		// The page is held by a weak reference so the indicator does not keep it alive. The
		// indicator is dismissed after the view model's save completes.
		_StatusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"]);
        await _settingsViewModel.SavePreferences();
        _StatusIndicator.Dismiss();
    }

	private void ToggleBiometrics(object sender, EventArgs e)
	{
		// Taps do nothing on devices where the view model reports no biometrics.
		if (!_settingsViewModel.IsBiometricsAvailable)
		{
			return;
		}

		_settingsViewModel.ToggleBiometrics();
	}

	/***
	 * 
	 * LIFECYCLE METHODS
	 * 
	 */
	protected override async void OnAppearing()
	{
		base.OnAppearing();

		// The indicator covers both the biometric setup and the preference fetch, and the fields
		// below are filled only after the fetch.
		_StatusIndicator.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(this), LangService["Loading"]);

		_settingsViewModel.BiometricButtonSetup();
		await _settingsViewModel.GetPreferences();

		_StatusIndicator.Dismiss();

		_Localization.Text = _settingsViewModel.Preferences.CurrentLanguage;

		// Exactly one option ends up checked. If IsSystemTheme is true it is System; otherwise
		// IsDarkModeOn picks Dark or Light. The list is assigned after the flags, as a new list
		// each time the page appears.
		_System.IsChecked = SessionService.IsSystemTheme;
		_Dark.IsChecked = !SessionService.IsSystemTheme && SessionService.IsDarkModeOn;
		_Light.IsChecked = !SessionService.IsSystemTheme && !SessionService.IsDarkModeOn;
		_ThemeChoice.Items = new() { _System, _Dark, _Light };
	}
}
