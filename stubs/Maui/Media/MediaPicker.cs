// Stand-in for Microsoft.Maui.Media (MAUI Essentials): the app's files import the namespace but call nothing
// in it, so it holds only the picker's name.
namespace Microsoft.Maui.Media;

public static class MediaPicker { }
