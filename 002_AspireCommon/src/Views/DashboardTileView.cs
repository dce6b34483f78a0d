/*
 * Shows one dashboard item as a tappable card, in a horizontal, vertical or carousel layout chosen
 * once at construction. Assigning Model, a bindable property, makes OnPropertyChanged clear the
 * grid, set the title, rebuild the past-due indicator and lay out the children for the stored
 * style. A tap plays a short shrink-and-restore animation and then raises Clicked with the current
 * Model. While the view is loaded, it listens for changes to the main display so SetTitleWidth can
 * resize the title for the vertical and carousel styles. Tapping the past-due animation or its
 * count opens a small popup anchored to the tile.
 */
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using System.Runtime.CompilerServices;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics.Text;
using SkiaSharp.Extended.UI.Controls;

namespace Aspire.Common.Views;

/// <summary>
/// Carries the Model value that was current when the tile was tapped.
/// </summary>
public class DashboardTileClickedEventArgs : EventArgs
{
    public DashboardItemModel Model { get; set; }
}
public class DashboardTileView : ContentView
{
    readonly Microsoft.Maui.Controls.Border _ContentContainer;
    readonly Microsoft.Maui.Controls.Grid _ContentLayout;
    readonly IconImage _Icon;
    readonly Microsoft.Maui.Controls.Label _Title;
    readonly HorizontalStackLayout _PastDueLayout;
    readonly IconImage _RightChevron;
    readonly HorizontalStackLayout _TitleLayout;
    /// <summary>
    /// The style is readonly, so a tile's layout kind cannot change after construction; only its
    /// content follows Model.
    /// </summary>
    readonly DashboardTileStyle _TileStyle;

    public event EventHandler<DashboardTileClickedEventArgs> Clicked;

    public DashboardItemModel Model
    {
        get => (DashboardItemModel)GetValue(ModelProperty);
        set => SetValue(ModelProperty, value);
    }
    /// <summary>
    /// No default value is given, so Model starts out null and nothing is laid out until it is
    /// assigned.
    /// </summary>
    public static readonly Microsoft.Maui.Controls.BindableProperty ModelProperty = BindableProperty.Create(
        propertyName: "Model",
        returnType: typeof(DashboardItemModel),
        declaringType: typeof(DashboardTileView),
        defaultBindingMode: Microsoft.Maui.Controls.BindingMode.TwoWay);

    public DashboardTileView(DashboardTileStyle style = DashboardTileStyle.Horizontal)
    {
        _ContentContainer = new Microsoft.Maui.Controls.Border
        {
            Padding = new Thickness(16, 8, 16, 8),
            Stroke = Microsoft.Maui.Graphics.Colors.Transparent,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = RUtils.GetInt("CardCornerRadius")
            }
        };

        // Horizontal columns: a 30-unit icon, a title that fills the remaining width, the past-due
        // indicator at its natural width, and a 25-unit chevron. The vertical styles replace these
        // definitions.
        _ContentLayout = new Microsoft.Maui.Controls.Grid
        {
            ColumnDefinitions = Columns.Define(30, Star, Auto, 25),
            ColumnSpacing = 4
        };

        _Icon = new IconImage
        {
            Aspect = Aspect.AspectFit,
            HeightRequest = 30,
            WidthRequest = 30,
        };

        _Title = new()
        {
            FontSize = 21,
            FontAttributes = FontAttributes.None,
            HorizontalTextAlignment = TextAlignment.Start,
            VerticalTextAlignment = TextAlignment.Center,
            LineBreakMode = LineBreakMode.WordWrap,
            MaxLines = 4
        };

        _PastDueLayout = new() { Spacing = 0 };

        _RightChevron = new IconImage 
        { 
            Icon = IconSet.fas_Chevron_Right, 
            IconSize = 25
        };

        _TitleLayout = new() 
        { 
            Spacing = 8, 
            HorizontalOptions = LayoutOptions.Fill 
        };
        _TileStyle = style;

        // Dynamic resources let these colors follow resource changes, such as a theme switch,
        // without rebuilding the tile.
        _Title.SetDynamicResource(Microsoft.Maui.Controls.Label.TextColorProperty, "TextColor");
        _RightChevron.SetDynamicResource(IconImage.IconColorProperty, "TextColor");
        _ContentContainer.SetDynamicResource(BackgroundColorProperty, "CardColor");

        _ContentContainer.Content = _ContentLayout;

        // The handler awaits two 70 ms scale animations (about 140 ms in all) before raising
        // Clicked, and reads Model only after both finish.
        _ContentContainer.TapGesture(async () =>
        {
            await _ContentContainer.ScaleTo(0.95, 70);
            await _ContentContainer.ScaleTo(1.0, 70);
            Clicked?.Invoke(this, new DashboardTileClickedEventArgs { Model = Model });
        });

        _ContentContainer.Content = _ContentLayout;
        Content = _ContentContainer;

