/*
 * Shows a centred popup that explains video coaching in six collapsible text sections. The bottom
 * row holds either the "Maybe Later" and "Begin Coaching" buttons or a single "Dismiss" button.
 * The constructor builds the layout, wires the two caller callbacks and fills every section's
 * text. Later changes to ShowOptions, handled in OnPropertyChanged, swap that bottom row and
 * collapse or expand all sections together.
 */
using Aspire.Common.Components;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Markup;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Pages;

public class VideoCoachingPopupInstructions : PopupPage
{
    /// <summary>
    /// Backed by ShowOptionsProperty, which defaults to true. Setting a different value runs the
    /// swap logic in OnPropertyChanged.
    /// </summary>
    public bool ShowOptions
    {
        get => (bool)GetValue(ShowOptionsProperty);
        set => SetValue(ShowOptionsProperty, value);
    }
    
    /// <summary>
    /// Row 0 holds the title, the Star row 1 holds the scrolling sections, and row 2 holds
    /// whichever button row is active.
    /// </summary>
    readonly Grid _ContentLayout = new Grid
    {
        RowDefinitions = Rows.Define
        (
            Auto, Star, Auto
        ),
        RowSpacing = 16,
    }
    .Fill()
    ;
    
    /// <summary>
    /// Its two-line formatted text is built in the constructor.
    /// </summary>
    readonly Label
        _Title = new();
    readonly CollapsibleSection
        _Overview = new() { Header = LanguageService.Instance["Overview"] };
    readonly CollapsibleSection
        _Volume = new() { Header = LanguageService.Instance["Volume"] };
    readonly CollapsibleSection
        _Gaze = new() { Header = LanguageService.Instance["Gaze"] };
    readonly CollapsibleSection
        _Speed = new() { Header = LanguageService.Instance["Speed"] };
    readonly CollapsibleSection
        _CoachingSession = new() { Header = LanguageService.Instance["Coaching Session"] };
    readonly CollapsibleSection
        _Permissions = new() { Header = LanguageService.Instance["Required Permissions"] };
    /// <summary>
    /// Each of these labels becomes the collapsible content of the matching section, which is
    /// assigned in the constructor.
    /// </summary>
    readonly Label
        _OverviewLabel = new()
        {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 16,
        },
        _VolumeLabel = new()
        {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 16,
        },
        _GazeLabel = new()
        {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 16,
        },
        _SpeedLabel = new()
        {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 16,
        },
        _CoachingSessionLabel = new()
        {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 16,
        },
        _PermissionsLabel = new()
        {
            HorizontalTextAlignment = TextAlignment.Start,
            FontSize = 16,
        };
    /// <summary>
    /// The two option buttons sit in _OptionsLayout. _Dismiss is added to the grid only when
    /// ShowOptions becomes false.
    /// </summary>
    readonly CommonButton _TryAnotherTime = new()
        { Text = LanguageService.Instance["Maybe Later"], ForegroundColor = Colors.Red, ButtonType = CommonButtonType.Text, MaximumHeightRequest = 60 };
    readonly CommonButton _BeginCoaching = new()
        { Text = LanguageService.Instance["Begin Coaching"], ForegroundColor = ColorUtils.AppColor("CaldanexBlue"), ButtonType = CommonButtonType.Text, MaximumHeightRequest = 60 };
    readonly CommonButton _Dismiss = new()
        { Text = LanguageService.Instance["Dismiss"], ForegroundColor = ColorUtils.AppColor("CaldanexBlue"), ButtonType = CommonButtonType.Text, MaximumHeightRequest = 60 };
    
    /// <summary>
    /// The Auto column sizes to "Maybe Later", and the Star column gives "Begin Coaching" the rest
    /// of the width.
    /// </summary>
    readonly Grid _OptionsLayout = new Grid
    {
        ColumnDefinitions = Columns.Define
        (
            Auto, Star
        ),
        ColumnSpacing = 0,
    }
    ;
    
