/*
 * Shows a local media file in a bottom-sheet popup with a two-line title and a close icon. The
 * layout height is 80% of the screen height in device-independent units. While the popup is
 * visible, the height is worked out again whenever the display info changes. The media source and
 * the display subscription are set on appearing and removed on disappearing.
 */
using Aspire.Common.Components;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Graphics.Platform;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages
{
  public class ViewLocalMediaPopupPage : PopupPage
  {
    private readonly IconImage _Close;
    private readonly Label _Title;
    private readonly Grid _ContentLayout;
    private readonly string _MediaPath;
    private readonly MediaElement _VideoViewer;


    public ViewLocalMediaPopupPage(string mediaPath, string title, string subtitle)
    {
      _Close = new IconImage
      {
        Icon = IconSet.fas_Xmark,
        IconSize = 32,
        IconColor = ColorUtils.AppColor("TextColor")
      };

      _Title = new Label
      {
        VerticalOptions = LayoutOptions.Center,
        HorizontalTextAlignment = TextAlignment.Center
      };

      _ContentLayout = new Grid
      {
        RowDefinitions = Rows.Define(Auto, Star),
        RowSpacing = 8
      };

      _MediaPath = string.Empty;

      _MediaPath = mediaPath;

      _VideoViewer = new MediaElement();

      _ContentLayout.Add(_Title.Row(0));
      // The close icon shares row 0 with the centred title and is aligned to the end of the row.
      _ContentLayout.Add(_Close.Row(0).End().CenterVertical());
      _ContentLayout.Add(_VideoViewer.Row(1));

      _ContentLayout.Padding = new Thickness(4, 4, 4, 24);

      PopupStyle = PopupStyle.BottomSheet;

      PopupContent = _ContentLayout;

      // Plays a quick press animation, scaling to 0.95 and back at 70 ms each, before the modal is
      // popped.
      _Close.TapGesture(async () =>
      {
        await _Close.ScaleTo(0.95, 70);
        await _Close.ScaleTo(1, 70);

        await Navigation.PopModalAsync();
      });

      DetermineContentHeight();

      // Title and subtitle sit in one label as separate spans, split by a newline span and styled
      // with different fonts and sizes.
      _Title.FormattedText = new FormattedString()
      {
        Spans =
        {
          new Span()
          {
            Text = title,
            FontFamily = "MuliSemiBold",
            FontSize = 18
          },

          new Span()
          {
            Text = "\n"
          },

          new Span()
          {
            Text = subtitle,
            FontFamily = "MuliRegular",
            FontSize = 14
          }
        },
      };
    }

    protected override void OnAppearing()
    {
      base.OnAppearing();
      DeviceDisplay.Current.MainDisplayInfoChanged += DisplayChanged;

      // Assigned here rather than in the constructor so each appearance loads the media again;
      // OnDisappearing sets it back to null.
      _VideoViewer.Source = _MediaPath;
    }

    protected override void OnDisappearing()
    {
      base.OnDisappearing();
      // Matches the subscription in OnAppearing, so display changes are only handled while the
      // popup is shown.
      DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayChanged;

      _VideoViewer.Source = null;
    }

    private void DisplayChanged(object? sender, EventArgs e)
    {
      DetermineContentHeight();
    }

    private void DetermineContentHeight()
    {
      var display = DeviceDisplay.Current.MainDisplayInfo;
      // Converts pixels to device-independent units; for example, 2400 px at density 3 gives 800,
      // so the request is 640.
      double height = display.Height / display.Density;
      _ContentLayout.HeightRequest = height * 0.8;
    }
  }
}
