/*
 * Shows a bottom-sheet popup with a title and subtitle header, a close icon and a scrolling body
 * for long text. The content grid's height is set to 80 percent of the screen height at
 * construction. It is set again whenever the display changes while the page is shown. Tapping the
 * close icon plays a short press animation and then pops the modal.
 */
using Aspire.Common.Components;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Devices;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

/// <summary>
/// Page that allows for VERY long (maybe 600+ characters) to be seen.
/// </summary>
public class ViewLongTextPopupPage : PopupPage
{
    //Local Components
    private readonly IconImage _Close;
    private readonly Label _Title;

    //Local Layout
    private readonly Grid _ContentLayout;

    public ViewLongTextPopupPage(string title, string subtitle, string longText)
    {
        //Initialize the local components
        _Close = new IconImage() { Icon = IconSet.fas_Xmark, IconSize = 32, IconColor = ColorUtils.AppColor("TextColor") };
        _Title = new() { VerticalOptions = LayoutOptions.Center, HorizontalTextAlignment = TextAlignment.Center };

        //Initialize the layout
        _ContentLayout = new Grid() { RowDefinitions = Rows.Define(Auto, Star), RowSpacing = 8 };
        _ContentLayout.Padding = new(4, 4, 4, 24); //L-T-R-B

        //Set text
        _Title.FormattedText = new FormattedString()
        {
            Spans =
            {
                new Span() { Text = $"{title}", FontFamily = "MuliSemiBold", FontSize = 18 },
                new Span() { Text = $"\n" },
                new Span() { Text = $"{subtitle}", FontFamily = "MuliRegular", FontSize = 14 }
            }
        };

        //Attach Layouts
        _ContentLayout.Add(_Title.Row(0));
        // The close icon shares row 0 with the centered title and is aligned to the end, so it
        // sits over the header instead of taking its own column.
        _ContentLayout.Add(_Close.End().CenterVertical().Row(0));

        // The ScrollView sits in the Star row, so it takes whatever height the fixed-height grid
        // leaves below the header and scrolls any text that does not fit.
        _ContentLayout.Add
        (
            new ScrollView()
            {
                Orientation = ScrollOrientation.Vertical,
                
                Content = new Grid()
                {
                    Children =
                    {
                        new Label()
                        {
                            Text = longText,
                            HorizontalTextAlignment = TextAlignment.Center,
                            LineBreakMode = LineBreakMode.WordWrap
                        }
                    }
                }
            }
            .Row(1)
        );

        //Attach gestures
        _Close.TapGesture
        (
            async () =>
            {
                // The icon shrinks to 95 percent and back over 70 ms each step. Both steps are
                // awaited, so the popup closes only after the roughly 140 ms animation ends.
                await _Close.ScaleTo(.95, 70);
                await _Close.ScaleTo(1, 70);
                await Navigation.PopModalAsync();
            }
        );

        //Finilize
        PopupStyle = PopupStyle.BottomSheet;
        PopupContent = _ContentLayout;
        DetermineContentHeight();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        // The handler is added here and removed in OnDisappearing, so the app-wide display event
        // only resizes the popup while it is on screen.
        DeviceDisplay.Current.MainDisplayInfoChanged += DisplayChanged;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayChanged;
    }

    //EVENT: Display has changed (e.g. rotation)
    private void DisplayChanged(object? sender, DisplayInfoChangedEventArgs e)
    {
        DetermineContentHeight();
    }

    //Determines the content height for the popup
    private void DetermineContentHeight()
    {
        //Set the popup content to a percentage of the screen height
        double popScreenHeight = DeviceDisplay.Current.MainDisplayInfo.Height / DeviceDisplay.Current.MainDisplayInfo.Density;

        // Height is in pixels, so dividing by density gives device-independent units. For example,
        // 2400 px at density 3 is 800 units, giving a height request of 640.
        _ContentLayout.HeightRequest = popScreenHeight * .80;
    }
}
