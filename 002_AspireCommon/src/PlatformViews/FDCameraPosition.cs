/*
 * Camera choice where the zero default is Unset, which is kept distinct from Off.
 */
namespace Aspire.Common.PlatformViews
{
    public enum FDCameraPosition
    {
        Unset = 0,
        Front,
        Rear,
        Off
    }
}
