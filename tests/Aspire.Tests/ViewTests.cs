// The app's own views on the MAUI stand-in: item views made from the app's data, taps reaching the views'
// handlers, two-way bindings and typed text reaching what the view hands it to.
using System.Reflection;
using System.Web;
using Aspire.Common;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using Aspire.Plugin;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

namespace Aspire.Tests;

public sealed class ViewTests : IDisposable
{
	/// <summary>
	/// Application.Current as it was when xUnit built this instance. xUnit disposes the instance
	/// after each test, which puts that value back.
	/// </summary>
	readonly Application application = Application.Current;

	public void Dispose() => Application.Current = application;

	/// <summary>Shows page on a new window of a new application, as the phone does when the app starts.</summary>
	static Window Show(Page page)
	{
		var app = new Application();
		// The app's colour resources are merged in so that styles referring to them resolve.
		app.Resources.MergedDictionaries.Add(new Aspire.Resources.Styles.Colors());
		app.MainPage = page;
		var window = app.OpenWindow(null);
		((IWindow)window).Created();
		return window;
	}

	/// <summary>
	/// Uses MAUI's visual tree, so it also reaches children that are created from templates and
	/// item sources.
	/// </summary>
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
		// The tabs are generated from the item source, one per menu item, in the list's order.
		tabBar.TabCollection.ItemsSource = menu;
		MenuItemModel requested = null;
		tabBar.RequestedTab += (_, e) => requested = e.NavTo;
		Show(new ContentPage { Content = tabBar });

		var tabs = Find<SimpleTabBarItem>(tabBar);
		Assert.Equal(menu, tabs.Select(t => t.Model));
		// The first tab starts checked because its model's IsSelected is true.
		Assert.True(tabs[0].IsChecked);

		Tap(tabs[1]);

		Assert.True(menu[1].IsSelected);
		// A tap both marks the model as selected and raises RequestedTab with that same model.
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

		// Setting Text stands in for typing, and the binding carries it to the model.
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

		// With three instructors, row = index / 2 and column = index % 2, giving (0,0), (0,1),
		// (1,0).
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

		// Submitting with an empty entry hands nothing on and leaves the prompt open.
		Tap(Find<CommonButton>(prompt).Single());
		Assert.Null(handed);
		Assert.Single(window.Navigation.ModalStack);

		Find<Entry>(prompt).Single().Text = "Quarterly review";
		Tap(Find<CommonButton>(prompt).Single());

