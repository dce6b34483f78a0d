/*
 * Event details mode: registering, only viewing, or Unknown.
 */
namespace Aspire.Common.Views
{
    public enum EventDetailsType
    {
        Register,
        Viewing,
        Unknown
    }
}
