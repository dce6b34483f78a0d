// The app's own views on the MAUI stand-in: item views made from the app's data, taps reaching the views'
// handlers, two-way bindings and typed text reaching what the view hands it to.
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

namespace Aspire.Tests;

public sealed class ViewTests : IDisposable
{
	readonly Application application = Application.Current;

	public void Dispose() => Application.Current = application;

	/// <summary>Shows page on a new window of a new application, as the phone does when the app starts.</summary>
	static Window Show(Page page)
	{
		var app = new Application();
		app.Resources.MergedDictionaries.Add(new Aspire.Resources.Styles.Colors());
		app.MainPage = page;
		var window = app.OpenWindow(null);
		((IWindow)window).Created();
		return window;
	}

	internal static List<T> Find<T>(Element root) => ((IVisualTreeElement)root).GetVisualTreeDescendants().OfType<T>().ToList();

	/// <summary>The person taps the view.</summary>
	internal static void Tap(View view)
	{
		foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(view);
	}

	[Fact]
	public void Tapping_a_tab_selects_its_menu_item_and_asks_for_its_page()
	{
		var menu = new List<MenuItemModel>
		{
			new() { Name = "Dashboard", Route = "dashboard", InBottomNav = true, IsSelected = true },
			new() { Name = "Catalog", Route = "catalog", InBottomNav = true },
		};
		var tabBar = new SimpleTabBar();
		tabBar.TabCollection.ItemsSource = menu;
		MenuItemModel requested = null;
		tabBar.RequestedTab += (_, e) => requested = e.NavTo;
		Show(new ContentPage { Content = tabBar });

		var tabs = Find<SimpleTabBarItem>(tabBar);
		Assert.Equal(menu, tabs.Select(t => t.Model));
		Assert.True(tabs[0].IsChecked);

		Tap(tabs[1]);

		Assert.True(menu[1].IsSelected);
		Assert.Same(menu[1], requested);
	}

	[Fact]
	public void Text_typed_into_a_profile_entry_reaches_its_model_through_the_binding()
	{
		var model = new AnnotatedLabelModel { Placeholder = "First name", TextColor = Colors.Blue };
		var typed = new List<string>();
		model.TextHasChanged = (_, text) => typed.Add(text);
		var view = new ProfileContentView(null) { ProfileContent = new ProfileContent { ContentType = ProfileContentType.Entry, ContentModel = model } };
		Show(new ContentPage { Content = view });

		Find<Entry>(view).Single().Text = "Ada";

		Assert.Equal("Ada", model.Text);
		// the model is told once, and the entry kept the colour the model gave it
		Assert.Equal(["Ada"], typed);
		Assert.Equal(Colors.Blue, model.TextColor);
	}

	[Fact]
	public void An_events_instructors_are_shown_two_to_a_row()
	{
		var view = new EventDetailsView { EventDetails = new EventDetails { Title = "Leasing Workshop", Instructors = [new() { name = "Maria" }, new() { name = "Sam" }, new() { name = "Alex" }] } };
		Show(new ContentPage { Content = view });

		var cells = Find<InstructorView>(view).Select(instructor => (Grid.GetRow(instructor), (int)instructor.GetValue(Grid.ColumnProperty)));
		Assert.Equal([(0, 0), (0, 1), (1, 0)], cells);
	}

	[Fact]
	public async Task Text_typed_into_the_prompt_is_handed_on_when_submitted()
	{
		string handed = null;
		var root = new NavigationPage(new ContentPage());
		var window = Show(root);
		await root.Navigation.PushModalAsync(new GetStringPopupView("Name the speech", "Title", "Save", text => handed = text));
		var prompt = window.Navigation.ModalStack.Single();

		Tap(Find<CommonButton>(prompt).Single());
		Assert.Null(handed);
		Assert.Single(window.Navigation.ModalStack);

		Find<Entry>(prompt).Single().Text = "Quarterly review";
		Tap(Find<CommonButton>(prompt).Single());

		Assert.Equal("Quarterly review", handed);
		Assert.Empty(window.Navigation.ModalStack);
	}

	[Fact]
	public async Task The_announcement_list_shows_one_row_per_announcement_and_a_tapped_row_opens_its_announcement()
	{
		var root = new NavigationPage(new ContentPage());
		var window = Show(root);
		var list = PageFactory.Announcements([new() { Type = "3", TypeID = "1", JSONStringExtraData = "Welcome" }, new() { Type = "3", TypeID = "2", JSONStringExtraData = "Holiday schedule" }]);
		await root.Navigation.PushModalAsync(list);

		var rows = Find<Border>(list).Where(row => row.BindingContext is RemoteNotification).ToList();
		Assert.Equal(["Welcome", "Holiday schedule"], rows.Select(row => Find<Label>(row).Single().Text));
		Tap(rows[1]);

		Assert.IsType<AnnouncementPage>(window.Navigation.ModalStack[^1]);
	}

	[Fact]
	public async Task An_action_list_shows_one_row_per_action_and_a_tapped_row_is_its_result()
	{
		var page = new ContentPage();
		Show(new NavigationPage(page));
		var popup = new ActionListPopupView("Speech", [new PopupAction { Name = "Rename" }, new PopupAction { Name = "Delete" }]);
		var shown = page.ShowPopupAsync(popup);

		List<Grid> Rows() => Find<Grid>(popup).Where(g => g.BindingContext is PopupAction).ToList();
		Assert.Equal(["Rename", "Delete"], Rows().Select(r => Find<Label>(r).Single().Text));

		popup.ActionsList.Add(new PopupAction { Name = "Share" });
		Assert.Equal(["Rename", "Delete", "Share"], Rows().Select(r => Find<Label>(r).Single().Text));

		Tap(Rows()[1]);

		Assert.Same(popup.ActionsList[1], await shown);
	}
}
