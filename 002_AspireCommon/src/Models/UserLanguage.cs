/*
 * Describes a language by numeric Id (default -1), culture code and description.
 */
namespace Aspire.Common.Models
{
    public class UserLanguage
    {
        public double Id { get; set; } = -1;
        public string CultureCode { get; set; } = string.Empty;
        public string Description { get; set; } = string.Empty;
    }
}
