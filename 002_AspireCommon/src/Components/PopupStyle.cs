/*
 * Placement of a popup: centered, as a bottom sheet, or Unknown.
 */
namespace Aspire.Common.Components
{
	public enum PopupStyle
	{
		Center,
		BottomSheet,
		Unknown
	}
}
