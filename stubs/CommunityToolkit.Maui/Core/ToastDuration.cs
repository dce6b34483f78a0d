// Stands in for CommunityToolkit.Maui.Core.ToastDuration: how long a toast stays.
namespace CommunityToolkit.Maui.Core;

public enum ToastDuration
{
	Short,
	Long
}
