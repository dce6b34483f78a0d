/*
 * Builds a sign-in screen entirely in code. It offers username and password entries, a login
 * button, an optional single-sign-on button on `_y1LoginButton` and a biometric button.
 * `SessionService.BitAllowSSO` shapes the layout: 1 keeps the password controls in place but
 * invisible and read-only and drops the register row, 2 adds an "OR" divider, and 0 hides the
 * sign-on row. The constructor assembles the view tree once. `OnAppearing` attaches handlers,
 * placeholders, logo and styles, then refreshes access in the background and wires the buttons
 * back on the main thread; `OnDisappearing` detaches handlers. A manual or sign-on login ends
 * either with the biometrics prompt page or a "login-success" message, and a manual login can also
 * end on the password reset page.
 */
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using Aspire.Common.ViewModels;

using CommunityToolkit.Maui.Markup;

using Plugin.Fingerprint;

namespace Aspire.Common.Pages;

public class LoginPage : BasePage
{
    /// <summary>
    /// Casts `BindingContext` on every access, so it only works once the constructor has assigned
    /// the `LoginViewModel`; any other binding context makes the cast throw `InvalidCastException`.
    /// </summary>
    private LoginViewModel ViewModel => (LoginViewModel)BindingContext;

    // Define the remaining Grid with its content
    private readonly Grid _contentGrid = new()
    {
        RowDefinitions = Rows.Define(0.5, Star),
        Padding = 8,
        RowSpacing = 24
    };

    private readonly VerticalStackLayout _userInputLayout = new()
    {
        Spacing = 12,
        Padding = new Thickness(40, 0, 40, 0)
    };

    private readonly StyledEntry _usernameEntry = new(heightRequest: -1)
    {
        Keyboard = Keyboard.Email,
        IsTextPredictionEnabled = false,
        IsSpellCheckEnabled = false,
    };

    private readonly StyledEntry _passwordEntry = new(heightRequest: -1)
    {
        IsPassword = true,
        IsTextPredictionEnabled = false,
        IsSpellCheckEnabled = false
    };

    /// <summary>
    /// The password entry spans both columns until it gains focus; then `LoginButtonMiniCheck`
    /// narrows it to column 0 and puts `_loginButtonSmall` in the 70-wide column 1.
    /// </summary>
    private readonly Grid _passwordLayout = new()
    {
        ColumnDefinitions = Columns.Define(Star, 70),
        ColumnSpacing = 8
    };

    /// <summary>
    /// Rebuilt by `SetupLoginButton` on every appearance, holding either the login button across
    /// both columns or the login button plus the biometric button in column 1.
    /// </summary>
    private readonly Grid _loginActions = new()
    {
        ColumnDefinitions = Columns.Define(Star, 70),
        ColumnSpacing = 8
    };

    /// <summary>
    /// Holds the sign-on button, rebuilt by `SetupY1Button` with the same two-column pattern as
    /// `_loginActions`.
    /// </summary>
    private readonly Grid _y1LoginActions = new()
    {
        ColumnDefinitions = Columns.Define(Star, 70),
        ColumnSpacing = 8
    };

    private readonly CommonButton _loginButtonSmall = new()
    {
        VerticalOptions = LayoutOptions.Center,
        HorizontalOptions = LayoutOptions.Center,
        ForegroundColor = ColorUtils.AppColor("TextColor"),
        Icon = IconSet.fas_Arrow_Right,
        ButtonType = CommonButtonType.Outlined
    };
    private readonly CommonButton _loginButton = new()
    {
        ForegroundColor = ColorUtils.AppColor("TextColor"),
        VerticalOptions = LayoutOptions.Center,
        ButtonType = CommonButtonType.Outlined,
    };

    private readonly CommonButton _y1LoginButton = new()
    {
        ButtonType = CommonButtonType.Filled,
        ForegroundColor = Colors.White,
        BackgroundColor = ColorUtils.AppColor("CaldanexBlue"),
    };

    /// <summary>
    /// One instance is shared by `_loginActions` and `_y1LoginActions`. The setup methods add it to
    /// the first only when `BitAllowSSO` is not 1 and to the second only when it is 1, so it never
    /// needs two parents.
    /// </summary>
    private readonly CommonButton _biometricLoginButton = new()
    {
        ButtonType = CommonButtonType.Outlined,
        Icon = DeviceInfo.Current.Platform == DevicePlatform.iOS ? IconSet.far_Faceid : IconSet.far_Fingerprint,
        ForegroundColor = ColorUtils.AppColor("CaldanexBlue"),
        VerticalOptions = LayoutOptions.Center
    };

