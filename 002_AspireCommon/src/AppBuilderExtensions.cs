using CommunityToolkit.Maui;
using Aspire.Common.Pages;
using Microsoft.Maui.LifecycleEvents;
using Aspire.Common.Services.Device;
using Aspire.Common.Utilities;
using Aspire.Platforms.Android.Controls;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Devices;
using Aspire.Common.PlatformViews;
using Aspire.Common.PlatformViews.Handlers;
using Aspire.PlatformViews;
using SkiaSharp.Views.Maui.Controls.Hosting;
#if ANDROID34_0_OR_GREATER
using AndroidX.Activity;
#endif

namespace Aspire.Common;

public static class AppBuilderExtensions
{

    public static MauiAppBuilder ConfigureAspireMaui<T>(this MauiAppBuilder builder) where T : Application
    {
        builder.UseMauiCommunityToolkit()
            .UseSkiaSharp()
            .UseMauiNativeCamera()
            .UseQRScanner();

        builder.ConfigureFonts(fonts =>
        {
            fonts.AddFont("Muli-Regular.ttf", "MuliRegular");
            fonts.AddFont("Muli-RegularItalic.ttf", "MuliRegularItalic");
            fonts.AddFont("Muli-SemiBold.ttf", "MuliSemiBold");
            fonts.AddFont("Muli-SemiBoldItalic.ttf", "MuliSemiBoldItalic");
            fonts.AddFont("Font Awesome 6 Brands-Regular-400.otf", "FontAwesomeBrands");
            fonts.AddFont("Font Awesome 6 Duotone-Solid-900.otf", "FontAwesomeDuotone");
            fonts.AddFont("Font Awesome 6 Pro-Light-300.otf", "FontAwesomeLight");
            fonts.AddFont("Font Awesome 6 Pro-Regular-400.otf", "FontAwesome");
            fonts.AddFont("Font Awesome 6 Pro-Solid-900.otf", "FontAwesomeSolid");
            fonts.AddFont("Font Awesome 6 Pro-Thin-100.otf", "FontAwesomeThin");
            fonts.AddFont("Font Awesome 6 Sharp-Light-300.otf", "FontAwesomeSharpLight");
            fonts.AddFont("Font Awesome 6 Sharp-Regular-400.otf", "FontAwesomeSharpRegular");
            fonts.AddFont("Font Awesome 6 Sharp-Solid-900.otf", "FontAwesomeSharpSolid");
        });

        builder.ConfigureMauiHandlers(handlers =>
        {
            handlers.AddHandler<WebView, AndroidWebViewHandler>();
            handlers.AddHandler<Aspire.Plugin.HybridWebView, HybridWebViewHandler>();
            handlers.AddHandler<FaceDetectionCameraView, FaceDetectionCameraViewHandler>();

            Microsoft.Maui.Handlers.EntryHandler.Mapper.AppendToMapping("NoUnderline", (handler, view) =>
            {
                if (view is null)
                    return;

                if (view is Entry)
                {
                    handler.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
                }
            });

            Microsoft.Maui.Handlers.EditorHandler.Mapper.AppendToMapping("NoUnderlineEditor", (handler, view) =>
            {
                if (view is null)
                    return;

                if (view is Editor)
                {
                    handler.PlatformView.BackgroundTintList = Android.Content.Res.ColorStateList.ValueOf(Android.Graphics.Color.Transparent);
                }
            });
        });

        return builder;
    }

}
