// Stand-in for Microsoft.Maui.Devices.DeviceInfo and DevicePlatform (MAUI Essentials): the phone is an Android one.
namespace Microsoft.Maui.Devices;

/// <summary>
/// Platform is always Android here, unlike MAUI, which reports the running system.
/// </summary>
public readonly record struct DevicePlatform(string Name)
{
    public static DevicePlatform Android { get; } = new("Android");
    public static DevicePlatform iOS { get; } = new("iOS");

    public override string ToString() => Name;
}

public interface IDeviceInfo
{
    DevicePlatform Platform { get; }
}

public static class DeviceInfo
{
    public static IDeviceInfo Current { get; } = new AndroidDeviceInfo();

    public static DevicePlatform Platform => Current.Platform;

    sealed class AndroidDeviceInfo : IDeviceInfo
    {
        public DevicePlatform Platform => DevicePlatform.Android;
    }
}
