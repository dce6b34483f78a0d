/*
 * Builds a header with the user's name, points total, circular profile picture and a notification
 * bell badge. GreetingModel loads the pending task count and basic profile, and sets its
 * observable properties on the main thread. GreetingView binds to that model and shows a gray
 * placeholder grid until the load finishes. It then builds the points row and swaps in the
 * populated grid. The FetchedAlready flag is shared: Update sets it, and both the model's load and
 * the view's background task skip their work once it is true, so a later view given the same model
 * shows the populated layout at once.
 */
using System.Threading.Tasks;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.ComponentModel;
using SkiaSharp.Extended.UI.Controls;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
namespace Aspire.Common.Views;

public partial class GreetingModel : ObservableObject
{
    private IPendingTasksService _PendingTaskService;
    private IProfileService _ProfileService;
    [ObservableProperty]
    public int points;
    [ObservableProperty]
    public string greeting = string.Empty;
    [ObservableProperty]
    public string user = string.Empty;
    [ObservableProperty]
    public string profilePictureSource = string.Empty;
    [ObservableProperty]
    public int profileBadgeCount = 0;
    /// <summary>
    /// Set to true only by GreetingView.Update, not by GetGreetingDetails itself; both classes read
    /// it to skip reloading.
    /// </summary>
    public bool FetchedAlready = false;
    public GreetingModel(IProfileService ProfileService, IPendingTasksService pendingTasksService)
    {
        _ProfileService = ProfileService;
        _PendingTaskService = pendingTasksService;
    }
    /// <summary>
    /// Awaits the pending count and then the profile one after the other. The property assignments
    /// are only queued to the main thread, so this method can return before the bound values have
    /// changed.
    /// </summary>
    public async Task GetGreetingDetails()
    {
        if (FetchedAlready == true) return;
        var pendingItemCount = await _PendingTaskService.GetCountOfPendingTasks();
        var user = await _ProfileService.GetUserBasic();
        // A null or empty profile URL falls back to the bundled outline icon; any other value goes
        // through StringUtils.ValidateImageUrlString.
        var userImg = string.IsNullOrEmpty(user.profileImgUrl) ? "account_circle_outline.png" : StringUtils.ValidateImageUrlString(user.profileImgUrl);
        MainThread.BeginInvokeOnMainThread(() =>
        {
            Greeting = LanguageService.Instance["WelcomeBack"].ToString();
            User = user.FirstName + " " + user.LastName;
            ProfilePictureSource = userImg;
            ProfileBadgeCount = pendingItemCount;
            this.Points = (int)user.intTotalPoint;
        });
    }
}

