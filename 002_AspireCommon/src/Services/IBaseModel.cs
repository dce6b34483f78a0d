/*
 * Any model that exposes a settable integer DecRosterID.
 */
namespace Aspire.Common.Services
{
    public interface IBaseModel
    {
        public int DecRosterID { get; set; }
    }
}
