/*
 * Represents a navigation menu entry that binds through INotifyPropertyChanged. Every property has
 * a private backing field, and its setter stores the value and then raises PropertyChanged with
 * that property's name. Entries can sit in the bottom navigation, in a "more" menu or in both,
 * since the two flags are independent. An entry can nest child entries, which gives a tree of menu
 * items.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Aspire.Common.Models;

public class MenuItemModel : INotifyPropertyChanged
{
    // Basic properties
    private string _Name = string.Empty;
    public string Name
    {
        get => _Name;
        set
        {
            // The setter does not compare values, so assigning the current value still raises
            // PropertyChanged. Every setter in this class works the same way.
            _Name = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Name)));
        }
    }

    /// <summary>
    /// New items start with the question icon until an icon is assigned.
    /// </summary>
    private IconSet _Icon = IconSet.fasl_Question;
    public IconSet Icon
    {
        get => _Icon;
        set
        {
            _Icon = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Icon)));
        }
    }

    private string _Route = string.Empty;
    public string Route
    {
        get => _Route;
        set
        {
            _Route = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Route)));
        }
    }

    // Navigation related properties
    private bool _InMoreMenu = false;
    public bool InMoreMenu
    {
        get => _InMoreMenu;
        set
        {
            _InMoreMenu = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InMoreMenu)));
        }
    }

    private bool _InBottomNav = false;
    public bool InBottomNav
    {
        get => _InBottomNav;
        set
        {
            _InBottomNav = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(InBottomNav)));
        }
    }

    private bool _IsSelected = false;
    public bool IsSelected
    {
        get => _IsSelected;
        set
        {
            _IsSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }

    /// <summary>
    /// A count shown with a bottom navigation entry. Any int is accepted, including negative
    /// values.
    /// </summary>
    private int _BottomNavTotal = 0;
    public int BottomNavTotal
    {
        get => _BottomNavTotal;
        set
        {
            _BottomNavTotal = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(BottomNavTotal)));
        }
    }

    /// <summary>
    /// NavigationType starts as Unset until code assigns a type.
    /// </summary>
    private MenuItemNavType _NavigationType = MenuItemNavType.Unset;
    public MenuItemNavType NavigationType
    {
        get => _NavigationType;
        set
        {
            _NavigationType = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(NavigationType)));
        }
    }

    // Navigation and child properties
    private List<MenuItemModel> _Children = new();
    /// <summary>
    /// Notifications fire only when the whole list is replaced. Calling Add or Remove on the
    /// existing List does not raise PropertyChanged.
    /// </summary>
    public List<MenuItemModel> Children
    {
        get => _Children;
        set
        {
            _Children = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Children)));
        }
    }

    /// <summary>
    /// Null until a subscriber attaches. The setters use ?.Invoke, so they do nothing when there
    /// are no listeners.
    /// </summary>
    public event PropertyChangedEventHandler? PropertyChanged;
}
