// Stand-in for SkiaSharp.Views.Maui's UseSkiaSharp, which registers the Skia views' handlers: nothing is drawn
// here, so there is nothing to register.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui.Controls.Hosting;

public static class AppHostBuilderExtensions
{
	public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
}
