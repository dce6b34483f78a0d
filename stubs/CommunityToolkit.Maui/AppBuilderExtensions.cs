// Stands in for CommunityToolkit.Maui's MauiAppBuilder extensions. The stand-in's popups, alerts and media elements
// need no platform handlers, so enabling them leaves the builder as it is.
namespace CommunityToolkit.Maui;

public static class AppBuilderExtensions
{
	public static MauiAppBuilder UseMauiCommunityToolkit(this MauiAppBuilder builder) => builder;

}