    private readonly FAB _backButton = new()
    {
        ButtonType = FABType.Regular,
        Icon = IconSet.fas_Chevron_Left,
        ForegroundColor = ColorUtils.AppColor("TextColor"),
        BackgroundColor = Colors.Transparent,
        HasShadow = false
    };

    private readonly Label _NoAccount = new()
    {
        Text = LanguageService.Instance["No account?"],
        TextColor = Color.FromArgb("#646464"),
        FontSize = 14,
        HorizontalOptions = LayoutOptions.End
    };

    private readonly Label _ForgotPassword = new()
    {
        Text = LanguageService.Instance["Forgot password?"],
        TextColor = ColorUtils.AppColor("CaldanexBlue"),
        FontSize = 14,
        HorizontalOptions = LayoutOptions.Start,
        Margin = new Thickness(4, 0, 0, 16)
    };

    private readonly Label _CreateOne = new()
    {
        Text = LanguageService.Instance["Create one"],
        FontSize = 14,
        FontAttributes = FontAttributes.Bold,
        HorizontalOptions = LayoutOptions.Start,
        TextColor = ColorUtils.AppColor("CaldanexBlue"),
    };

    private readonly HorizontalStackLayout _registerButton = new()
    {
        Spacing = 8,
        HorizontalOptions = LayoutOptions.Center,
    };

    /// <summary>
    /// Set by the focus handlers to mirror the current focus of each entry.
    /// </summary>
    private bool _isUsernameFocused = false;
    private bool _isPasswordFocused = false;
    /// <summary>
    /// Keeps the logo inserted on the previous appearance so `SetupCompanyLogo` can remove it
    /// before inserting a fresh one.
    /// </summary>
    private Border? _companyLogo;

