/*
 * Observable row model. The toolkit generates notifying Name, Icon and Action properties from the
 * fields.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace Aspire.Common.Views;

public partial class PopupAction: ObservableObject
{
	[ObservableProperty]
	public string name = string.Empty;

	[ObservableProperty]
	public IconSet icon = IconSet.fasl_Question;

	[ObservableProperty]
	public Action<object> action;
}
