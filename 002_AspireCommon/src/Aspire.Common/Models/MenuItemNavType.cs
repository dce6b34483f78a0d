using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;

namespace Aspire.Common.Models
{
    public enum MenuItemNavType
    {
        InPlace = 0,
        Push,
        AngularHeader,
        PushAngular,
        InPlaceAngular,
        AngularAdminHeader,
        InPlaceNETPage,
        Unset = -1
    }
}
