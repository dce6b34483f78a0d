// Stands in for CommunityToolkit.Maui.Core.ExpandedChangedEventArgs: an Expander opened or closed (read IsExpanded on it).
namespace CommunityToolkit.Maui.Core;

public class ExpandedChangedEventArgs : EventArgs
{
}