		Assert.Equal("Quarterly review", handed);
		// A submit with text hands it on and closes the prompt.
		Assert.Empty(window.Navigation.ModalStack);
	}

	[Fact]
	public async Task The_announcement_list_shows_one_row_per_announcement_and_a_tapped_row_opens_its_announcement()
	{
		var root = new NavigationPage(new ContentPage());
		var window = Show(root);
		var list = PageFactory.Announcements([new() { Type = "3", TypeID = "1", JSONStringExtraData = "Welcome" }, new() { Type = "3", TypeID = "2", JSONStringExtraData = "Holiday schedule" }]);
		await root.Navigation.PushModalAsync(list);

		// Only the Borders bound to a notification are rows, which leaves out other borders on the
		// page.
		var rows = Find<Border>(list).Where(row => row.BindingContext is RemoteNotification).ToList();
		Assert.Equal(["Welcome", "Holiday schedule"], rows.Select(row => Find<Label>(row).Single().Text));
		Tap(rows[1]);

		// Tapping a row pushes that announcement's page on top of the modal stack.
		Assert.IsType<AnnouncementPage>(window.Navigation.ModalStack[^1]);
	}

	[Fact]
	public async Task An_action_list_shows_one_row_per_action_and_a_tapped_row_is_its_result()
	{
		var page = new ContentPage();
		Show(new NavigationPage(page));
		var popup = new ActionListPopupView("Speech", [new PopupAction { Name = "Rename" }, new PopupAction { Name = "Delete" }]);
		// Not awaited, so the popup stays open while its rows are checked. The task completes with
		// the tapped action.
		var shown = page.ShowPopupAsync(popup);

		List<Grid> Rows() => Find<Grid>(popup).Where(g => g.BindingContext is PopupAction).ToList();
		Assert.Equal(["Rename", "Delete"], Rows().Select(r => Find<Label>(r).Single().Text));

		// Adding to ActionsList adds a row, so the rows follow the collection.
		popup.ActionsList.Add(new PopupAction { Name = "Share" });
		Assert.Equal(["Rename", "Delete", "Share"], Rows().Select(r => Find<Label>(r).Single().Text));

		Tap(Rows()[1]);

		Assert.Same(popup.ActionsList[1], await shown);
	}

	[Fact]
	public void An_entrys_own_placeholder_colour_stays_while_text_is_typed()
	{
		var entry = new StyledEntry(-1) { Placeholder = "City", PlaceholderColor = Colors.Orange };
		Show(new ContentPage { Content = entry });

		Find<Entry>(entry).Single().Text = "Goleta";

		// The placeholder label keeps the entry's own colour after text is typed.
		Assert.Equal(Colors.Orange, Find<Label>(entry).Single(label => label.Text == "City").TextColor);
	}

	[Fact]
	public void A_flyout_item_given_another_menu_opens_its_submenu_with_one_tap()
	{
		MenuItemModel Menu(string name) => new() { Name = name, Children = [new() { Name = name + " list" }] };
		var item = new SimpleFlyoutItemView { FlyoutItem = Menu("Reports") };
		Show(new ContentPage { Content = item });
		// The model is replaced after the view is shown, so the tap must act on the new item's
		// children.
		item.FlyoutItem = Menu("Users");

		Tap(item);

		// A single tap expands the submenu, which the chevron turning up shows.
		Assert.Contains(Find<IconImage>(item), icon => icon.Icon == IconSet.fas_Chevron_Up);
	}

	[Fact]
	public void A_player_paused_by_its_page_plays_again_with_one_tap()
	{
		var player = new VideoPlayerControl { Source = "https://demo.yardiaspire.com/video.mp4" };
		Show(new ContentPage { Content = player });
		var playPause = Find<FAB>(player).Single(button => button.Icon == IconSet.fas_Play);
		Tap(playPause);

		// Pause is called from outside, as the page does. The next tap must play rather than
		// toggle the player into a stale state.
		player.Pause();
		Tap(playPause);

		Assert.Equal(MediaElementState.Playing, Find<MediaElement>(player).Single().CurrentState);
	}

	[Fact]
	public void A_dashboard_tile_given_another_tile_after_a_resource_takes_its_own_sizes()
	{
		foreach (var style in new[] { DashboardTileStyle.Horizontal, DashboardTileStyle.Vertical })
		{
			var tile = new DashboardTileView(style) { Model = new DashboardItemModel { Name = "Handbook", TileType = "Resource" } };
			Show(new ContentPage { Content = tile });
			// The model changes from a Resource tile to a Course tile. The sizes asserted are the
			// Course tile's own, for both styles.
			tile.Model = new DashboardItemModel { Name = "Fair Housing Basics", TileType = "Course" };

			Assert.Equal(21, Find<Label>(tile).Single(label => label.Text == "Fair Housing Basics").FontSize);
			if (style == DashboardTileStyle.Horizontal)
				Assert.Equal(25, Find<IconImage>(tile).Single(icon => icon.Icon == IconSet.fas_Chevron_Right).IconSize);
		}
	}

	[Fact]
	public void The_level_meter_draws_the_bars_that_fit_its_width()
	{
		Show(new ContentPage());
		var bars = new List<float>();
		// Every ICanvas call reaches Canvas.Invoke. The cast through object gives access to the
		// proxy's field.
		var canvas = DispatchProxy.Create<ICanvas, Canvas>();
		((Canvas)(object)canvas).FilledRectangleAt = bars.Add;

		// 30 bars take 30 × 5 + 29 × 8 = 382 points, and a 31st would need 395, which is more than
		// 390.
		new AmplitudeVisualizer().Draw(canvas, new RectF(0, 0, 390, 80));

		// 390 points hold 30 bars of 5 with 8 between
		Assert.Equal(30, bars.Count);
		Assert.All(bars, x => Assert.InRange(x, 0, 390));
	}

	/// <summary>A canvas that notes where each rectangle is filled.</summary>
	public class Canvas : DispatchProxy
	{
		public Action<float> FilledRectangleAt = _ => { };

		protected override object Invoke(MethodInfo method, object[] args)
		{
			// Only the four-argument FillRectangle is recorded, by its x. Every other call is
			// ignored and returns null.
			if (method.Name == nameof(ICanvas.FillRectangle) && args.Length == 4) FilledRectangleAt((float)args[0]);
			return null;
		}
	}

	[Fact]
	public async Task An_events_survey_is_offered_once_the_event_has_ended_in_its_own_time_zone()
	{
		const string zone = "Pacific/Kiritimati";
		// The end time is 30 minutes in the past on that zone's clock, which is many hours ahead
		// of UTC. In most local zones, reading that time as local would put the end in the future.
		var ended = TimeZoneInfo.ConvertTime(DateTime.UtcNow, TimeZoneInfo.FindSystemTimeZoneById(zone)).AddMinutes(-30);
		var view = new EventDetailsView { EventDetails = new EventDetails { Title = "Kickoff", SurveyId = 9, AttendanceRequired = true, EndDate = ended.ToString("yyyy-MM-ddTHH:mm:ss"), TimeZone = zone } };
		Show(new ContentPage { Content = view });
		var offered = new TaskCompletionSource<string[]>();
		var ask = Screen.Ask;
		// Captures the choices the view offers. Returning null means nothing is chosen. The
		// original Ask is restored in finally.
		Screen.Ask = (question, initial, choices) => { offered.TrySetResult(choices); return Task.FromResult<string>(null); };
		try
		{
			Tap(view.KebabMenuContainer);

			Assert.Contains(LanguageService.Instance["Take Survey"], await offered.Task.WaitAsync(TimeSpan.FromSeconds(10)));
		}
		finally { Screen.Ask = ask; }
	}

	[Fact]
	public void The_pdf_viewer_hands_its_viewer_the_whole_address_of_the_document()
	{
		const string pdf = "https://demo.yardiaspire.com/files/report.pdf?version=2&lang=en";
		var page = PageFactory.PDFViewerPage(pdf);
		Show(page);

		var source = Find<HybridWebView>(page).Single().Source.ToString();
		// The document's own query holds ? and &. Reading the url parameter back whole shows the
		// address was passed without being cut off at its first &.
		Assert.Equal(pdf, HttpUtility.ParseQueryString(source.Split('?', 2)[1])["url"]);
	}
}
