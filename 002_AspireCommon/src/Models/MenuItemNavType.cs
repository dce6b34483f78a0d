
/*
 * Navigation modes are numbered 0 (InPlace) to 9 (None) and Unset is -1, so a default value reads
 * as InPlace rather than Unset.
 */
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
        AngularAdminItem,
        Url,
        None,
        Unset = -1
    }
}
