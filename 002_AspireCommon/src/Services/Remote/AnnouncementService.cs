/*
 * Calls the announcements API through MobileRequest to fetch announcements for a modal and to mark
 * one as read. Query values are sent as strings. A null announcement result is turned into an
 * empty list, so callers can iterate without a null check.
 */
using Aspire.Common.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public class AnnouncementService : IAnnouncementService
    {
        public async Task<List<Announcement>> GetAnnouncementForModal(int popupOnly = 0, int pkAnnounceID = 0)
        {
            // The defaults of 0 are sent as "0" for both filters. How the server reads them is set
            // by the API.
            var additionalParams = new Dictionary<string, string>() { { "PopUpOnly", $"{popupOnly}" }, { "AnnounceID", $"{pkAnnounceID}" } };
            List<Announcement> arrData = await MobileRequest.GetRequest<List<Announcement>>(endpoint: "api/Announce/GetAnnouncementForModal", parameters: additionalParams);

            if(arrData == null)
            {
                arrData = new List<Announcement>();
            }
            return arrData;
        }

        public async Task<bool> MarkAnnouncementAsRead(int pkAnnouceID, int type=0)
        {
            // The announcement id is sent under the name "lastID", together with the type.
            var additionalParams = new Dictionary<string, string>() { { "type", $"{type}" }, { "lastID", $"{pkAnnouceID}" } };
            return await MobileRequest.GetRequest<bool>(endpoint: "api/Announce/MarkAnnouncementAsRead", parameters: additionalParams);
        }
    }
}
