// Stands in for CommunityToolkit.Maui.Core.StatusBarStyle: light or dark status bar content.
namespace CommunityToolkit.Maui.Core;

public enum StatusBarStyle
{
	Default,
	LightContent,
	DarkContent
}
