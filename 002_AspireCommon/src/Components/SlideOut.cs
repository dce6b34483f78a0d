/*
 * Builds a full-screen panel that slides in from the left or right edge over a dimmed backdrop.
 * The panel has a header row (close button, title, optional action) and a body slot. Title,
 * TopAction and CenterContent are forwarded into fixed child views, SlideOutDirection rearranges
 * the backdrop columns and header, and IsShowing drives the Show and Hide animations. The panel
 * width is a fixed share of the screen width and is recomputed whenever display info changes while
 * the view is loaded. Closing from the button or by tapping the uncovered strip sets IsShowing to
 * false, which runs Hide.
 */
using System.Runtime.CompilerServices;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup;
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using LSOptions = Microsoft.Maui.Controls.LayoutOptions;

namespace Aspire.Common.Components;

public class SlideOut : ContentView
{
    /// <summary>
    /// Share of the screen width, in device-independent units, given to the panel.
    /// </summary>
    const double SLIDE_OUT_SCALAR = 0.85;

    //Background
    readonly Grid _Background;
    readonly Border _SlideOut;
    readonly Grid _SlideOutLayout;
    readonly FAB _close;
    readonly Label _title;
    readonly BoxView _closeBox;
    /// <summary>
    /// Slot for TopAction. Its header column follows SlideOutDirection.
    /// </summary>
    readonly ContentView _topRightView;
    readonly ContentView _centerView;

    public SlideOut()
    {
        // Two columns: a narrow 0.15-star strip where taps close the panel, and a 1-star column
        // holding the panel. LayoutContent swaps their order per direction.
        _Background = new Grid
        {
            BackgroundColor = Colors.Black.WithAlpha(0.5f),
            ColumnDefinitions = Columns.Define(new GridLength(.15, GridUnitType.Star), Stars(1)),
            ColumnSpacing = 0
        };

        _SlideOut = new Border
        {
            Stroke = Colors.Transparent,
            StrokeThickness = 0,
            Margin = 0,
        };

        // The header row is 50 units tall, above a star body row. The outer 0.25-star columns hold
        // the close button and top action, and the middle column holds the title.
        _SlideOutLayout = new Grid
        {
            ColumnDefinitions = Columns.Define(new GridLength(.25, GridUnitType.Star), Stars(1), new GridLength(.25, GridUnitType.Star)),
            RowDefinitions = Rows.Define(50, Stars(1), Auto),
            ColumnSpacing = 8,
            RowSpacing = 0,
            Padding = 8,
            BackgroundColor = Colors.Transparent,
        };

        _close = new FAB
        {
            VerticalOptions = LSOptions.Center,
            HorizontalOptions = LSOptions.Center,
            BackgroundColor = ColorUtils.AppColor("CardColor"),
            ForegroundColor = ColorUtils.AppColor("TextColor"),
            Icon = IconSet.fas_Xmark,
            ButtonType = FABType.Small,
            HasShadow = false,
        };

        _title = new Label
        {
            FontSize = 18,
            FontAttributes = FontAttributes.Bold,
        };

        // Invisible tap target. It is added to the backdrop only while shown, filling the strip
        // beside the panel.
        _closeBox = new BoxView
        {
            Color = Colors.Transparent,
        };

        _topRightView = new ContentView();
        _centerView = new ContentView();

        _SlideOut.BackgroundColor = ColorUtils.AppColor("SlideOutColor");

        _SlideOutLayout.Add(_close.Row(0).Column(0).Start().CenterVertical());
        _SlideOutLayout.Add(_title.Row(0).Column(1).Center());
        _SlideOutLayout.Add(_topRightView.Row(0).Column(2).End().CenterVertical());
        _SlideOutLayout.Add(_centerView.Row(1).Column(0).ColumnSpan(3));

        _SlideOut.Content = _SlideOutLayout;
        _Background.Add(_SlideOut);
        Content = _Background;

        // Routes a tap on the strip through the same Close path as the button.
        _closeBox.TapGesture(() => Close(null, new EventArgs()));

        // Order matters here. Columns and corners are set for the current direction first, then
        // the width is sized. Hide then moves the panel off-screen and lowers ZIndex, so the
        // control starts closed.
        LayoutContent();
        SetSlideOutWidth();
        Hide();

        // Display changes are only tracked while loaded, so a detached control does not resize
        // itself.
        Loaded += (_, _) => DeviceDisplay.Current.MainDisplayInfoChanged += DisplayInfoChanged;
        Unloaded += (_, _) => DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChanged;
        _close.Clicked += Close;
    }

    /// <summary>
    /// Second unsubscribe point, covering the case where Unloaded never ran.
    /// </summary>
    ~SlideOut()
    {
        DeviceDisplay.Current.MainDisplayInfoChanged -= DisplayInfoChanged;
        _close.Clicked -= Close;
    }

