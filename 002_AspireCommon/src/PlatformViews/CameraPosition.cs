/*
 * Picks the front or rear camera, and the default value 0 is FrontFacing.
 */
namespace Aspire.Common.PlatformViews
{
    public enum CameraPosition
    {
        FrontFacing,
        RearFacing
    }
}
