// Stand-in for Microsoft.Maui.Devices.DeviceDisplay, DisplayInfo, DisplayOrientation and
// DisplayInfoChangedEventArgs (MAUI Essentials): the phone's one screen, held upright; a Host may turn it.
namespace Microsoft.Maui.Devices;

/// <summary>
/// Unlike MAUI, the display begins as 1080 by 2400, density 2.75, portrait, not the device's, and
/// setting MainDisplayInfo raises MainDisplayInfoChanged when it differs.
/// </summary>
public enum DisplayOrientation { Unknown, Portrait, Landscape }

public readonly record struct DisplayInfo(double Width, double Height, double Density, DisplayOrientation Orientation);

public class DisplayInfoChangedEventArgs(DisplayInfo displayInfo) : EventArgs
{
    public DisplayInfo DisplayInfo { get; } = displayInfo;
}

public interface IDeviceDisplay
{
    DisplayInfo MainDisplayInfo { get; set; }
    event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged;
}

public static class DeviceDisplay
{
    public static IDeviceDisplay Current { get; } = new PhoneDisplay();

    public static event EventHandler<DisplayInfoChangedEventArgs> MainDisplayInfoChanged
    {
        add => Current.MainDisplayInfoChanged += value;
        remove => Current.MainDisplayInfoChanged -= value;
    }

    sealed class PhoneDisplay : IDeviceDisplay
    {
        DisplayInfo _info = new(1080, 2400, 2.75, DisplayOrientation.Portrait);

        public DisplayInfo MainDisplayInfo
        {
            get => _info;
            set
            {
                if (_info == value) return;
                _info = value;
                MainDisplayInfoChanged?.Invoke(this, new DisplayInfoChangedEventArgs(value));
            }
        }

        public event EventHandler<DisplayInfoChangedEventArgs>? MainDisplayInfoChanged;
    }
}
