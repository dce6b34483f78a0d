/*
 * Shows the signed-in user's avatar, full name and point total, stacked in three rows. A grey
 * placeholder grid with matching row heights is shown while the data loads. `SetupContent` swaps
 * in the placeholder, awaits the profile service, fills the real controls and then swaps them in.
 * It runs when the view is loaded and again whenever an app message of type
 * "updated-profile-picture" arrives. The message registration is taken in the constructor and
 * released in the finalizer.
 */
namespace Aspire.Common.Views;

using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Media;
using Microsoft.Maui.Platform;
using SkiaSharp.Extended.UI.Controls;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

public class ProfileHeadingView : ContentView
{
    readonly IProfileService _ProfileService;
    readonly Grid _Template;
    readonly Grid _ContentLayout;
    readonly IconImage _ProfileImage;
    readonly Label _ProfileName;
    readonly Grid _ProfilePoints;

    public ProfileHeadingView(IProfileService profileService)
    {
        // The placeholder's rows (90, 30, 30) and shape sizes mirror `_ContentLayout`, so swapping
        // one for the other does not shift the layout.
        _Template =
            new Grid
            {
                RowDefinitions = Rows.Define(90, 30, 30),
                RowSpacing = 0,
                Children =
                {
                    new Border
                    {
                        HeightRequest = 70,
                        WidthRequest = 70,
                        StrokeShape = new RoundRectangle { CornerRadius = 35 },
                        BackgroundColor = Colors.DarkGray,
                    }.Center().Row(0),
                    new BoxView { HeightRequest = 21, WidthRequest = 30, Color = Colors.DarkGray }.Center().Row(1),
                    new BoxView { HeightRequest = 25, WidthRequest = 50, Color = Colors.DarkGray }.Center().Row(2)
                }
            };
        _ContentLayout =
            new Grid
            {
                RowDefinitions = Rows.Define(90, 30, 30),
                RowSpacing = 0
            };
        // The ellipse clip has radius 35 centered at (35, 35), which exactly fills the 70×70 image
        // and crops it to a circle.
        _ProfileImage = new IconImage { Aspect = Aspect.AspectFill, WidthRequest = 70, HeightRequest = 70, Clip = new EllipseGeometry { RadiusX = 35, RadiusY = 35, Center = new Point(35, 35) } };
        _ProfileName = new Label { FontSize = 21, FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center, VerticalOptions = LayoutOptions.Center };
        // Column 0 (30 wide) holds the star animation and the star-sized column leaves the rest
        // for the points label.
        _ProfilePoints = new Grid { ColumnDefinitions = Columns.Define(30, Star), VerticalOptions = LayoutOptions.Center, HorizontalOptions = LayoutOptions.Center, HeightRequest = 25 };

        _ProfileService = profileService;

        _ContentLayout.Children.Add(_ProfileImage.Row(0).Center());
        _ContentLayout.Children.Add(_ProfileName.Row(1).Center());
        _ContentLayout.Children.Add(_ProfilePoints.Row(2).Center());

        Content = _Template;

        // The handler captures this view, and it is released only when the finalizer calls
        // `Unregister`.
        AppMessagingService.Register<TalrarelAppMessage>(this, (_, msg) => DealWithInternalMessage(msg.Value));

        Loaded += HasLoaded;
        Unloaded += HasUnloaded;
    }

    ~ProfileHeadingView()
    {
        AppMessagingService.Unregister(this);
    }

    void HasUnloaded(object sender, EventArgs e)
    {
    }

    void HasLoaded(object sender, EventArgs e)
    {
        SetupContent();
    }

    void DealWithInternalMessage(TalrarelMessage message)
    {
        if (message.MessageType == "updated-profile-picture")
        {
            SetupContent();
        }
    }

    async void SetupContent()
    {
        // Reverts to the placeholder at the start of every refresh, so a reload after a picture
        // update shows the grey shapes until the new data arrives.
        Content = _Template;

        var basic = await _ProfileService.GetUserBasic();
        // An empty or null URL falls back to the bundled default avatar image.
        _ProfileImage.Source = string.IsNullOrEmpty(basic.profileImgUrl) ? "account_circle_outline.png" : StringUtils.ValidateImageUrlString(basic.profileImgUrl);
        // Joined with a single space. For example, FirstName "Ana" and LastName "Li" give "Ana
        // Li".
        _ProfileName.Text = $"{basic.FirstName} {basic.LastName}";

        var star = new SKFileLottieImageSource { File = "star_animated.json" };
        // Cleared first because this method runs on every load and every update message. Without
        // it, star and label pairs would pile up in the grid.
        _ProfilePoints.Children.Clear();
        _ProfilePoints.Children.Add(new SKLottieView { Source = star, RepeatCount = 0, WidthRequest = 18, HeightRequest = 18 }.Column(0));
        // For example, an `intTotalPoint` of 120 displays as "120 pts".
        _ProfilePoints.Children.Add(new Label { Text = $"{basic.intTotalPoint} pts", FontSize = 16, FontAttributes = FontAttributes.Bold, VerticalOptions = LayoutOptions.Center }.Column(1));

        Content = _ContentLayout;
    }
}
