/*
 * Event data carrying the menu item model that a flyout or tab bar asks to navigate to.
 */
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Maui.Markup;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;

namespace Aspire.Common.Components
{

    public class MenuItemEventArgs : EventArgs
    {
        public MenuItemModel NavTo { set; get; }
    }
}
