/*
 * Reads and saves the signed-in user's details, basic details, preferences, profile and roles
 * through MobileRequest. Every getter replaces a null reply with a new default object or an empty
 * list, so callers never see null. Endpoints that wrap one user in a list are reduced to their
 * first element.
 */
using Aspire.Common.Models;
using Aspire.Common.Utilities;

namespace Aspire.Common.Services.Remote
{
    public class ProfileService : IProfileService
    {
        public async Task<AspireUser> GetUser()
        {
            var json = await MobileRequest.GetRequest<List<AspireUser>>("api/mytraining/user/details", new Dictionary<string, string>());
            if (json is not null && json.Count >= 1)
            {
                return json[0];
            }
            else
            {
                return new AspireUser();
            }
        }


        public async Task<AspireUserBasic> GetUserBasic()
        {
            var json = await MobileRequest.GetRequest<List<AspireUserBasic>>("api/mytraining/user/GetUserBasicDetail", new Dictionary<string, string>());
            // Fallback with empty strings and zero points, returned when the list is null or
            // empty.
            var userBasic = new AspireUserBasic() { FirstName = "", LastName = "", profileImgUrl = "", intTotalPoint = 0 };
            if (json is not null && json.Count >= 1)
            {
                userBasic = json[0];
            }

            return userBasic;
        }

        public async Task<bool> SaveUser(AspireUser? user)
        {
            // Deserializing to object accepts any JSON shape, so true means the status passed
            // HandleResult and the body parsed to a non-null value. An empty body also counts as
            // success because it is read as "{ }".
            var json = await MobileRequest.PostRequest<object>("api/mytraining/user/details", user);
            if (json is not null)
            {
                return true;
            }
            else
            {// failed to save
                return false;
            }
        }

        public async Task<AspireUserPreferences> GetUserPreferences()
        {
            var json = await MobileRequest.GetRequest<AspireUserPreferences>("api/mytraining/user/preferences", new Dictionary<string, string>());
            json ??= new AspireUserPreferences();
            return json;
        }

        public async Task<bool> SaveUserPreferences(double languageId, int isDarkModeOn)
        {
            // Sent as {"isDarkModeOn":…,"languageId":…}, named after the variables. The reply must
            // parse as a JSON boolean; anything else, a rejected status or an exception gives
            // false.
            var body = new { isDarkModeOn, languageId };
            return await MobileRequest.PostRequest<bool>("api/mytraining/user/savepreferences", body);
        }

        public async Task<AngularProfile> GetAngularProfile()
        {
            var profile = await MobileRequest.GetRequest<AngularProfile>("api/userprofile", new Dictionary<string, string>());
            profile ??= new AngularProfile();
            return profile;
        }

        public async Task<List<AngularRole>> GetAngularRoles()
        {
            var roles = await MobileRequest.GetRequest<List<AngularRole>>("api/roles", new Dictionary<string, string>());
            roles ??= [];
            return roles;
        }
    }
}
