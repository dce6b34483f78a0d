/*
 * Loads the app's styles, dashboard components and menu from the server, substituting empty
 * objects when a call returns null. GetMenuItems then edits the fetched menu. It selects the first
 * bottom-nav item and appends a fixed extra entry for a few roster ids. For a "superadmin" role,
 * it prepends an Admin header built recursively from SessionService.AngularRoles.
 * ValidateMagicLink sends a link value to the server and returns the login response.
 */
using Aspire.Common.Models;

namespace Aspire.Common.Services.Remote;

public class DashboardService : IDashboardService
{
    public async Task<AppCustomization> GetStyles()
    {
        // Styles are requested per course, using the current session's PKCourseID as the "cid"
        // query value.
        var values = new Dictionary<string, string>
        {
            { "cid", SessionService.PKCourseID.ToString() }
        };

        var response = await MobileRequest.GetRequest<AppCustomization>(APIEndpoint.GetStyles, values, false);

        if (response == null)
            response = new AppCustomization();

        return response;
    }

    public async Task<List<DashboardComponentModel>> GetDashboard()
    {
        var response = await MobileRequest.GetRequest<List<DashboardComponentModel>>(APIEndpoint.GetDashboard, new Dictionary<string, string>(), true);

        if (response == null)
            response = new List<DashboardComponentModel>();

        return response;
    }

    public async Task<List<MenuItemModel>> GetMenuItems()
    {
        var response = await MobileRequest.GetRequest<List<MenuItemModel>>(APIEndpoint.GetMenus, new Dictionary<string, string>(), true);

        if (response == null)
            response = new List<MenuItemModel>();

        // Only one item ends up selected. Given items A (not bottom nav), B (bottom nav) and C
        // (bottom nav), the loop clears every flag and then sets only B.
        var hasBeenSelected = false;
        foreach (var menuItem in response)
        {
            menuItem.IsSelected = false;
            if (!hasBeenSelected && menuItem.InBottomNav)
            {
                menuItem.IsSelected = true;
                hasBeenSelected = true;
            }
        }

        // The Video Coaching entry is appended to the end of the list only when RosterID equals
        // one of these five literal values.
        if (SessionService.RosterID == 1509616 ||
            SessionService.RosterID == 24655 ||
            SessionService.RosterID == 1509489 ||
            SessionService.RosterID == 67487 ||
            SessionService.RosterID == 1509642)
        {
            response.Add(new MenuItemModel()
            {
                InBottomNav = false,
                InMoreMenu = true,
                Name = LanguageService.Instance["Video Coaching"],
                Icon = IconSet.fas_Video,
                Route = @"Video Coaching",
                NavigationType = MenuItemNavType.Push
            });
        }

        var myrole = SessionService.AngularRoles;
        // The role-name comparison ignores case, so "SuperAdmin" also matches. The Menu and menus
        // checks stop the loop below from running on an absent or empty menu.
        if (myrole != null
            && !string.IsNullOrEmpty(myrole.RoleName)
            && myrole.RoleName.ToLower() == @"superadmin"
            && myrole.Menu != null
            && myrole.Menu.menus.Length > 0)
        {
            var adminMenus = new List<MenuItemModel>();

            for (var i = 0; i < myrole.Menu.menus.Length; i++)
            {
                var mnu = myrole.Menu.menus[i];

                var parent = new MenuItemModel()
                {
                    Name = mnu.Text,
                    Route = mnu.Route,
                    InMoreMenu = true,
                    InBottomNav = false,
                    IsSelected = false,
                    BottomNavTotal = 0,
                    NavigationType = string.IsNullOrEmpty(mnu.Route) ? MenuItemNavType.None : MenuItemNavType.AngularAdminItem
                };

                ConstructMenuChildrenTree(parent, mnu);

                // A top-level entry is kept only if it can lead somewhere, either through its own
                // route or through at least one surviving child. Any entry whose text is
                // "globaladmin", in any case, is dropped.
                var isValid = parent.Children.Count > 0 || !string.IsNullOrEmpty(parent.Route);
                var isNotGlobalAdmin = mnu.Text.ToLower() != @"globaladmin";
                if (isValid && isNotGlobalAdmin)
                {
                    adminMenus.Add(parent);
                }
            }

            if (adminMenus.Count > 0)
            {
                // Inserting at index 0 places the Admin header before every server item, including
                // the one selected above.
                response.Insert(0, new MenuItemModel()
                {
                    Name = LanguageService.Instance["Admin"],
                    Icon = IconSet.fas_User_Tie,
                    Route = string.Empty,
                    InMoreMenu = true,
                    InBottomNav = false,
                    IsSelected = false,
                    BottomNavTotal = 0,
                    NavigationType = MenuItemNavType.AngularAdminHeader,
                    Children = adminMenus,
                });
            }
        }

        return response;
    }

    /// <summary>
    /// Converts a menu node's children into MenuItemModel children, recursing depth first and
    /// applying the same keep rules as the top level. A node with null or zero children returns
    /// early, which leaves parent.Children untouched.
    /// </summary>
    private void ConstructMenuChildrenTree(MenuItemModel parent, Menu1 menu)
    {
        if (menu.Children == null || (menu.Children != null && menu.Children.Length == 0))
            return;

        var children = new List<MenuItemModel>();

        for (var i = 0; i < menu.Children.Length; i++)
        {
            var item = menu.Children[i];
            // Items with a route are kept as links, and items with neither a route nor a PageURL
            // are kept as headers. An item with a PageURL but no route is skipped. For example,
            // Route "x" gives an item, Route "" with PageURL "" gives a header, and Route "" with
            // PageURL "p" gives nothing.
            if (!string.IsNullOrEmpty(item.Route) ||
                string.IsNullOrEmpty(item.Route) && string.IsNullOrEmpty(item.PageURL))
            {
                var isHeader = string.IsNullOrEmpty(item.Route) && string.IsNullOrEmpty(item.PageURL);

                var menuItem = new MenuItemModel()
                {
                    Name = item.Text,
                    Route = item.Route,
                    InMoreMenu = true,
                    InBottomNav = false,
                    IsSelected = false,
                    BottomNavTotal = 0,
                    NavigationType = isHeader ? MenuItemNavType.AngularAdminHeader : MenuItemNavType.AngularAdminItem
                };

                ConstructMenuChildrenTree(menuItem, item);

                // A header without a route survives only if at least one of its own children
                // survived, so empty header branches are pruned bottom-up.
                var isValid = menuItem.Children.Count > 0 || !string.IsNullOrEmpty(menuItem.Route);
                var isNotGlobalAdmin = item.Text.ToLower() != @"globaladmin";
                if (isValid && isNotGlobalAdmin)
                {
                    children.Add(menuItem);
                }
            }
        }

        parent.Children = children;
    }

    public async Task<LoginPMUserResponse> ValidateMagicLink(string magicLink)
    {
        var values = new Dictionary<string, string>
        {
            { "ocl", magicLink }
        };

        // A null server answer becomes an empty LoginPMUserResponse, so callers always get an
        // object back.
        var response = await MobileRequest.GetRequest<LoginPMUserResponse>(APIEndpoint.ValidateMagicLink, values, false);

        if (response == null)
            response = new LoginPMUserResponse();

        return response;
    }
}
