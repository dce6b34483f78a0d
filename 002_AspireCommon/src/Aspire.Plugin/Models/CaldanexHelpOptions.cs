namespace Aspire.Plugin.Models
{
    /// <summary>What the contextual help is opened with: the help page (ContextKeyword) and who asks for it.</summary>
    public class CaldanexHelpOptions
    {
        public string ContextKeyword { get; set; } = string.Empty;
        public string Token { get; set; } = string.Empty;
        public string ClientPin { get; set; } = string.Empty;
        public string SelectorCheckResult { get; set; } = string.Empty;
    }
}