    /// <summary>
    /// Either callback may be null, because both are invoked with ?.Invoke. The handlers for these
    /// two buttons do not close the popup themselves.
    /// </summary>
    public VideoCoachingPopupInstructions(Action maybeLater, Action beginCoaching)
    {
        _Title.HorizontalTextAlignment = TextAlignment.Center;
        _Title.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span
                {
                    // The newline puts the smaller "How it works" span on a second line within the
                    // same label.
                    Text = LanguageService.Instance["Video Coaching"] + "\n",
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16,
                },
                new Span
                {
                    Text = LanguageService.Instance["How it works"],
                    FontAttributes = FontAttributes.None,
                    FontSize = 13,
                },
            },
        };
        _ContentLayout.Add(_Title.Center().Row(0));
        // The stack shows Overview, Gaze, Volume, Speed, Coaching Session, Permissions, in that
        // order, inside a vertical ScrollView so long text stays within the Star row.
        _ContentLayout.Add(new ScrollView
        {
            Orientation = ScrollOrientation.Vertical,
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Children =
                {
                    _Overview,
                    _Gaze,
                    _Volume,
                    _Speed,
                    _CoachingSession,
                    _Permissions,
                },
            },
        }.Row(1));
        
        // Hands each label to its section, and the section decides when the label is shown.
        _Overview.CollapseContent = _OverviewLabel;
        _Gaze.CollapseContent     = _GazeLabel;
        _Volume.CollapseContent   = _VolumeLabel;
        _Speed.CollapseContent    = _SpeedLabel;
        _CoachingSession.CollapseContent = _CoachingSessionLabel;
        _Permissions.CollapseContent = _PermissionsLabel;
        
        _OptionsLayout.Add(_TryAnotherTime.Column(0));
        _OptionsLayout.Add(_BeginCoaching.Column(1));
        
        // Added directly here because ShowOptions starts at its default of true, so no property
        // change fires during construction to add this row.
        _ContentLayout.Add(_OptionsLayout.Row(2));
        
        _TryAnotherTime.Clicked += (s, e) =>
        {
            maybeLater?.Invoke();
        };
        _BeginCoaching.Clicked += (s, e) =>
        {
            beginCoaching?.Invoke();
        };
        // Pops the modal first, then sets ShowOptions back to true, so the next showing of this
        // same instance has the option buttons and expanded sections again.
        _Dismiss.Clicked += async (s,e) =>
        {
            await Navigation.PopModalAsync();
            // This raises a property change only if the value was false, because setting the same
            // value does nothing.
            ShowOptions = true;
        };
        
        PopupStyle   = PopupStyle.Center;
        PopupContent = _ContentLayout;
        
        // Runs after the sections and labels are wired, and fills each label's formatted text.
        SetupInstructions();
    }
    
    /// <summary>
    /// Each setup method writes only its own label, so the call order does not change the result.
    /// </summary>
    void SetupInstructions()
    {
        OverviewSetup();
        GazeSetup();
        VolumeSetup();
        SpeedSetup();
        CoachingSessionSetup();
        PermissionsSetup();
    }
    
    /// <summary>
    /// Builds localized sentences with untranslated "\n\n" spans between them, which leave a blank
    /// line between paragraphs.
    /// </summary>
    void OverviewSetup()
    {
        _OverviewLabel.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = LanguageService.Instance["The video coaching feature is here to help you practice for your big speeches."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["By monitoring your speech volume, eye gaze, and reading speed we are able to help you practice your public speaking skills."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["Explore each section below to learn more about how video coaching works."],
                },
            },
        };
    }
    
    /// <summary>
    /// Three localized paragraphs about facing forward, separated by blank-line spans.
    /// </summary>
    void GazeSetup()
    {
        _GazeLabel.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = LanguageService.Instance["A professional public speaker aims to keep the audience engaged by facing forward, and continously making eye contact with different audience members."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["As you practice a speech using video coaching, the system will alert you when you are not facing forward, and will deduct points in your performance with each offence."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["The system is able to do this by a using an on-device machine learning model that is able to keep track of your facial position in 2D space and give us the coordinates. We then take those coordinates and evaluate whether or not you are facing forward and standing center of the camera viewport."],
                },
            },
        };
    }
    
    /// <summary>
    /// Three localized paragraphs about voice volume, built the same way as the other sections.
    /// </summary>
    void VolumeSetup()
    {
        _VolumeLabel.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = LanguageService.Instance["A professional public speaker aims to project their voice such that event audience members in the back of the room are able to clearly hear their voice."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["As you practice a speech using video coaching, the system will use the built-in microphone to gauge how loud you are. And will deduct points when you are speaking too softly or are on the verge of screaming."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["Remember, the idea is that folks in the back can hear you clearly, however, not to such an extent you are bursting front row members eardrums."],
                },
            },
        };
    }
    
    /// <summary>
    /// The span between the two localized parts uses the FontAwesomeSolid family at size 16 with
    /// the literal text "gear", which is not passed through LanguageService.
    /// </summary>
    void SpeedSetup()
    {
        _SpeedLabel.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = LanguageService.Instance["A professional public speaker aims to always keep a consistent pace throughout their speech. As to not overwhelm the audience with too much information, while also not boring them by speaking too slowly."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["Here you are in the pilot seat, tap the settings icon "],
                },
                new Span
                {
                    Text = "gear",
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 16,
                },
                new Span
                {
                    Text = LanguageService.Instance[" in the bottom right of the screen and adjust the 'Teleprompter Scroll Speed' to fit your style."],
                },
            },
        };
    }
    
    /// <summary>
    /// Alternates localized text with FontAwesomeSolid spans holding the literal names gear, xmark,
    /// list and ellipsis-vertical, which are not translated, so that each name sits inline in a
    /// sentence.
    /// </summary>
    void CoachingSessionSetup()
    {
        _CoachingSessionLabel.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = LanguageService.Instance["If everything in the previous sections sounds good to you, and are ready to give this feature a go, this section will go over how to do just that!"],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["First, you will want to head over to the settings section by tapping the settings icon "],
                },
                new Span
                {
                    Text = "gear",
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 16,
                },
                new Span
                {
                    Text = LanguageService.Instance[" on the bottom right of the screen."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["Then, tap the 'New' button, fill out the speech form, tap on 'Save', and close the settings by tapping on the "],
                },
                new Span
                {
                    Text = "xmark",
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 16,
                },
                new Span
                {
                    Text = LanguageService.Instance[" icon on the top right."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["With that, you are now able to begin a coaching session. Tap on the 'Start Session' button on the bottom center of the screen. Select the speech you would like to practice, and the system will guide you from there."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["When you want to end a session, simply tap 'End Session' button on bottom center of screen. Or close out by tapping "],
                },
                new Span
                {
                    Text = "xmark",
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 16,
                },
                new Span
                {
                    Text = LanguageService.Instance[" icon on the top right."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["If you would like to review past sessions, you are able to do so by tapping the "],
                },
                new Span
                {
                    Text = "list",
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 16,
                },
                new Span
                {
                    Text = LanguageService.Instance[" button on the bottom left of the screen. This will bring up your past sessions, from there you may review video/audio recordings or delete the past session by tapping the "],
                },
                new Span
                {
                    Text = "ellipsis-vertical",
                    FontFamily = "FontAwesomeSolid",
                    FontSize = 16,
                },
                new Span
                {
                    Text = LanguageService.Instance[" button and bringing up the options menu."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["For best results, place phone about 2-3 feet away from your face, and practice in a quiet area."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["All video coaching session data is stored on device, and not synced to the cloud. It will be erased from the app on app removal, or client switching."],
                },
            },
        };
    }
    
    /// <summary>
    /// Each permission name is a localized span in the MuliSemiBold family, followed by a localized
    /// explanation.
    /// </summary>
    void PermissionsSetup()
    {
        _PermissionsLabel.FormattedText = new FormattedString
        {
            Spans =
            {
                new Span
                {
                    Text = LanguageService.Instance["In order for this feature to work properly we require certain permissions."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["Camera:"],
                    FontFamily = "MuliSemiBold",
                },
                new Span
                {
                    Text = LanguageService.Instance[" we need to use the camera to display a live camera feed during a video coaching session, and save a copy for you to review at a later time."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["Microphone:"],
                    FontFamily = "MuliSemiBold",
                },
                new Span
                {
                    Text = LanguageService.Instance[" we need to use the microphone to track your speech volume during a video coaching session, and save a copy for you to review at a later time."],
                },
                new Span{ Text = "\n\n" },
                new Span
                {
                    Text = LanguageService.Instance["Vibrate:"],
                    FontFamily = "MuliSemiBold",
                },
                new Span
                {
                    Text = LanguageService.Instance[" we need the ability to vibrate in order to give haptic feedback during a coahing session as a physical way to alert you that you may be loosing points and adjustment is needed."],
                },
            },
        };
    }
    
    /// <summary>
    /// Runs for every property change on the page, so the name check limits the swap to
    /// ShowOptions.
    /// </summary>
    protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);

        if (propertyName == ShowOptionsProperty.PropertyName)
        {
            // Removes both possible bottom rows before adding one back, so repeated changes never
            // leave two controls in row 2. Removing a view that is not present does nothing.
            _ContentLayout.Remove(_Dismiss);
            _ContentLayout.Remove(_OptionsLayout);

            // ShowOptions true expands every section, and false collapses them all.
            _Overview.IsCollapsed = !ShowOptions;
            _Gaze.IsCollapsed     = !ShowOptions;
            _Volume.IsCollapsed   = !ShowOptions;
            _Speed.IsCollapsed    = !ShowOptions;
            _CoachingSession.IsCollapsed = !ShowOptions;
            _Permissions.IsCollapsed = !ShowOptions;

            // True restores the two option buttons, and false shows the single Dismiss button in
            // the same row.
            if (ShowOptions)
                _ContentLayout.Add(_OptionsLayout.Row(2));
            else
                _ContentLayout.Add(_Dismiss.Row(2));
        }
    }

    /// <summary>
    /// Defaults to true, which matches the options row added in the constructor.
    /// </summary>
    public static readonly BindableProperty ShowOptionsProperty =
        BindableProperty.Create(nameof(ShowOptions), typeof(bool), typeof(VideoCoachingPopupInstructions),
            defaultValue: true, defaultBindingMode: BindingMode.OneWay
        );
}
