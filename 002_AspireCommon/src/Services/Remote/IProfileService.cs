/*
 * Reads and saves the user profile as a full or basic user, and handles preferences saved as a
 * language id and an int dark-mode flag. It also loads the Angular profile and roles.
 */
using Aspire.Common.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface IProfileService
    {
        Task<AspireUser> GetUser();
        Task<AspireUserBasic> GetUserBasic();
        Task<bool> SaveUser(AspireUser user);
        Task<bool> SaveUserPreferences(double languageId, int isDarkModeOn);
        Task<AspireUserPreferences> GetUserPreferences();
        Task<AngularProfile> GetAngularProfile();
        Task<List<AngularRole>> GetAngularRoles();
    }
}
