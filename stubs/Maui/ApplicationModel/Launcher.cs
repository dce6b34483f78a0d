// Stand-in for Microsoft.Maui.ApplicationModel.Launcher, Browser, BrowserLaunchMode and LaunchOptions (MAUI
// Essentials): what the app opens outside itself is handed to the person at the screen.
namespace Microsoft.Maui.ApplicationModel;

public enum BrowserLaunchMode { SystemPreferred, External }

public class LaunchOptions
{
}

public interface ILauncher
{
    Task<bool> OpenAsync(string uri);
    Task<bool> OpenAsync(Uri uri);
}

public interface IBrowser
{
    Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred);
    Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred);
}

public static class Launcher
{
    public static ILauncher Default { get; } = new ScreenLauncher();

    sealed class ScreenLauncher : ILauncher
    {
        public Task<bool> OpenAsync(string uri) => OpenAsync(new Uri(uri));

        /// <summary>
        /// Always true here, where MAUI returns false when nothing can open the uri.
        /// </summary>
        public Task<bool> OpenAsync(Uri uri)
        {
            Screen.Tell($"Opened: {uri}");
            return Task.FromResult(true);
        }
    }
}

public static class Browser
{
    public static IBrowser Default { get; } = new ScreenBrowser();

    sealed class ScreenBrowser : IBrowser
    {
        public Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred) =>
            OpenAsync(new Uri(uri), launchMode);

        /// <summary>
        /// The launch mode is ignored and success is always reported, unlike MAUI.
        /// </summary>
        public Task<bool> OpenAsync(Uri uri, BrowserLaunchMode launchMode = BrowserLaunchMode.SystemPreferred)
        {
            Screen.Tell($"Browser: {uri}");
            return Task.FromResult(true);
        }
    }
}
