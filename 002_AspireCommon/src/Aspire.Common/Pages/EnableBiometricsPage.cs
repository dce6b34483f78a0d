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
		~EnableBiometricsPage()
		{
            Services.AppMessagingService.Unregister(this);
		}
        private void StatusSubscription(object a, Services.TalrarelAppMessage msg)
        {
            if (msg.Value.MessageType == "sli")
                _statusIndicator.ShowLoadingWithStatus(new System.WeakReference<IStatusReadyPage>(this), LanguageService.Instance["Loading"]);
            else if (msg.Value.MessageType == "dli")
                _statusIndicator.Dismiss();
        }

        static async void EnableBiometricClicked(object sender, EventArgs e)
        {
            var result = await CrossFingerprint.Current.AuthenticateAsync(new AuthenticationRequestConfiguration(LanguageService.Instance["BiometricAuth"].ToString(), LanguageService.Instance["Enable"].ToString()), System.Threading.CancellationToken.None);
            if (result.Status == FingerprintAuthenticationResultStatus.Succeeded)
                SessionService.IsBiometricsEnabled = true;
            AppMessagingService.Send("LoginPage", "login-success", new LoginSuccessMessage());
        }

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
