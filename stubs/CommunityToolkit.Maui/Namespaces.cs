// Stands in for CommunityToolkit.Maui namespaces that the app's files import without calling anything in them:
// a namespace exists only through a type, so each holds one empty marker.
namespace CommunityToolkit.Maui.Converters { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Layouts { internal static class NamespaceMarker { } }
namespace CommunityToolkit.Maui.Core.Extensions { internal static class NamespaceMarker { } }
