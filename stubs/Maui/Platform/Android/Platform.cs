// Stand-in for MAUI's Android platform layer (Microsoft.Maui MauiApplication, MauiAppCompatActivity,
// IPlatformApplication; Microsoft.Maui.ApplicationModel.Platform; the Android Context of MauiContext and of
// view handlers; Microsoft.Maui.Authentication.WebAuthenticatorCallbackActivity; the Android platform
// configuration). The application builds the MAUI app when Android creates it; the activity opens the app's
// window and passes its lifecycle and back button on to it. It also connects the Android stand-in's hooks to
// the person at the screen (speech, notifications) and to MAUI's UI thread.
using Android.OS;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;

namespace Microsoft.Maui.ApplicationModel
{
	public static class Platform
	{
		/// <summary>The activity on the screen (set when one is created or resumed).</summary>
		public static Android.App.Activity CurrentActivity { get; internal set; }

		public static Android.Content.Context AppContext => Android.App.Application.Context;
	}
}

namespace Microsoft.Maui
{
	public partial class MauiContext
	{
		/// <summary>The Android context views are made in: the current activity, else the application.</summary>
		public Android.Content.Context Context => ApplicationModel.Platform.CurrentActivity ?? ApplicationModel.Platform.AppContext;
	}

	public interface IPlatformApplication
	{
		static IPlatformApplication Current { get; set; }
		IServiceProvider Services { get; }
		IApplication Application { get; }
	}

	public abstract class MauiApplication : Android.App.Application, IPlatformApplication
	{
		static MauiApplication()
		{
			Looper.MainContext = () => MainThread.UiContext;
			Android.Speech.SpeechRecognizer.Speech = () => Screen.Ask("Speak (type what you say)", null, []);
			Android.App.NotificationManager.Posted += posted => Screen.Tell($"Notification {posted.Id}: "
				+ $"{posted.Notification.Extras.GetString(Android.App.Notification.ExtraTitle)}: {posted.Notification.Extras.GetString(Android.App.Notification.ExtraText)}");
		}

		protected MauiApplication(IntPtr handle, Android.Runtime.JniHandleOwnership ownership) : base(handle, ownership) { }

		protected abstract MauiApp CreateMauiApp();

		public IServiceProvider Services { get; private set; }
		public IApplication Application { get; private set; }

		public override void OnCreate()
		{
			var mauiApp = CreateMauiApp();
			Services = mauiApp.Services;
			// MAUI's own handlers for the views whose Android views the app maps, unless the app registered its own.
			var handlers = Services.GetRequiredService<MauiHandlersCollection>();
			handlers.Handlers.TryAdd(typeof(Entry), typeof(Handlers.EntryHandler));
			handlers.Handlers.TryAdd(typeof(Editor), typeof(Handlers.EditorHandler));
			handlers.Handlers.TryAdd(typeof(WebView), typeof(Handlers.WebViewHandler));
			IPlatformApplication.Current = this;
			Application = Services.GetRequiredService<IApplication>();
			base.OnCreate();
		}
	}

	public class MauiAppCompatActivity : AndroidX.AppCompat.App.AppCompatActivity
	{
		IWindow window;

		sealed class ActivationState : IActivationState { }

		protected override void OnCreate(Bundle savedInstanceState)
		{
			ApplicationModel.Platform.CurrentActivity = this;
			base.OnCreate(savedInstanceState);
			var application = IPlatformApplication.Current?.Application as Application
				?? throw new InvalidOperationException("The MAUI application has not been created.");
			window = application.OpenWindow(new ActivationState());
		}

		protected override void OnRestart()
		{
			base.OnRestart();
			window?.Resumed();
		}

		protected override void OnResume()
		{
			ApplicationModel.Platform.CurrentActivity = this;
			base.OnResume();
			window?.Activated();
		}

		// As on Android, the window's page comes on the screen (Appearing) once the activity's view is laid out, after OnCreate and OnResume.
		protected override void OnPostResume()
		{
			base.OnPostResume();
			if (window is Window { IsCreated: false }) window.Created();
		}

		protected override void OnPause()
		{
			base.OnPause();
			window?.Deactivated();
		}

		protected override void OnStop()
		{
			base.OnStop();
			window?.Stopped();
		}

		protected override void OnDestroy()
		{
			window?.Destroying();
			base.OnDestroy();
		}

		public override void OnBackPressed()
		{
			if (window?.BackButtonClicked() != true) base.OnBackPressed();
		}
	}
}

namespace Microsoft.Maui.Handlers
{
	public abstract partial class ViewHandler<TVirtualView, TPlatformView>
	{
		/// <summary>The Android context the platform view is made in.</summary>
		public Android.Content.Context Context => (MauiContext as MauiContext)?.Context ?? ApplicationModel.Platform.CurrentActivity ?? ApplicationModel.Platform.AppContext;
	}
}

namespace Microsoft.Maui.Authentication
{
	/// <summary>The activity the sign-in's callback address opens: it hands the address on and closes.</summary>
	public class WebAuthenticatorCallbackActivity : Android.App.Activity
	{
		protected override void OnCreate(Bundle savedInstanceState)
		{
			base.OnCreate(savedInstanceState);
			Finish();
		}
	}
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific
{
	public enum WindowSoftInputModeAdjust { Pan, Resize, Unspecified }
}
