/*
 * Carries a notification's text fields, its type and type ID, extra data as a string, and an
 * optional saved-on time.
 */
namespace Aspire.Common.Models
{
    public class RemoteNotification
    {
        public string Title { get; set; } = string.Empty;
        public string Subtitle { get; set; } = string.Empty;
        public string Body { get; set; } = string.Empty;
        public string Badge { get; set; } = string.Empty;
        public string Type { get; set; } = string.Empty;
        public string TypeID { get; set; } = string.Empty;
        public string JSONStringExtraData { get; set; } = string.Empty;
        public System.DateTime? SavedOn { get; set; }
    }
}
