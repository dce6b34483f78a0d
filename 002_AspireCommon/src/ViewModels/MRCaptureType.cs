/*
 * Capture kind for MR media: photo, video, or Unknown.
 */
namespace Aspire.Common.ViewModels
{
    public enum MRCaptureType
    {
        Photo,
        Video,
        Unknown
    }
}
