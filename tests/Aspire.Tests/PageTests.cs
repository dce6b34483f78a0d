// The joins the half-written pages rest on: the handshake page's entry and submit reach its view model and
// the server, the landing page's tab bar reaches its menu routing, and BasePage lays out its nav bar.
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Pages;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Microsoft.Maui.Controls;
using Xunit;

namespace Aspire.Tests;

public class PageTests
{
    [Fact]
    public async Task HandshakeEntryAndSubmitFindTheCompanyAndGoOnToSignIn()
    {
        // Starts the shared server once. The domain is cleared so that the later assertion shows
        // the handshake set it, rather than a value left by an earlier test in the same process.
        await ServerFixture.Start();
        SessionService.CurrentClientDomain = "";
        var page = PageFactory.Handshake();
        var navigation = new NavigationPage(page);
        // Find walks the page's tree, so Single fails the test if the handshake page holds no
        // entry or more than one.
        var entry = Find<StyledEntry>(page).Single();
        // The button is chosen by its text in the current language, because the page may hold
        // several CommonButtons.
        var submit = Find<CommonButton>(page).Single(button => button.Text == LanguageService.Instance["Submit"]);

        entry.Text = ServerFixture.Company;
        // Fires every tap recognizer on the button, the same path a person's tap takes into the
        // page's handler.
        Click(submit);

        // The company check goes to the server and back before the push, so the test polls for up
        // to about ten seconds (200 × 50 ms) for LoginPage to become the current page.
        await Until(() => navigation.CurrentPage is LoginPage);
        // The same button object now reads Next, so the page relabels its submit button instead of
        // replacing it.
        Assert.Equal(LanguageService.Instance["Next"], submit.Text);
        // The typed company "demo" comes back as the full host, and the course id the server
        // returned is stored for later requests.
        Assert.Equal(ServerFixture.Host, SessionService.CurrentClientDomain);
        Assert.True(SessionService.PKCourseID > 0);
    }

    [Fact]
    public void LandingPageTabChoiceReachesMenuRouting()
    {
        var landing = PageFactory.Landing();
        var dashboard = new MenuItemModel { Name = "Dashboard", Route = "Dashboard", NavigationType = MenuItemNavType.InPlace, InBottomNav = true };
        var profile = new MenuItemModel { Name = "Profile", Route = "Profile", NavigationType = MenuItemNavType.InPlace, InBottomNav = true };
        landing.MenuItems.Add(dashboard);
        landing.MenuItems.Add(profile);
        // SetupMenus runs after both items are added, so the tab bar is built from the complete
        // list. The handler is attached afterwards, so setup alone cannot set reached.
        landing.SetupMenus();
        MenuItemModel? reached = null;
        landing.NavigateFromMenuItem += (_, e) => reached = e.NavTo;

        // The tab is looked up by its route and nav type, not by its position in the list.
        landing.GoToTabFor("Profile", MenuItemNavType.InPlace);

        Assert.Same(profile, reached);
        // Choosing Profile leaves Dashboard unselected, so at most one tab shows as chosen.
        Assert.False(dashboard.IsSelected);
    }

    [Fact]
    public void BasePageShowsItsNavBarAboveThePageAndHidesItOnRequest()
    {
        var page = PageFactory.Settings();

        Assert.Same(page.PageLayout, page.Content);
        Assert.Contains(page.NavBar, page.PageLayout.Children);
        // Row 0 belongs to the nav bar, so the page's content sits in row 1 below it.
        Assert.Equal(1, Grid.GetRow(page.Page));
        Assert.NotNull(page.Page.Content);
        Assert.Equal(LanguageService.Instance["Settings"], page.PageTitle.Text);

        // With animated set to false the opacity changes at once, so it can be asserted with no
        // wait.
        page.HideNavBar(animated: false);
        Assert.Equal(0, page.NavBar.Opacity);
        // When the bar is hidden, the page moves up to row 0 and spans both rows, taking over the
        // bar's space.
        Assert.Equal((0, 2), (Grid.GetRow(page.Page), Grid.GetRowSpan(page.Page)));

        page.ShowNavBar();
        Assert.Equal(1, page.NavBar.Opacity);
        Assert.Equal((1, 1), (Grid.GetRow(page.Page), Grid.GetRowSpan(page.Page)));
    }

    /// <summary>
    /// Depth-first walk that yields the root first when it matches, so a matching container and its
    /// matching descendants are all returned. Children come from a Layout's list or from the single
    /// Content of the listed container types. Any other element is a leaf, and null contents are
    /// skipped, so an empty ScrollView ends the walk there.
    /// </summary>
    static IEnumerable<T> Find<T>(object root)
    {
        if (root is T found) yield return found;
        var children = root switch
        {
            Layout layout => layout.Children.Cast<object>(),
            ContentPage page => [page.Content],
            ContentView view => [view.Content],
            Border border => [border.Content],
            ScrollView scroll => [scroll.Content],
            _ => [],
        };
        foreach (var child in children.Where(child => child != null))
            foreach (var descendant in Find<T>(child))
                yield return descendant;
    }

    static void Click(View view)
    {
        // Sends Tapped to every tap recognizer on the view. A view with no recognizer does nothing
        // and raises no error.
        foreach (var tap in view.GestureRecognizers.OfType<TapGestureRecognizer>()) tap.SendTapped(view);
    }

    internal static async Task Until(Func<bool> condition)
    {
        // Checks up to 200 times, 50 ms apart. The condition is read once more inside the
        // assertion, so a timeout fails the test instead of passing silently.
        for (int i = 0; i < 200 && !condition(); i++) await Task.Delay(50);
        Assert.True(condition());
    }
}