    public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(SlideOut));

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public static readonly BindableProperty TopActionProperty = BindableProperty.Create(nameof(TopAction), typeof(View), typeof(SlideOut));

    public View TopAction
    {
        get => (View)GetValue(TopActionProperty);
        set => SetValue(TopActionProperty, value);
    }

    public static readonly BindableProperty CenterContentProperty = BindableProperty.Create(nameof(CenterContent), typeof(View), typeof(SlideOut));

    public View CenterContent
    {
        get => (View)GetValue(CenterContentProperty);
        set => SetValue(CenterContentProperty, value);
    }

    /// <summary>
    /// Setting true runs Show and false runs Hide, through OnPropertyChanged. Close only ever sets
    /// this to false.
    /// </summary>
    public static readonly BindableProperty IsShowingProperty = BindableProperty.Create(nameof(IsShowing), typeof(bool), typeof(SlideOut), false);

    public bool IsShowing
    {
        get => (bool)GetValue(IsShowingProperty);
        set => SetValue(IsShowingProperty, value);
    }

    public static readonly BindableProperty SlideOutDirectionProperty = BindableProperty.Create(nameof(SlideOutDirection), typeof(FromDirection), typeof(SlideOut), FromDirection.Right);

    public FromDirection SlideOutDirection
    {
        get => (FromDirection)GetValue(SlideOutDirectionProperty);
        set => SetValue(SlideOutDirectionProperty, value);
    }

    /// <summary>
    /// Declared async void because the base override is void. The IsShowing branch awaits the slide
    /// animation, while the other branches only copy a value into a child view or relayout.
    /// </summary>
    protected override async void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == IsShowingProperty.PropertyName)
        {
            if (IsShowing == true)
                 await Show();
            else await Hide();
        }

        if (propertyName == TitleProperty.PropertyName)
        {
            _title.Text = Title;
            return;
        }

        if (propertyName == TopActionProperty.PropertyName)
        {
            _topRightView.Content = TopAction;
            return;
        }

        if (propertyName == CenterContentProperty.PropertyName)
        {
            _centerView.Content = CenterContent;
            return;
        }

        // Rebuilds columns, header positions and corners for the new edge.
        if (propertyName == SlideOutDirectionProperty.PropertyName)
        {
            LayoutContent();
            return;
        }
    }

    /// <summary>
    /// For Left, the panel sits in the wide first column aligned to Start, the close button moves
    /// to the right header cell and the action to the left one, and only the inner right corners
    /// are rounded. Right mirrors all of this. CornerRadius order is top-left, top-right,
    /// bottom-left, bottom-right, so (0,12,0,12) rounds the right side.
    /// </summary>
    void LayoutContent()
    {
        switch (SlideOutDirection)
        {
            case FromDirection.Left:
                _Background.ColumnDefinitions = Columns.Define(Stars(1), new GridLength(.15, GridUnitType.Star));
                _close.Column(2);
                _topRightView.Column(0);
                _SlideOut.Column(0).Start();
                _SlideOut.StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(0, 12, 0, 12)
                };
                break;
            case FromDirection.Right:
                _Background.ColumnDefinitions = Columns.Define(new GridLength(.15, GridUnitType.Star), Stars(1));
                _close.Column(0);
                _topRightView.Column(2);
                _SlideOut.Column(1).End();
                _SlideOut.StrokeShape = new RoundRectangle
                {
                    CornerRadius = new CornerRadius(12, 0, 12, 0)
                };
                break;
        }
    }

    void DisplayInfoChanged(object sender, DisplayInfoChangedEventArgs e)
    {
        SetSlideOutWidth();
    }

    /// <summary>
    /// Example: a 1080-pixel-wide display at density 2.625 is about 411 units wide, which gives a
    /// panel of about 350 units.
    /// </summary>
    void SetSlideOutWidth()
    {
        var info = DeviceDisplay.Current.MainDisplayInfo;
        _SlideOut.WidthRequest = (info.Width / info.Density) * SLIDE_OUT_SCALAR;
    }

    void Close(object sender, EventArgs e)
    {
        IsShowing = false;
    }

    /// <summary>
    /// ZIndex is raised first so the backdrop and panel draw above siblings during the animation.
    /// The close strip goes in whichever column the panel does not occupy. The fade is not awaited,
    /// so it runs alongside the 125 ms slide and finishes after it.
    /// </summary>
    async Task Show()
    {
        ZIndex = 1000;

        switch (SlideOutDirection)
        {
            case FromDirection.Left:
                _Background.Add(_closeBox.Column(1));
                break;
            case FromDirection.Right:
                _Background.Add(_closeBox.Column(0));
                break;
        }
        
        _Background.FadeTo(1, 250);
        // A translation of 0 returns the panel to its laid-out place against its edge.
        await _SlideOut.TranslateTo(0, _SlideOut.Y, 125);
    }

    /// <summary>
    /// Moves the panel a full screen width past its edge, negative for Left and positive for Right.
    /// Because the distance is the whole screen width, the panel ends up fully off-screen whatever
    /// its own width.
    /// </summary>
    async Task Hide()
    {
        // Removing the strip first keeps taps on the fading backdrop from calling Close again.
        _Background.Remove(_closeBox);
        var info = DeviceDisplay.Current.MainDisplayInfo;
        var width = (info.Width / info.Density);
        _Background.FadeTo(0, 250);

        switch (SlideOutDirection)
        {
            case FromDirection.Left:
                await _SlideOut.TranslateTo(-width, _SlideOut.Y, 125);
                break;
            case FromDirection.Right:
                await _SlideOut.TranslateTo(width, _SlideOut.Y, 125);
                break;
        }
        
        // Lowered only after the slide completes, so the exit animation stays visible above other
        // content.
        ZIndex = -10;
    }


}
