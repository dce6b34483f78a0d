/*
 * Shows a one-screen prompt at the end of login that offers biometric sign-in. The constructor
 * builds labels, a fingerprint icon and two buttons into a centred stack and wires the buttons. It
 * also registers with AppMessagingService so that status messages drive the shared loading
 * indicator, and the finalizer unregisters. Both buttons end by sending a login-success message to
 * the LoginPage channel, so either choice lets login carry on. Only a successful biometric check
 * changes SessionService.IsBiometricsEnabled.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Microsoft.Maui.Layouts;
using Plugin.Fingerprint.Abstractions;
using Plugin.Fingerprint;
using System;

namespace Aspire.Common.Pages
{
	public class EnableBiometricsPage : Microsoft.Maui.Controls.ContentPage, IStatusReadyPage
	{
        public EnableBiometricsPage(IStatusIndicatorManager statusIndicator)
        {
            _statusIndicator = statusIndicator;
            // The background is a dynamic resource rather than a fixed colour, so it follows theme
            // changes while the page is shown.
            SetDynamicResource(BackgroundColorProperty, "PageColor");

            _EnableBiometrics = new Microsoft.Maui.Controls.Label { Text = LanguageService.Instance["Enable_Biometric_Authentication"], FontSize = 24, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center };
            _BiometricImage = new IconImage { Icon = IconSet.far_Fingerprint, IconSize = 96, HeightRequest = 120, IconColor = Microsoft.Maui.Graphics.Color.FromArgb("#0072CE") };
            _WhyUseBioLogin = new Microsoft.Maui.Controls.Label { Text = LanguageService.Instance["BiometricAuthPromptPositive"], FontSize = 16, HorizontalTextAlignment = TextAlignment.Center };
            _TurnOff = new Microsoft.Maui.Controls.Label { Text = LanguageService.Instance["You can turn this off at any time in Settings."], FontSize = 14, HorizontalTextAlignment = TextAlignment.Center };
            _EnableBiometric = new CommonButton { ButtonType = CommonButtonType.Filled, Text = LanguageService.Instance["Enable"] };
            _NotNow = new CommonButton { ButtonType = CommonButtonType.Text, Text = LanguageService.Instance["Not Now"] };
            // The three labels take their text colour from the TextColor resource; the buttons
            // keep CommonButton's own styling.
            foreach (var label in new[] { _EnableBiometrics, _WhyUseBioLogin, _TurnOff })
                label.SetDynamicResource(Microsoft.Maui.Controls.Label.TextColorProperty, "TextColor");

            _EnableBiometric.Clicked += EnableBiometricClicked;
            _NotNow.Clicked += NotNowClicked;
            // Status messages reach StatusSubscription for as long as this registration lasts.
            AppMessagingService.Register(this, StatusSubscription);

            PageLayout = new Microsoft.Maui.Controls.Grid
            {
                Padding = new Thickness(24, 48),
                Children =
                {
                    new VerticalStackLayout
                    {
                        Spacing = 24,
                        VerticalOptions = LayoutOptions.Center,
                        Children = { _EnableBiometrics, _BiometricImage, _WhyUseBioLogin, _TurnOff, _EnableBiometric, _NotNow }
                    }
                }
            };
            Content = PageLayout;
        }

		~EnableBiometricsPage()
		{
            Services.AppMessagingService.Unregister(this);
		}
        /// <summary>
        /// Maps message types onto the indicator: "sli" shows a loading status tied to this page by
        /// a weak reference, "dli" dismisses it, and any other type is ignored.
        /// </summary>
        private void StatusSubscription(object a, Services.TalrarelAppMessage msg)
        {
            if (msg.Value.MessageType == "sli")
                _statusIndicator.ShowLoadingWithStatus(new System.WeakReference<IStatusReadyPage>(this), LanguageService.Instance["Loading"]);
            else if (msg.Value.MessageType == "dli")
                _statusIndicator.Dismiss();
        }

        /// <summary>
        /// Asks the fingerprint plugin to authenticate, using a localized title and reason. Once a
        /// status comes back, whether succeeded, cancelled or failed, the login-success message is
        /// sent. Only Succeeded turns the setting on.
        /// </summary>
        static async void EnableBiometricClicked(object sender, EventArgs e)
        {
            var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(LanguageService.Instance["BiometricAuth"].ToString(), LanguageService.Instance["Enable"].ToString()), System.Threading.CancellationToken.None);
            if (result.Status == FingerprintAuthenticationResultStatus.Succeeded)
                SessionService.IsBiometricsEnabled = true;
            AppMessagingService.Send("LoginPage", "login-success", new LoginSuccessMessage());
        }

        /// <summary>
        /// Skips biometrics by sending the same login-success message, leaving IsBiometricsEnabled
        /// untouched.
        /// </summary>
        static void NotNowClicked(object sender, EventArgs e)
        {
            AppMessagingService.Send("LoginPage", "login-success", new LoginSuccessMessage());
        }

		readonly IStatusIndicatorManager _statusIndicator;
        readonly Microsoft.Maui.Controls.Label _EnableBiometrics;
        readonly Microsoft.Maui.Controls.Image _BiometricImage;
        readonly Microsoft.Maui.Controls.Label _WhyUseBioLogin;
        readonly Microsoft.Maui.Controls.Label _TurnOff;
        readonly CommonButton _EnableBiometric;
        readonly CommonButton _NotNow;

        public Microsoft.Maui.Controls.Grid PageLayout { get; set; }
    }
}
