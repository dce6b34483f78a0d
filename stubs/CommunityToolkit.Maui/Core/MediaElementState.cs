// Stands in for CommunityToolkit.Maui.Core.Primitives.MediaElementState: whether a MediaElement plays.
namespace CommunityToolkit.Maui.Core.Primitives;

public enum MediaElementState
{
	Playing,
	Paused
}
