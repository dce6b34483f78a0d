/*
 * Configures each Android WebView before the base handler connects it: a single window, DOM
 * storage on, file and content access allowed but not from file URLs, pinch zoom without on-screen
 * controls, and JavaScript on.
 */
using Microsoft.Maui.Handlers;

namespace Aspire.Platforms.Android.Controls
{
    public class AndroidWebViewHandler : WebViewHandler
    {
        public AndroidWebViewHandler() { }

        protected AndroidWebViewHandler(IPropertyMapper mapper, CommandMapper commandMapper) : base(mapper, commandMapper) { }

        /// <summary>
        /// The settings are applied before base.ConnectHandler, so they are already in place when
        /// the base handler takes over the view.
        /// </summary>
        protected override void ConnectHandler(global::Android.Webkit.WebView platformView)
        {
            platformView.Settings.SetSupportMultipleWindows(false);
            platformView.Settings.JavaScriptCanOpenWindowsAutomatically = false;
            platformView.Settings.DomStorageEnabled = true;

            platformView.Settings.AllowContentAccess = true;
            platformView.Settings.AllowFileAccess = true;
            platformView.Settings.AllowFileAccessFromFileURLs = false;
            platformView.Settings.AllowUniversalAccessFromFileURLs = false;

            platformView.Settings.LoadWithOverviewMode = true;
            platformView.Settings.UseWideViewPort = true;
            platformView.Settings.DisplayZoomControls = false;
            platformView.Settings.BuiltInZoomControls = true;
            platformView.Settings.SetSupportZoom(true);
            platformView.Settings.JavaScriptEnabled = true;

            base.ConnectHandler(platformView);
        }
    }
}
