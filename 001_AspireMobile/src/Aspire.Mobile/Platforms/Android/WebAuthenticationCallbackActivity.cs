/*
 * Catches redirects on the aspiresso scheme and hands them to MAUI's WebAuthenticator through the
 * inherited callback activity; NoHistory keeps it off the back stack.
 */
using Android.App;
using Android.Content.PM;
using Microsoft.Maui.Authentication;

namespace Aspire.Platforms.Android;

[Activity(NoHistory = true, LaunchMode = LaunchMode.SingleTop, Exported = true)]
[IntentFilter(new[] { global::Android.Content.Intent.ActionView },
	Categories = [global::Android.Content.Intent.CategoryDefault, global::Android.Content.Intent.CategoryBrowsable],
	DataScheme = "aspiresso")]
public class WebAuthenticationCallbackActivity : WebAuthenticatorCallbackActivity
{
}
