/*
 * Pairs a profile content type with an untyped model object for it.
 */
namespace Aspire.Common.Models
{
    public class ProfileContent
    {
        public ProfileContentType ContentType { get; set; }
        public object? ContentModel { get; set; }
    }
}
