/*
 * Shows a popup with a title above a vertical list of actions, each row showing an icon and a
 * name. Rows come from a BindableLayout bound to ActionsList, so adding items to or removing items
 * from the collection updates the list. Tapping a row closes the popup and returns that row's
 * PopupAction as the popup result; the action's own delegate is not invoked here.
 */
using System.Collections.ObjectModel;
using Aspire.Common.Components;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Views;

public class ActionListPopupView : Popup
{
	private readonly Border _ContentContainer;
	private readonly Label _Title;
	private readonly VerticalStackLayout _Actions;

	public ObservableCollection<PopupAction> ActionsList { get; set; }

	public ActionListPopupView(string title, List<PopupAction> actions)
	{
		// Copies the passed list into an observable collection. A null list throws here.
		ActionsList = new ObservableCollection<PopupAction>(actions);

		_Title = new Label()
		{
			Text = title,
			FontSize = 18,
			FontFamily = "MuliBold"
		};

		_Actions = new VerticalStackLayout()
		{
			Spacing = 16
		};
		BindableLayout.SetItemTemplate(_Actions, new DataTemplate(actionItemGrid));
		BindableLayout.SetItemsSource(_Actions, ActionsList);

		_ContentContainer = new Border()
		{
			Padding = 20,
			StrokeThickness = 0,
			Content = new VerticalStackLayout()
			{
				Spacing = 20,
				Children = { _Title, _Actions }
			}
		};
		_ContentContainer.SetDynamicResource(BackgroundColorProperty, "PopupColor");

		Content = _ContentContainer;
	}

	private object actionItemGrid()
	{
		Grid view = new Grid()
		{
			ColumnDefinitions = Columns.Define(Auto, Star),
			ColumnSpacing = 12
		};

		// Binds the row's context to its own inherited item, the PopupAction. The Name and Icon
		// bindings and the tap result read from it.
		view.SetBinding(BindingContextProperty, ".");

		Label name = new Label()
		{
			FontSize = 16,
			FontFamily = "MuliSemiBold"
		};
		name.SetBinding(Label.TextProperty, "Name");

		IconImage icon = new IconImage()
		{
			IconSize = 21,
			IconColor = ColorUtils.AppColor("TextColor"),
		};
		icon.SetBinding(IconImage.IconProperty, "Icon");

		view.Add(name.Column(1).CenterVertical());
		view.Add(icon.Column(0).CenterVertical());

		// The tapped PopupAction becomes the popup's result for whoever awaits it.
		view.TapGesture(() => { base.CloseAsync(view.BindingContext); });

		return view;
	}
}
