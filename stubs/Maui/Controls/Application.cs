// Stand-in for Microsoft.Maui.Controls.Application: the one app (Current), its resources, themes, its window
// made by CreateWindow, MainPage as that window's page, and the services MauiApp built (Handler.MauiContext).
using Microsoft.Maui.ApplicationModel;

namespace Microsoft.Maui.ApplicationModel
{
	public enum AppTheme { Unspecified, Light, Dark }
}

namespace Microsoft.Maui.Controls
{
	public partial class Application : Element
	{
		static Application _current;
		ResourceDictionary _resources;
		AppTheme _userAppTheme;
		readonly List<Window> _windows = new();
		Page _mainPage;

		public Application() => _current = this;

		public static Application Current
		{
			get => _current;
			set => _current = value;
		}

		public ResourceDictionary Resources
		{
			get
			{
				if (_resources == null)
				{
					_resources = new ResourceDictionary();
					_resources.ValuesChanged += () => { foreach (var window in _windows) window.ResourcesChanged(); };
				}
				return _resources;
			}
			set { _resources = value; foreach (var window in _windows) window.ResourcesChanged(); }
		}

		internal override ResourceDictionary OwnResources => _resources;

		/// <summary>The services MauiApp built (set when the app is built).</summary>
		internal IServiceProvider Services => (Handler as ApplicationHandler)?.MauiContext?.Services;

		public IReadOnlyList<Window> Windows => _windows;

		public Page MainPage
		{
			get => _windows.Count > 0 ? _windows[0].Page : _mainPage;
			set
			{
				_mainPage = value;
				if (_windows.Count > 0) _windows[0].Page = value;
				OnPropertyChanged(nameof(MainPage));
			}
		}

		/// <summary>The theme the phone asks for (light here unless the Host says otherwise).</summary>
		public AppTheme PlatformAppTheme { get; private set; } = AppTheme.Light;

		public AppTheme RequestedTheme => _userAppTheme != AppTheme.Unspecified ? _userAppTheme : PlatformAppTheme;

		public AppTheme UserAppTheme
		{
			get => _userAppTheme;
			set
			{
				if (_userAppTheme == value) return;
				var before = RequestedTheme;
				_userAppTheme = value;
				OnPropertyChanged(nameof(UserAppTheme));
				if (before != RequestedTheme) RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme));
			}
		}

		public event EventHandler<AppThemeChangedEventArgs> RequestedThemeChanged;

		/// <summary>The phone changed its theme.</summary>
		public void SetPlatformAppTheme(AppTheme theme)
		{
			var before = RequestedTheme;
			PlatformAppTheme = theme;
			if (before != RequestedTheme) RequestedThemeChanged?.Invoke(this, new AppThemeChangedEventArgs(RequestedTheme));
		}

		protected virtual Window CreateWindow(IActivationState activationState)
		{
			var window = new Window(_mainPage);
			return window;
		}

		/// <summary>Makes the app's window (the platform calls this when an activity is created).</summary>
		public Window OpenWindow(IActivationState activationState)
		{
			var window = CreateWindow(activationState);
			_windows.Add(window);
			Adopt(window);
			if (window.Page == null && _mainPage != null) window.Page = _mainPage;
			return window;
		}

		internal void RemoveWindow(Window window)
		{
			_windows.Remove(window);
			Release(window);
		}

		internal override IEnumerable<Element> LogicalChildren => _windows;

		protected virtual void OnStart() { }
		protected virtual void OnSleep() { }
		protected virtual void OnResume() { }

	}

	public class AppThemeChangedEventArgs : EventArgs
	{
		public AppThemeChangedEventArgs(AppTheme appTheme) => RequestedTheme = appTheme;
		public AppTheme RequestedTheme { get; }
	}
}
