/*
 * Remote calls that load app styles, menu items and dashboard components, and that validate a
 * magic link string into a login response.
 */
using Aspire.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface IDashboardService
    {
        Task<AppCustomization> GetStyles();
        Task<List<MenuItemModel>> GetMenuItems();
        Task<List<DashboardComponentModel>> GetDashboard();
        Task<LoginPMUserResponse> ValidateMagicLink(string magicLink);
    }
}
