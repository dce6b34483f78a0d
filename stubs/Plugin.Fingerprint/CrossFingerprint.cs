// Stand-in for Plugin.Fingerprint (CrossFingerprint, IFingerprint and its request and result types): whether the
// phone has a usable reader, and whether the finger is accepted, are asked of the person at the screen.
using Microsoft.Maui;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
	public static class CrossFingerprint
	{
		static Func<Android.App.Activity> _activityResolver;

		public static IFingerprint Current { get; set; } = new ScreenFingerprint();

		public static void SetCurrentActivityResolver(Func<Android.App.Activity> resolver) => _activityResolver = resolver;
	}

	/// <summary>The fingerprint reader: the person at the screen answers for it.</summary>
	internal sealed class ScreenFingerprint : IFingerprint
	{
		const string Yes = "yes", No = "no";
		const string Accept = "accept finger", Reject = "reject finger", Cancel = "cancel";

		Task<bool> _available;
		Func<string, string, string[], Task<string>> _askedOf;

		/// <summary>Whether the phone has a reader set up: asked once of the person at the screen, then known.</summary>
		public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false)
		{
			if (_available == null || _askedOf != Screen.Ask)
			{
				_askedOf = Screen.Ask;
				_available = AskAvailable();
			}
			return _available;
		}

		static async Task<bool> AskAvailable() => await Screen.Ask("Fingerprint reader: is one set up on this phone?", null, [Yes, No]) == Yes;

		public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
		{
			var answer = await Screen.Ask($"{authRequestConfig.Title}\n{authRequestConfig.Reason}\n(touch the fingerprint reader)", null, [Accept, Reject, Cancel]);
			var status = answer switch
			{
				Accept => FingerprintAuthenticationResultStatus.Succeeded,
				Reject => FingerprintAuthenticationResultStatus.Failed,
				_ => FingerprintAuthenticationResultStatus.Canceled,
			};
			return new FingerprintAuthenticationResult { Status = status, ErrorMessage = status == FingerprintAuthenticationResultStatus.Succeeded ? null : status.ToString() };
		}
	}
}

namespace Plugin.Fingerprint.Abstractions
{
	public interface IFingerprint
	{
		Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false);
		Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default);
	}

	public class AuthenticationRequestConfiguration
	{
		public AuthenticationRequestConfiguration(string title, string reason) { Title = title; Reason = reason; }
		public string Title { get; }
		public string Reason { get; }
	}

	public enum FingerprintAuthenticationResultStatus { Unknown, Succeeded, Failed, Canceled }

	public class FingerprintAuthenticationResult
	{
		public FingerprintAuthenticationResultStatus Status { get; set; }
		public string ErrorMessage { get; set; }
	}
}
