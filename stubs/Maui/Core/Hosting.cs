// Stand-in for Microsoft.Maui.Hosting (MauiApp, MauiAppBuilder, UseMauiApp, ConfigureFonts, ConfigureMauiHandlers)
// and Microsoft.Maui.LifecycleEvents: the builder gathers services, fonts and handlers; the built app makes the
// Application (IApplication) with its handler holding the services.
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui
{
	public interface IApplication : IElement { }
}

namespace Microsoft.Maui.Controls
{
	public partial class Application : IApplication { }
}

namespace Microsoft.Maui.Hosting
{
	public interface IFontCollection
	{
		IFontCollection AddFont(string filename, string alias = null);
	}

	internal sealed class FontCollection : IFontCollection
	{
		internal readonly Dictionary<string, string> Fonts = new();
		public IFontCollection AddFont(string filename, string alias = null) { Fonts[alias ?? filename] = filename; return this; }
	}

	public sealed class MauiAppBuilder
	{
		internal readonly FontCollection Fonts = new();
		internal readonly MauiHandlersCollection Handlers = new();

		internal MauiAppBuilder()
		{
			Services.AddSingleton(Handlers);
			Services.AddSingleton<IFontCollection>(Fonts);
		}

		public IServiceCollection Services { get; } = new ServiceCollection();

		public MauiAppBuilder ConfigureFonts(Action<IFontCollection> configureDelegate) { configureDelegate?.Invoke(Fonts); return this; }

		public MauiAppBuilder ConfigureMauiHandlers(Action<IMauiHandlersCollection> configureDelegate) { configureDelegate?.Invoke(Handlers); return this; }

		public MauiApp Build() => new(Services.BuildServiceProvider());
	}

	public sealed class MauiApp : IDisposable
	{
		internal MauiApp(IServiceProvider services) => Services = services;

		public IServiceProvider Services { get; }

		public static MauiAppBuilder CreateBuilder(bool useDefaults = true) => new();

		public void Dispose() => (Services as IDisposable)?.Dispose();
	}

}

namespace Microsoft.Maui.Controls.Hosting
{
	public static class MauiAppHostBuilderExtensions
	{
		/// <summary>Registers TApp as the application: resolving IApplication makes it once and gives it a handler with the services.</summary>
		public static Microsoft.Maui.Hosting.MauiAppBuilder UseMauiApp<TApp>(this Microsoft.Maui.Hosting.MauiAppBuilder builder) where TApp : class, IApplication
		{
			builder.Services.AddSingleton<IApplication>(services =>
			{
				var context = new MauiContext(services);
				var app = ActivatorUtilities.CreateInstance<TApp>(services);
				if (app is Application application) application.Handler = new ApplicationHandler(context, application);
				return app;
			});
			return builder;
		}
	}
}

namespace Microsoft.Maui.Handlers
{
	/// <summary>The application's handler: it carries the MauiContext and its services.</summary>
	public sealed class ApplicationHandler : IElementHandler
	{
		internal ApplicationHandler(IMauiContext context, IElement application) { MauiContext = context; VirtualView = application; }
		public IMauiContext MauiContext { get; private set; }
		public IElement VirtualView { get; private set; }
		public object PlatformView => null;
		public void SetMauiContext(IMauiContext mauiContext) => MauiContext = mauiContext;
		public void SetVirtualView(IElement view) => VirtualView = view;
		public void UpdateValue(string property) { }
		public void Invoke(string command, object args = null) { }
		public void DisconnectHandler() { }
	}
}

namespace Microsoft.Maui.LifecycleEvents
{
	/// <summary>The namespace the app's builder file names (using); nothing in it is called.</summary>
	public interface ILifecycleBuilder { }
}