        // Subscribing on Loaded and unsubscribing on Unloaded keeps the static DeviceDisplay event
        // from holding onto this view once it leaves the visual tree.
        Loaded += HasLoaded;
        Unloaded += HasUnloaded;
    }

    void HasUnloaded(object? sender, EventArgs e)
    {
		Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChanged;
    }

    void HasLoaded(object? sender, EventArgs e)
    {
        Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInfoChanged;
    }

    private void DisplayInfoChanged(object? sender, Microsoft.Maui.Devices.DisplayInfoChangedEventArgs e)
    {
        SetTitleWidth();
    }

    /// <summary>
    /// This runs for every property change. Only a change to Model with a non-null value rebuilds
    /// the tile, so setting Model to null leaves the previous content on screen.
    /// </summary>
    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {

        base.OnPropertyChanged(propertyName);

        if (propertyName == ModelProperty.PropertyName 
            && Model is not null)
        {
            // Clear removes the grid's children but not its row and column definitions.
            _ContentLayout.Clear();
            
            _Title.Text = DetermineTitleFrom(Model);
            SetupPastDueCountFor(Model);

            switch (_TileStyle)
            {
                case DashboardTileStyle.Horizontal:
                    HoriontalStyle();
                    break;

                case DashboardTileStyle.Vertical:
                    VerticalStyle();
                    break;

                case DashboardTileStyle.Carousel:
                    CarouselStyle();
                    break;
            }

        }
    }

    /// <summary>
    /// With an icon, the icon goes in column 0 and the title in column 1. Without one, the title
    /// spans columns 0 and 1. Sizes are reset on every call, so a reused tile does not keep the
    /// sizes of a previous Resource tile.
    /// </summary>
    private void HoriontalStyle()
    {

        if (!string.IsNullOrEmpty(Model.Icon))
        {
            _Icon.Source = Model.Icon;

            _Icon.Column(0);
            _ContentLayout.Add(_Icon);

            _Title.Column(1);
            _Title.ColumnSpan(1);

        }
        else
        {
            _Title.Column(0);
            _Title.ColumnSpan(2);

        }

        if (Model.TileType == "Resource")
        {
            _Title.FontSize = 16;
            _ContentLayout.ColumnSpacing = 8;
            _RightChevron.IconSize = 16;
        }
        else
        {
            _Title.FontSize = 21;
            _ContentLayout.ColumnSpacing = 4;
            _RightChevron.IconSize = 25;
        }

        _ContentLayout.Add(_Title);
        _ContentLayout.Add(_PastDueLayout);
        _PastDueLayout.Column(2);

        _ContentLayout.Add(_RightChevron.CenterVertical().End());
        _RightChevron.Column(3);
    }

    /// <summary>
    /// A non-empty Name always wins. Otherwise the tile type picks a localized label; for example,
    /// an empty Name with TileType "Catalog" gives the "Catalog" entry. An unknown type gives an
    /// empty title.
    /// </summary>
    private string DetermineTitleFrom(DashboardItemModel model)
    {
        if (model is null)
            return string.Empty;

        if (!string.IsNullOrEmpty(model.Name))
            return model.Name;

        return model.TileType switch
        {
            "EventSearch" => LanguageService.Instance["Events"],
            "LearningPlanSearch" => LanguageService.Instance["LearningPlans"],
            "CourseSearch" => LanguageService.Instance["Courses"],
            "Catalog" => LanguageService.Instance["Catalog"],
            "PickEvent" => LanguageService.Instance["PickEvent"],
            _ => string.Empty
        };
    }

    /// <summary>
    /// Clearing first keeps repeated Model assignments from stacking indicators. A count of zero or
    /// less leaves the layout empty, and both the animation and the number open the same popup.
    /// </summary>
    private void SetupPastDueCountFor(DashboardItemModel model)
    {
        if (model == null) return;

        _PastDueLayout.Clear();

        if (model.PastDueCount > 0)
        {
            // A RepeatCount of -1 with Restart mode loops the warning animation indefinitely.
            SKLottieView warningAnimation = new SKLottieView()
            {
                Source = new SKFileLottieImageSource { File = "warning_animated.json" },
                RepeatCount = -1,
                RepeatMode = SKLottieRepeatMode.Restart,
                WidthRequest = 35,
                HeightRequest = 35
                
            }
            .TapGesture(() => ShowInfoPopup(model.PastDueCount, LanguageService.Instance["PastDue"]));

            _PastDueLayout.Children.Add(warningAnimation);

            Microsoft.Maui.Controls.Label count = new Microsoft.Maui.Controls.Label()
            {
                Text = $"{model.PastDueCount}",
                VerticalOptions = LayoutOptions.Center,
                HorizontalTextAlignment = TextAlignment.Start,
                TextColor = Microsoft.Maui.Graphics.Colors.Red,
                FontSize = 21
            }
            .TapGesture(() => ShowInfoPopup(model.PastDueCount, LanguageService.Instance["PastDue"]));

            _PastDueLayout.Children.Add(count);
        }
    }

    /// <summary>
    /// The message is built from the count, the current title and the passed text; for example,
    /// count 3 with title "Courses" gives "3 Courses " followed by that text. The popup is anchored
    /// to this tile and shown from the application's MainPage.
    /// </summary>
    private void ShowInfoPopup(int count, string message)
    {
        var title = $"{count} {_Title.Text} {message}";
        var popup = new CommunityToolkit.Maui.Views.Popup()
        {
            Color = ColorUtils.AppColor("CardColor"),
            Content =  new Microsoft.Maui.Controls.Label 
                {
                    Text = title,
                    VerticalOptions = LayoutOptions.Center,
                    TextType = TextType.Text,
                    TextColor = ColorUtils.AppColor("TextColor"),
                    Padding = new(16),
                    FontSize = 16
                }
        };

        popup.Anchor = this;
        Microsoft.Maui.Controls.Application.Current.MainPage.ShowPopup(popup);
    }

    private void VerticalStyle()
    {
        FinishVerticalStyle();
    }

    private void CarouselStyle()
    {
        FinishVerticalStyle(true);
    }

    /// <summary>
    /// Replaces the grid with a single column and two rows: a 150-unit image band, then the rest of
    /// the 320-unit card. WidthRequest -1 clears the icon's fixed 30-unit width, so AspectFill can
    /// fill the band.
    /// </summary>
    private void FinishVerticalStyle(bool isCarousel = false)
    {
        _ContentLayout.RowDefinitions = Rows.Define(150, Star);
        _ContentLayout.ColumnDefinitions = Columns.Define(Star);

        _Icon.Aspect = Aspect.AspectFill;
        _Icon.HeightRequest = 150;
        _Icon.WidthRequest = -1;

        _TitleLayout.HeightRequest = 150;

        _ContentContainer.HeightRequest = 320;
        _ContentLayout.Padding = 0;
        _ContentLayout.Margin = 0;

        _ContentContainer.Padding = 0;
        _ContentContainer.Margin = 0;

        _Title.HorizontalTextAlignment = TextAlignment.Center;
		_Title.Padding = new(4);

        
        _Title.HorizontalTextAlignment = TextAlignment.Center;

        SetTitleWidth();
        
        if (Model.TileType == "Resource")
        {
            _Title.FontSize = 16;
        }
        else
        {
            _Title.FontSize = 21;
        }

        // The past-due indicator is placed before the title only when the count is positive.
        _TitleLayout.Clear();
        if (Model.PastDueCount > 0)
        {
            _TitleLayout.Add(_PastDueLayout);
        }

        _TitleLayout.Add(_Title);

        if (isCarousel)
        {
            _TitleLayout.CenterHorizontal();
        }

        // Removing the title layout first makes sure it appears only once in the grid before it is
        // added back.
        _ContentLayout.Remove(_TitleLayout);
        
        if (!string.IsNullOrEmpty(Model.Icon))
        {
            _Icon.Source = Model.Icon;

            _Icon.Row(0).ZIndex(0).CenterHorizontal();
            _ContentLayout.Add(_Icon);

            _TitleLayout.Row(1).ZIndex(0).CenterHorizontal();
            _ContentLayout.Add(_TitleLayout);
        }
        else
        {
            // Without an icon, the title layout spans both rows and takes the whole card.
            _TitleLayout.Row(0).RowSpan(2).ZIndex(0).CenterHorizontal();
            _ContentLayout.Add(_TitleLayout);
        }

    }

    /// <summary>
    /// Converts the screen width from pixels to device-independent units; for example, 1080 px at
    /// density 3 gives 360. Vertical tiles take 0.4 of that (144). Carousel tiles take 0.7 in
    /// portrait (252) and 0.4 in landscape. Any other orientation, and the Horizontal style, leave
    /// the width as it was.
    /// </summary>
    void SetTitleWidth()
    {
        if (Model == null) return;

        var displayInfo = Microsoft.Maui.Devices.DeviceDisplay.Current.MainDisplayInfo;
        var width = displayInfo.Width / displayInfo.Density;

        switch (_TileStyle)
        {
            case DashboardTileStyle.Horizontal:
                break;

            case DashboardTileStyle.Vertical:
                _Title.WidthRequest = width * 0.4;
                break;

            case DashboardTileStyle.Carousel:
                

                if (displayInfo.Orientation == Microsoft.Maui.Devices.DisplayOrientation.Portrait)
                {
                    _Title.WidthRequest = width *0.7;
                    break;
                }
                else if (displayInfo.Orientation == Microsoft.Maui.Devices.DisplayOrientation.Landscape)
                {
                    _Title.WidthRequest = width * 0.4;
                    break;
                }

                break;
        }
    }

}