public partial class GreetingView : ContentView
{
    public event EventHandler NotificationCountClicked;
    public event EventHandler ProfilePictureClicked;
    readonly TalrarelBadge _NotificationCountBadge;
    readonly IconImage _NotificationBadgeImage;
    readonly IconImage _profileImage;
    Label _userLabel;
    Grid _pointsGrid;
    Grid _PopulatedGrid;
    Grid _TemplateGrid;
    /// <summary>
    /// Casts BindingContext on every read, so the constructor must set it before the first use, and
    /// replacing it with another type would throw.
    /// </summary>
    GreetingModel _GreetingModel => (GreetingModel)BindingContext;
    public GreetingView(GreetingModel model)
    {
        // The color resource lookup falls back to black when the stored value is not a Color.
        _NotificationCountBadge = new TalrarelBadge()
        {
            BadgeBackgroundColor = Application.Current.Resources!["CaldanexBlue"] as Color ?? Colors.Black,
            BadgeBorderColor = Colors.Transparent,
            BadgeBorderThickness = 0,
            BadgeSizeRatio = 0.8,
            BadgeTextColor = Colors.White,
            WidthRequest = 30,
            HeightRequest = 30,
            BadgePosition = BadgePositions.TopRight,
        };
        _NotificationBadgeImage = new IconImage()
        {
            BackgroundColor = Colors.Transparent,
            Aspect = Aspect.AspectFit,
            WidthRequest = 25,
            HeightRequest = 25,
            HorizontalOptions = LayoutOptions.Center,
            VerticalOptions = LayoutOptions.Center,
        };
        // The ellipse centered at (36, 36) with radius 36 matches the 72 by 72 size request, so
        // the picture is clipped to a full circle.
        _profileImage = new IconImage()
        {
            WidthRequest = 72,
            HeightRequest = 72,
            Aspect = Aspect.AspectFill,
            Clip = new Microsoft.Maui.Controls.Shapes.EllipseGeometry() { Center = new Microsoft.Maui.Graphics.Point(36, 36), RadiusX = 36, RadiusY = 36 },
        };
        _userLabel = new Label()
        {
            FontSize = 21,
            FontAttributes = FontAttributes.Bold,
            MaxLines = 2
        };
        // Column 0 is 30 wide for the star animation; the points label takes the remaining width.
        _pointsGrid = new Grid()
        {
            ColumnDefinitions = Columns.Define(30, Star),
            ColumnSpacing = 0
        };
        _PopulatedGrid = new Grid()
        {
            ColumnDefinitions = Columns.Define(72, Star, 60),
            RowSpacing = 0,
            ColumnSpacing = 8
        };
        // Uses the same 72, star, 60 column layout as the populated grid, with gray shapes
        // standing in for the picture, two text lines and the badge, so swapping Content keeps the
        // layout aligned.
        _TemplateGrid = new Grid()
        {
            ColumnDefinitions = Columns.Define(72, Star, 60),
            RowSpacing = 0,
            ColumnSpacing = 8,
            Children =
                {
                    new Border {
                        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle {
                            CornerRadius = 32
                        },  HeightRequest = 64,
                            WidthRequest = 64,
                            BackgroundColor = Colors.DarkGray,
                    }
                    .Center()
                    .Column(0),
                    new VerticalStackLayout {Spacing = 4,
                            VerticalOptions = LayoutOptions.Center,
                            Children =
                            {
                                new BoxView()
                                {
                                    HeightRequest = 16,
                                    Color = Colors.DarkGray
                                },
                                new BoxView()
                                {
                                    HeightRequest = 16,
                                    Color = Colors.DarkGray
                                }
                            }
                    }
                    .Column(1),
                    new Border {
                        StrokeShape = new Microsoft.Maui.Controls.Shapes.RoundRectangle {
                            CornerRadius = 15
                        },  HeightRequest = 30,
                            WidthRequest = 30,
                            BackgroundColor = Colors.DarkGray,
                    }
                    .Center()
                    .Column(2)
                }
        };
        BindingContext = model;

        // Parents the badge to the bell image that Update later configures with the bell icon.
        _NotificationCountBadge.Parent = _NotificationBadgeImage;

        // Awaits the 70 ms shrink to 0.95 but does not await the grow back, so the click event
        // fires while the image is still returning to full size.
        _profileImage.TapGesture(async () =>
            {
                await _profileImage.ScaleTo(0.95, 70);
                _ = _profileImage.ScaleTo(1, 70);
                ProfilePictureClicked?.Invoke(this, new EventArgs());
            });

        // A model that earlier views already loaded goes straight to the populated layout without
        // showing the placeholder.
        if (!_GreetingModel.FetchedAlready)
        {
            Content = _TemplateGrid;
        }
        else
        {
            Update();
        }
        // Name and picture are bound and follow later model changes; the badge count and points
        // are copied in Update and are not bound.
        _userLabel.SetBinding(Label.TextProperty, nameof(_GreetingModel.User));
        _profileImage.SetBinding(Image.SourceProperty, nameof(_GreetingModel.ProfilePictureSource));
        this._PopulatedGrid.Children.Add(this._profileImage.Column(0).Center());
        this._PopulatedGrid.Children.Add(
            new VerticalStackLayout
            {
                VerticalOptions = LayoutOptions.Center,
                Spacing = 0,
                Children =
                {
                    _userLabel,
                    _pointsGrid
                }
            }
            .Column(1));
        // The badge sits in the 60-wide third column.
        this._PopulatedGrid.Children.Add(_NotificationCountBadge.Column(2).Center());
        this.Loaded += HasLoaded;
        this.Unloaded += HasUnloaded;
        _NotificationCountBadge.Clicked += BadgeClicked;

        // For a model that is not yet loaded, this shows the placeholder, waits for the load and
        // then queues Update. The model's property assignments are queued to the main thread
        // before Update is queued.
        Task.Run((async () =>
        {
            if (_GreetingModel.FetchedAlready) return;
            MainThread.BeginInvokeOnMainThread(() =>
            {
                this.Content = _TemplateGrid;
            });
            await _GreetingModel.GetGreetingDetails();
            MainThread.BeginInvokeOnMainThread(() =>
            {
                Update();
            });
        }));
    }

    ~GreetingView()
    {
        // Unsubscribes the badge handler when the view is finalized.
        _NotificationCountBadge.Clicked -= BadgeClicked;
    }

    private void BadgeClicked(object sender, EventArgs e)
    {
        // Forwards the badge as the sender, not this view.
        this.NotificationCountClicked?.Invoke(sender, e);
    }

    private void HasLoaded(object? sender, EventArgs e)
    {
    }

    private void HasUnloaded(object? sender, EventArgs e)
    {
    }

    /// <summary>
    /// Can run more than once, from the constructor or the background load; clearing the points row
    /// first keeps repeated calls from stacking duplicate children.
    /// </summary>
    private void Update()
    {
        _NotificationBadgeImage.IconSize = 30;
        _NotificationBadgeImage.Icon = IconSet.fas_Bell;
        _NotificationBadgeImage.IconColor = Application.Current.Resources!["TextColor"] as Color ?? Colors.Black;
        // Copies the count once, so a later change to ProfileBadgeCount reaches the badge only
        // when Update runs again.
        _NotificationCountBadge.BadgeText = _GreetingModel.ProfileBadgeCount;
        this._pointsGrid.Children.Clear();
        // This animation view has no source and shares column 0 with the star.
        this._pointsGrid.Children.Add(new SKLottieView().Column(0));
        this._pointsGrid.Children.Add(
             new SKLottieView()
             {
                 Source = new SKFileLottieImageSource() { File = "star_animated.json" },
                 RepeatCount = 0,
                 WidthRequest = 18,
                 HeightRequest = 18,
                 VerticalOptions = LayoutOptions.Center
             }.Column(0)

        );
        // Formats the points from the model, for example 1250 points gives "1250 pts".
        this._pointsGrid.Children.Add(
            new Label()
            {
                Text = $"{_GreetingModel.Points} pts",
                VerticalOptions = LayoutOptions.Center,
                FontSize = 16,
                FontAttributes = FontAttributes.Bold,
            }.Column(1)
        );
        this.Content = _PopulatedGrid;
        // Marks the model as loaded, so later views built with it and later calls to
        // GetGreetingDetails skip fetching.
        this._GreetingModel.FetchedAlready = true;

    }
}
