/*
 * Defines plain data shapes for roles, their databases and a menu tree, with no behavior. Strings
 * default to empty and arrays to empty arrays, so a new instance has no null members until one is
 * assigned. A Role lists its databases, each with a name and two domains, and Menu holds top-level
 * Menu1 items that nest through Children.
 */
using System;

namespace Aspire.Common.Models;

public class Voyagerdatabas
{
    public string IISDomain { get; set; } = string.Empty;
    public string K8SDomain { get; set; } = string.Empty;
}

public class Role
{
    public int Id { get; set; }   // Id
    public int RoleType { get; set; }
    public int CompanyId { get; set; }
    public string Name { get; set; } = string.Empty;
    public Database[] Databases { get; set; } = Array.Empty<Database>();
    public string ProductName { get; set; } = string.Empty;
}

public class Database
{
    public string Name { get; set; } = string.Empty;
    public string IISDomain { get; set; } = string.Empty;
    public string K8SDomain { get; set; } = string.Empty;
}

public class Menu
{
    public Menu1[] menus { get; set; } = Array.Empty<Menu1>();
    public string name { get; set; } = string.Empty;
    public string logourl { get; set; } = string.Empty;
}

public class Menu1
{
    public int MenuID { get; set; }
    public int MenuItemId { get; set; }
    public string Text { get; set; } = string.Empty;
    public int ParentID { get; set; }
    public int Order { get; set; }
    public int IsDefault { get; set; }
    public string Route { get; set; } = string.Empty;
    public bool HasPageURL { get; set; }
    public bool OpenInNewWin { get; set; }
    public bool OpenInIframe { get; set; }
    /// <summary>
    /// Children makes Menu1 recursive, so a menu is a tree of any depth; leaf items keep the
    /// empty-array default.
    /// </summary>
    public Menu1[] Children { get; set; } = Array.Empty<Menu1>();
    public int newMenuItemId { get; set; }
    public int newParentID { get; set; }
    public string PageURL { get; set; } = string.Empty;
    public bool IsMegaMenu { get; set; }
    public bool IsShowSearchMegaMenu { get; set; }
    public string Product { get; set; } = string.Empty;
}
