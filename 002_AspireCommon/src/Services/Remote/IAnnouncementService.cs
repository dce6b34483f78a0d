/*
 * Fetches announcements for a modal and marks one as read, with popupOnly, pkAnnounceID and type
 * all defaulting to 0.
 */
using Aspire.Common.Models;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace Aspire.Common.Services.Remote
{
    public interface IAnnouncementService
    {
        Task<List<Announcement>> GetAnnouncementForModal(int popupOnly = 0, int pkAnnounceID = 0);
        Task<bool> MarkAnnouncementAsRead(int pkAnnouceID, int type = 0);
    }
}
