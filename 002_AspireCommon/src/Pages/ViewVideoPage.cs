using Aspire.Common.Components;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Devices;

namespace Aspire.Common.Pages;

/// <summary>
/// Page that allows users to view video media
/// </summary>
public class ViewVideoPage : BasePage
{
    //Local Layouts
    private readonly Grid _ContentLayout;

    //Local Components
    private readonly CommonButton _BackButton;
    private readonly MediaElement _VideoViewer;

    /// <summary>
    /// Creates a streaming video media page
    /// </summary>
    public ViewVideoPage(IStatusIndicatorManager statusIndicator, IAnnouncementService announcementService, string videoUrl) : base(statusIndicator, announcementService, true)
    {
        //Initialize Layouts
        _ContentLayout = new Grid();

        //Initialize Components
        _BackButton = new CommonButton() { Icon = IconSet.fas_Chevron_Left, ForegroundColor = ColorUtils.AppColor("TextColor"), BackgroundColor = ColorUtils.AppColor("CardColor"), ButtonType = CommonButtonType.Elevated, Margin = 12, ZIndex = 1 };
        _VideoViewer = new MediaElement() { ZIndex = 0 };

        //Attach Components
        HideNavBar(true, true);
        // Set after the layout and components exist.
        _VideoViewer.Source = videoUrl; //once everything else is instantiated
        // Added first with ZIndex 0, so the back button draws on top of the video.
        _ContentLayout.Add(_VideoViewer); //send to back
        _ContentLayout.Add(_BackButton.Top().Start());
        Page.Content = _ContentLayout;

        //Attach Events
        _BackButton.Clicked += Back;
    }

    /// <summary>
    /// Unhooks the back button when the page is collected.
    /// </summary>
    ~ViewVideoPage()
    {
        //Detach Events
        _BackButton.Clicked -= Back;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Subscribed only while the page is visible, and removed again in OnDisappearing.
        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInfoChange;
        // Orientation may have changed while the page was hidden, so the button is checked again
        // on return.
        CheckBackButton();
    }

    protected override void OnDisappearing()
    {
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChange;
        base.OnDisappearing();
    }

    //EVENT: Back button pressed
    private void Back(object? sender, EventArgs e)
    {
        Navigation.PopAsync();
    }

    private void DisplayInfoChange(object? sender, DisplayInfoChangedEventArgs e)
    {
        CheckBackButton();
    }

    //Checks to see if the back button should be visible
    private void CheckBackButton()
    {
        DisplayInfo mainDisplayInfo = DeviceDisplay.Current.MainDisplayInfo;
        DisplayOrientation orientation = mainDisplayInfo.Orientation;

        // The button fades in for portrait and out for landscape. Any other orientation leaves it
        // as it was.
        if(orientation == DisplayOrientation.Portrait)
        {
            _BackButton.FadeTo(1, 125);
        }
        else if (orientation == DisplayOrientation.Landscape)
        {
            _BackButton.FadeTo(0, 125);
        }
    }
}
