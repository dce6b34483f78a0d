/*
 * Two builder extensions, each registering one handler for one view type and returning the same
 * builder so the calls can be chained.
 */
using Microsoft.Maui.Hosting;
using Aspire.Common.PlatformViews;
using Aspire.Common.PlatformViews.Handlers;

namespace Aspire.PlatformViews;

public static class AppHostBuilderExtensions
{
    public static MauiAppBuilder UseMauiNativeCamera(this MauiAppBuilder builder)
    {
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler(typeof(NativeCameraView), typeof(NativeCameraHandler));
        });
        return builder;
    }

    public static MauiAppBuilder UseQRScanner(this MauiAppBuilder builder)
    {
        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler(typeof(QRScannerView), typeof(QRScannerHandler));
        });
        return builder;
    }
}
