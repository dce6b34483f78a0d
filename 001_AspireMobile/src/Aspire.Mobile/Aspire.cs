/*
 * Boots the Android MAUI app: Android creates MainApplication, whose CreateMauiApp hands off to
 * MauiProgram to build the MauiApp around App. MainActivity is the launcher activity and receives
 * view links whose scheme, host and path match its intent filters. Its notification constants are
 * shared with the Firebase messaging service, which posts notifications on that channel and stores
 * the payload under that extra key.
 */
namespace Aspire;
using CommunityToolkit.Maui.Core.Extensions;
using Android.Content;
using Android.Content.PM;
using Android.App;
using Android.Runtime;
using Aspire.Common;
using Microsoft.Maui.Authentication;

/// <summary>
/// Adds nothing to AspireApp; it gives the builder a concrete type for UseMauiApp and
/// ConfigureAspireMaui.
/// </summary>
public class App : AspireApp
{
	public App() : base() {}	
}

public static class MauiProgram
{
	public static MauiApp CreateMauiApp()
	{
		var builder = MauiApp.CreateBuilder(useDefaults: true);
		builder.UseMauiApp<App>()
				.ConfigureAspireMaui<App>();
		return builder.Build();
	}
}

// SingleInstance makes link and notification intents reuse the running activity, the listed
// configuration changes do not recreate it, and AutoVerify asks Android to verify the https host
// for app links.
[Activity(Theme = "@style/Maui.SplashTheme", HardwareAccelerated = true, MainLauncher = true, LaunchMode = LaunchMode.SingleInstance, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.UiMode | ConfigChanges.ScreenLayout | ConfigChanges.SmallestScreenSize | ConfigChanges.Density)]
[IntentFilter(new[] { Android.Content.Intent.ActionView },
		Categories = [Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable],
		DataScheme = "aspire", DataPathPatterns = new[] { "/content2/course/aspirecatalog/.*", "/login", "/Course/.*", "/.*/signup", "/.*/signupview", "/.*/Signup", "/mr/.*", "/appdownload.html", "/app", "/resource/.*", "/.*/.*/resource", "/.*/eSign", "/survey/.*", "/.*/survey/.*", "/.*/survey", "/.*/signup/.*", "/.*/signupview/.*", "/.*/Signup/.*", "/Survey/.*" }, DataPathPrefixes = new[] { "/l-", "/e-" }
		)]
[IntentFilter(new[] { Android.Content.Intent.ActionView },
		Categories = [Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable],
		DataScheme = "https", DataHosts = ["*.learnportal.example"], AutoVerify = true, DataPathPatterns = new[] { "/content2/course/aspirecatalog/.*", "/login", "/Course/.*", "/.*/signup", "/.*/signupview", "/.*/Signup", "/mr/.*", "/appdownload.html", "/app", "/resource/.*", "/.*/.*/resource", "/.*/eSign", "/survey/.*", "/.*/survey/.*", "/.*/survey", "/.*/signup/.*", "/.*/signupview/.*", "/.*/Signup/.*", "/Survey/.*" }, DataPathPrefixes = new[] { "/l-", "/e-" }
		)]
[IntentFilter(new[] { Android.Content.Intent.ActionView },
        Categories = [Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable],
        DataSchemes = ["market"]
    )]
public class MainActivity : Aspire.Common.Platforms.Android.AspireMainActivity
{
	// Because the ID is fixed, each new push notification replaces the one already shown rather
	// than stacking.
	public static readonly int NOTIFICATION_ID = 1001;
	public static readonly string NOTIFICATION_CHANNEL = "Aspire.general";
	public static readonly string NOTIFICATION_EXTRAKEY = "Aspire.Data";

	public MainActivity() : base(MainActivity.NOTIFICATION_ID, MainActivity.NOTIFICATION_CHANNEL, MainActivity.NOTIFICATION_EXTRAKEY) { }
}

[Application]
public class MainApplication : MauiApplication
{
	/// <summary>
	/// Android constructs this class through JNI, so this handle-taking constructor must stay.
	/// </summary>
	public MainApplication(IntPtr handle, JniHandleOwnership ownership)
		: base(handle, ownership)  {}

	protected override MauiApp CreateMauiApp() => MauiProgram.CreateMauiApp();
}