    /// <summary>
    /// Created once in the constructor, added to `PageLayout` when biometric sign-in fails and
    /// removed again by its OK action.
    /// </summary>
    private readonly Border _BioLoginErrorAlert;
    private readonly ScrollView _ContentScroll;
    public LoginPage(IStatusIndicatorManager statusIndicatorManager, IAnnouncementService annoucementService, LoginViewModel loginViewModel, string prefilledUserName) : base(statusIndicatorManager, annoucementService, termsApplicable: false)
    {
        _ContentScroll = new ScrollView()
        {
            Orientation = ScrollOrientation.Vertical,
            VerticalScrollBarVisibility = ScrollBarVisibility.Never,
        };

        TermsApplicablePage = false;

        // A null or empty `prefilledUserName` leaves the username entry blank.
        if (!string.IsNullOrEmpty(prefilledUserName))
        {
            _usernameEntry.Text = prefilledUserName;
        }

        // The navigation bar and the shell back button are both hidden and disabled, so leaving
        // this page only goes through `_backButton` and its handshake message.
        HideNavBar(true, false);
        NavigationPage.SetHasNavigationBar(this, false);
        Shell.SetBackButtonBehavior(this, new BackButtonBehavior
        {
            IsVisible = false,
            IsEnabled = false
        });

        BindingContext = loginViewModel;

        // Shown only for a positive `IntStatus`, then hidden again below when `BitAllowSSO` is 1.
        _registerButton.IsEnabled = SessionService.IntStatus > 0;
        _registerButton.IsVisible = SessionService.IntStatus > 0;

        // In mode 1 the password controls stay in the layout, keeping their space, but have
        // opacity 0. Because transparent views still receive taps, the tap handlers below repeat
        // the `BitAllowSSO == 1` check.
        if (SessionService.BitAllowSSO == 1)
        {
            _usernameEntry.IsReadOnly = true;
            _passwordEntry.IsReadOnly = true;
            _usernameEntry.Opacity = 0;
            _passwordEntry.Opacity = 0;
            _loginActions.Opacity = 0;
            _ForgotPassword.Opacity = 0;
        }

        _registerButton.Children.Add(_NoAccount);
        _registerButton.Children.Add(_CreateOne);

        _passwordLayout.Children.Add(_passwordEntry.Column(0).ColumnSpan(2));

        // Added first so the sign-on row sits above the entries; `SetupY1Button` later sets its
        // visibility.
        _userInputLayout.Add(_y1LoginActions);

        if (SessionService.BitAllowSSO == 1)
        {
            _registerButton.IsEnabled = false;
            _registerButton.IsVisible = false;
        }
        if (SessionService.BitAllowSSO == 2)
        {
            _userInputLayout.Add(UIUtils.HorizontalLine(Color.FromArgb("#646464"), LanguageService.Instance["OR"]).Margin(0, 8, 0, 8));
        }

        _userInputLayout.Add(_usernameEntry);
        _userInputLayout.Add(_passwordLayout);
        _userInputLayout.Add(_ForgotPassword);
        _userInputLayout.Add(_loginActions);

        if (SessionService.BitAllowSSO != 1)
        {
            _userInputLayout.Add(_registerButton);
        }

        // Add buttons and entries to the Grid
        if (!SessionService.IsHarcodedClient)
        {
            _contentGrid.Children.Add(_backButton.Row(0).Top().Start());
        }
        _contentGrid.Children.Add(_userInputLayout.Row(1).Top());

        // Use the Grid as the content of the page
        _ContentScroll.Content = _contentGrid;
        Page.Content = _ContentScroll;

        // The OK lambda reads the field when it runs, not when it is built, so the alert removes
        // itself from `PageLayout`.
        _BioLoginErrorAlert = UIUtils.Alert(LangService["BiometricError"].ToString(), LangService["BiometricErrorMessage"].ToString(),
                                        onOK: () => PageLayout.Children.Remove(_BioLoginErrorAlert),
                                        OkLabel: LangService["OK"].ToString());

        // Pulses the label to 95% and back over 70 ms each before opening registration.
        _CreateOne.TapGesture(async () =>
        {
            if (SessionService.BitAllowSSO == 1)
                return;
            await _CreateOne.ScaleTo(.95, 70);
            await _CreateOne.ScaleTo(1, 70);
            Register(null, EventArgs.Empty);
        });

        _ForgotPassword.TapGesture(async () =>
        {
            if (SessionService.BitAllowSSO == 1)
                return;
            await _ForgotPassword.ScaleTo(.95, 70);
            await _ForgotPassword.ScaleTo(1, 70);
            await Navigation.PushAsync(PageFactory.ForgotPassword());
        });

        // Applied after the mode 1 opacity change, so in mode 1 the label can be visible yet fully
        // transparent.
        _ForgotPassword.IsVisible = !SessionService.HideForgotPassword;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Each subscription here is paired with an unsubscription in `OnDisappearing`, keeping one
        // handler per appearance.
        _backButton.Clicked += Back;

        // load placeholder
        _usernameEntry.Placeholder = LangService["Username"].ToString();
        _passwordEntry.Placeholder = LangService["Password"].ToString();

        _usernameEntry.FocusChanged += UsernameFocusChanged;
        _passwordEntry.FocusChanged += PasswordFocusChanged;

        SetupCompanyLogo();

        SyncStyles();

        // The access refresh runs off the UI thread, so the button setup must return through
        // `BeginInvokeOnMainThread`. Until that finishes, `_loginActions` and `_y1LoginActions`
        // are empty on the first appearance. With biometrics disabled, `refreshedAccess` stays
        // false, so no biometric button is offered.
        Task.Run(async () =>
        {
            var refreshedAccess = false;
            if (SessionService.IsBiometricsEnabled)
                refreshedAccess = await RefreshAccess();

            MainThread.BeginInvokeOnMainThread(() =>
            {
                SetupLoginButton(refreshedAccess);
                SetupY1Button(refreshedAccess);
            });
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        _backButton.Clicked -= Back;

        // Restores the full-width password entry and the large login button so the page reappears
        // in its unfocused layout.
        LoginButtonMiniCheck(false);

        _usernameEntry.FocusChanged -= UsernameFocusChanged;
        _passwordEntry.FocusChanged -= PasswordFocusChanged;

        _y1LoginButton.Clicked -= CaldanexOneLogin;
        _loginButtonSmall.Clicked -= LoginButton_Clicked;
        _loginButton.Clicked -= LoginButton_Clicked;
        _biometricLoginButton.Clicked -= BiometricLogin;
    }

    /// <summary>
    /// Fire-and-forget from `OnAppearing`, which does not wait for the style sync to finish.
    /// </summary>
    private async void SyncStyles()
    {


        await ViewModel.SyncStyles();
    }

    private void UsernameFocusChanged(object sender, FocusEventArgs e)
    {
        _isUsernameFocused = e.IsFocused;
    }

    private void PasswordFocusChanged(object sender, FocusEventArgs e)
    {
        _isPasswordFocused = e.IsFocused;

        LoginButtonMiniCheck(e.IsFocused);
    }

    /// <summary>
    /// Takes the focused path only when focus arrives and the small button is absent. Every other
    /// call, including a repeated focus event while the small button is already shown, falls to the
    /// restoring branch.
    /// </summary>
    private void LoginButtonMiniCheck(bool isPasswordFocused)
    {
        if (isPasswordFocused && !_passwordLayout.Children.Contains(_loginButtonSmall))
        {

            _passwordEntry.ColumnSpan(1);
            _passwordLayout.Children.Add(_loginButtonSmall.Column(1));
            _loginButton.IsVisible = false;
        }
        else
        {
            _passwordEntry.ColumnSpan(2);
            _passwordLayout.Children.Remove(_loginButtonSmall);
            _loginButton.IsVisible = true;
        }
    }

    private void SetupCompanyLogo()
    {
        // `Color.FromArgb` parses the stored hex string, for example "#FF0000" gives opaque red.
        var bannerColor = Color.FromArgb(SessionService.BannerColorHex);
        var logo = UIUtils.CompanyLogoImage(ViewModel.GetCompanyLogoURL(), bannerColor);
        _contentGrid.Children.Remove(_companyLogo);
        _companyLogo = logo;
        // Inserted at index 0 so the logo is the grid's first child, centered vertically in row 0.
        _contentGrid.Children.Insert(0, logo.CenterVertical());
    }

    private async Task<bool> RefreshAccess()
    {
        return await NavUtils.RefreshAccess(false);
    }

    private void SetupLoginButton(bool refreshedAccess)
    {
        // a refresh that ends after the page has come and gone and appeared again subscribes once
        _loginButtonSmall.Clicked -= LoginButton_Clicked;
        _loginButtonSmall.Clicked += LoginButton_Clicked;
        _loginButton.Clicked -= LoginButton_Clicked;
        _loginButton.Clicked += LoginButton_Clicked;
        _loginButton.Text = LangService["LogIn"].ToString();
        _loginButton.BackgroundColor = Application.Current?.Resources["BerryRed"] as Color;
        var bioSignOnEnabled = SessionService.IsBiometricsEnabled;
        // Cleared first so repeated appearances do not stack duplicate buttons. The biometric
        // button appears here only when biometrics are enabled, the refresh succeeded and mode 1
        // is off; mode 1 shows it beside the sign-on button instead.
        _loginActions.Children.Clear();
        if (bioSignOnEnabled && refreshedAccess && SessionService.BitAllowSSO != 1)
        {
            _loginActions.Children.Add(_loginButton.Column(0));
            _loginActions.Children.Add(_biometricLoginButton.Column(1));
            _biometricLoginButton.Clicked -= BiometricLogin;
            _biometricLoginButton.Clicked += BiometricLogin;
        }
        else
        {
            _loginActions.Children.Add(_loginButton.Column(0).ColumnSpan(2));
        }
    }

    private async void BiometricLogin(object sender, EventArgs e)
    {
        // Success is judged only by the returned text containing "Success"; any other result shows
        // the error alert.
        var result = await UIUtils.InitializeBiometricAuthentication("");
        if (result.Contains("Success"))
        {
            AppLogger.LogInformation("LogToCloud", "BiometricLogin", "BIO_LOGIN");
            AppMessagingService.Send(nameof(LoginPage), "login-success", new EmptyMessage());
        }
        else
        {
            if (!PageLayout.Children.Contains(_BioLoginErrorAlert))
            {
                // The alert spans every row of `PageLayout` at `ZIndex` 10 to overlay the page.
                // The `Contains` check stops repeated failures from adding it twice.
                PageLayout.Children.Add(_BioLoginErrorAlert.Center().Row(0).RowSpan(PageLayout.RowDefinitions.Count).ZIndex(10).Margin(16, 0, 16, 0));
            }
        }
    }

    private void SetupY1Button(bool refreshedAccess)
    {
        _y1LoginButton.Clicked -= CaldanexOneLogin;
        _y1LoginButton.Clicked += CaldanexOneLogin;
        _y1LoginButton.Text = LangService["Login with CaldanexOne"].ToString();
        // The button first spans both columns; in mode 1 with refreshed access it is narrowed to
        // column 0 to make room for the biometric button. Mode 0 hides the row, mode 2 shows it,
        // and mode 1 leaves its current visibility.
        _y1LoginActions.Clear();
        _y1LoginActions.Add(_y1LoginButton.Column(0).ColumnSpan(2));
        if (SessionService.BitAllowSSO == 1 && refreshedAccess)
        {
            _y1LoginButton.ColumnSpan(1);
            _y1LoginActions.Add(_biometricLoginButton.Column(1));
            _biometricLoginButton.Clicked -= BiometricLogin;
            _biometricLoginButton.Clicked += BiometricLogin;
        }
        if (SessionService.BitAllowSSO == 0)
        {
            _y1LoginActions.IsVisible = false;
        }
        if (SessionService.BitAllowSSO == 2)
        {
            _y1LoginActions.IsVisible = true;
        }
    }

    private async void CaldanexOneLogin(object sender, EventArgs e)
    {
        // The loading text is restored whatever the outcome; only a successful sign-on continues
        // to biometric prompting.
        _y1LoginButton.Text = LangService["Loading"] + "...";
        var success = await NavUtils.TriggerCaldanexOneLogin();
        _y1LoginButton.Text = LangService["Login with CaldanexOne"].ToString();
        if (success)
        {
            AppLogger.LogInformation("LogToCloud", nameof(LoginButton_Clicked), "Y1_LOGIN");
            await BiometricAuthenticationPrompting();
        }
    }

    private async void LoginButton_Clicked(object sender, EventArgs e)
    {
        // Guards against re-entry using the large button's text. While a login is in flight the
        // text reads "Authenticating", so taps on either button, which share this handler, return
        // at once.
        if (_loginButton.Text == LangService["Authenticating"].ToString())
            return;

        _loginButton.Text = LangService["Authenticating"].ToString();
        var response = await ViewModel.Login(_usernameEntry.Text, _passwordEntry.Text);

        // Both tokens must be present and non-empty. For example, a response with an access token
        // but an empty refresh token falls to the invalid-login alert.
        if (response.TryGetValue("product_accessToken", out var accessToken) &&
            response.TryGetValue("product_refreshToken", out var refreshToken) &&
            !string.IsNullOrEmpty(accessToken) && !string.IsNullOrEmpty(refreshToken)
        )
        {
            await SessionService.SaveAuth(accessToken, refreshToken);
            // Reset before reading `kNTATAC` so a value from an earlier login cannot carry over;
            // only the exact string "1" sets it.
            SessionService.NeedsToAcceptTermsAndConditions = false;

            if (response.TryGetValue("kNTATAC", out var needsToAcceptTermsAndConditions) && needsToAcceptTermsAndConditions == "1")
                SessionService.NeedsToAcceptTermsAndConditions = true;

            // A required password update opens the reset page unless `LicenseType` is 13, and in
            // that case no "login-success" is sent from here.
            if (response.TryGetValue("kNeedsPWDUpdate", out var needsPWDUpdate) && needsPWDUpdate == "1" && SessionService.LicenseType != 13)
            {
                await Navigation.PushAsync(PageFactory.PasswordReset());
            }
            else
            {
                AppLogger.LogInformation("LogToCloud", nameof(LoginButton_Clicked), "MANUAL_LOGIN");
                await BiometricAuthenticationPrompting();
            }
        }
        else
        {
            await DisplayAlert(LangService["LogIn"].ToString(), LangService["InvalidLogin"].ToString(), LangService["OK"].ToString());
        }

        // Runs after every outcome, clearing the password and restoring the text that releases the
        // re-entry guard.
        _passwordEntry.Text = "";
        _loginButton.Text = LangService["LogIn"].ToString();
    }

    /// <summary>
    /// Checks device support without allowing non-biometric alternatives. If biometrics are not yet
    /// enabled and the device supports them, the prompt is pushed modally without awaiting it;
    /// otherwise "login-success" is sent at once.
    /// </summary>
    private async Task BiometricAuthenticationPrompting()
    {
        var bioSignOnEnabled = SessionService.IsBiometricsEnabled;
        var deviceHasBiometricsCapabilities = await CrossFingerprint.Current.IsAvailableAsync(false);

        if (!bioSignOnEnabled && deviceHasBiometricsCapabilities)
        {
            _ = Navigation.PushModalAsync(PageFactory.BiometricsPrompt());
        }
        else
        {
            AppMessagingService.Send(nameof(LoginPage), "login-success", new EmptyMessage());
        }
    }

    /// <summary>
    /// Goes back by asking for a new handshake through the messaging service, not by popping the
    /// navigation stack.
    /// </summary>
    private void Back(object sender, EventArgs e)
    {
        AppMessagingService.Send(nameof(HandshakePage), "need-handshake", new EmptyMessage());
    }

    /// <summary>
    /// The push is started without being awaited.
    /// </summary>
    private void Register(object sender, EventArgs e)
    {
        Navigation.PushAsync(PageFactory.Register());
    }
}
