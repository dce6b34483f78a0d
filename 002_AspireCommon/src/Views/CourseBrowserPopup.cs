/*
 * Builds a full-screen overlay that tells the user a course page holds third-party content the app
 * cannot show, and lets them either open it in an external browser or dismiss the message. The
 * constructor builds a rounded card around a three-row grid: a bold title, scrollable
 * instructions, and a bottom row with Cancel and View Content buttons. The two buttons run the
 * caller's callbacks. SetupInstructions fills in the instruction text, with extra lines that
 * depend on the platform. Present only constructs the view, so the caller has to place it on
 * screen.
 */
using Microsoft.Maui.Controls.Shapes;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using Aspire.Common.Components;
using Aspire.Common.Resources;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Markup; 

namespace Aspire.Common.Views;

public class CourseBrowserPopup : ContentView
{
    readonly Microsoft.Maui.Controls.Grid _ContentLayout;
    readonly Microsoft.Maui.Controls.Border _BG;
    readonly Microsoft.Maui.Controls.Label _Title;
    readonly Microsoft.Maui.Controls.Label _Instructions;
    readonly CommonButton _ViewContent;
    readonly CommonButton _Cancel;

    /// <summary>
    /// Either callback may be null, because each is called with ?.Invoke, and a null callback makes
    /// its button do nothing.
    /// </summary>
    public CourseBrowserPopup(Action cancel, Action viewContent)
    {
        // The Auto, Star, Auto rows give the title and the button row their natural height, and
        // the instructions take whatever height is left.
        _ContentLayout = new Microsoft.Maui.Controls.Grid()
        {
            RowDefinitions = Rows.Define(Auto, Star, Auto),
            RowSpacing = 16
        }.Fill();

        // The 24-unit margin leaves a band of the translucent overlay visible around the card on
        // every side.
        _BG = new Microsoft.Maui.Controls.Border()
        {
            Stroke = Microsoft.Maui.Graphics.Colors.Transparent,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle
            {
                CornerRadius = RUtils.GetInt("PopupPageCornerRadius")
            },
            BackgroundColor = ColorUtils.AppColor("CardColor")
        }
        .Margin(24)
        .Padding(16);

        _Title = new();

        _Instructions = new()
        {
            HorizontalTextAlignment = TextAlignment.Start
        };

        _ViewContent = new()
        {
            Text = LanguageService.Instance["View Content"],
            ForegroundColor = ColorUtils.AppColor("CaldanexBlue"),
            ButtonType = CommonButtonType.Text,
            MaximumHeightRequest = 60
        };

        _Cancel = new()
        {
            Text = LanguageService.Instance["Cancel"],
            ForegroundColor = Microsoft.Maui.Graphics.Colors.Red,
            ButtonType = CommonButtonType.Text
        };

        // This sets the background of the popup view itself, not of the card, so it becomes a
        // 40%-alpha tint over whatever is behind the popup.
        BackgroundColor = Microsoft.Maui.Graphics.Color.FromRgb(86, 86, 84).WithAlpha(0.4f);

        _Title.FormattedText = new()
        {
            Spans =
            {
                new Span
                {
                    Text = LanguageService.Instance["Compatibility Mode"],
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 16
                }
            }
        };

        _ContentLayout.Add(_Title.Center().Row(0));
        // The ScrollView keeps the buttons visible when the instructions are taller than the space
        // left, as they can be on iOS with the extra Safari section.
        _ContentLayout.Add(new ScrollView
        {
            Orientation = ScrollOrientation.Vertical,
            Content = _Instructions
        }.Row(1));

        // The Auto and Star columns keep Cancel at its natural width on the left and let View
        // Content fill the rest of the row.
        _ContentLayout.Add(new Grid
        {
            ColumnDefinitions = Columns.Define(Auto, Star),
            ColumnSpacing = 0,

            Children =
            {
                _Cancel.Column(0),
                _ViewContent.Column(1)
            }
        }.Row(2));

        _BG.Content = _ContentLayout;
        Content = _BG;

        // BeginInvokeOnMainThread queues each callback to run on the UI thread after the click
        // handler returns, instead of running it inside the handler.
        _Cancel.Clicked += (s, e) => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => cancel?.Invoke());
        _ViewContent.Clicked += (s, e) => Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() => viewContent?.Invoke());

        // This runs last because it writes into _Instructions, which must already exist.
        SetupInstructions();
    }

    /// <summary>
    /// Builds the instruction text as an ordered list of spans: the detection notice, how to open
    /// the page, an exit hint for the platform, how to postpone, and on iOS only, a bold Safari
    /// settings section.
    /// </summary>
    void SetupInstructions()
    {
        FormattedString instructionsText = new()
        {
            Spans =
            {
                new Span
                {
                    // Each full English sentence, including its trailing newlines, is the key
                    // passed to the LanguageService indexer.
                    Text = LanguageService.Instance["We have detected third-party content that cannot be displayed in the mobile app.\n\n"],
                    FontSize = 16
                },

                new Span
                {
                    Text = LanguageService.Instance["To view this course page in an external web browser, tap 'View Content'. "],
                    FontSize = 16
                }
            }
        };

        // Only Android and iOS get an exit-button hint, and each names its own button; on any
        // other platform this sentence is left out.
        if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.Android)
        {
            instructionsText.Spans.Add(new Span
            {
                Text = LanguageService.Instance["You can tap the 'X' button to exit the browser at any time.\n\n"],
                FontSize = 16
            });
        }
        else if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
        {
            instructionsText.Spans.Add(new Span
            {
                Text = LanguageService.Instance["You can tap the 'Done' button to exit the browser at any time.\n\n"],
                FontSize = 16
            });
        }

        instructionsText.Spans.Add(new Span
        {
            Text = LanguageService.Instance["If you want to view this course page at a later time, tap 'Cancel' to close this message.\n\n"],
            FontSize = 16
        });

        if (Microsoft.Maui.Devices.DeviceInfo.Current.Platform == Microsoft.Maui.Devices.DevicePlatform.iOS)
        {
            instructionsText.Spans.Add(new Span
            {
                Text = LanguageService.Instance["\n\n\nSafari Settings\n"],
                FontAttributes = FontAttributes.Bold,
                FontSize = 16
            });
            // This span sets no FontSize, so it uses the label's default size, unlike the 16-point
            // spans around it.
            instructionsText.Spans.Add(new Span
            {
                Text = LanguageService.Instance["You may need to toggle the following in order to view this video:\n\n" +
                                                "\tUnder General\n" +
                                                "\tToggle off 'Block Pop-ups'\n\n" +
                                                "\tUnder Privacy & Security\n" +
                                                "\tToggle off 'Prevent Cross-Site Tracking'"]
            });

            instructionsText.Spans.Add(new Span
            {
                Text = LanguageService.Instance["\n\nOpen Safari Settings"],
                TextColor = ColorUtils.AppColor("CaldanexBlue"),
                FontAttributes = FontAttributes.Bold,
            }.TapGesture(() =>
            {
            }));
        }

        // The finished FormattedString is assigned once, after all spans are added.
        _Instructions.FormattedText = instructionsText;
    }

    public static CourseBrowserPopup Present(Action cancel, Action viewContent) => new(cancel, viewContent);

}
