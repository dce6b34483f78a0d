/*
 * Renders one learning-plan step in one of three shapes, chosen in Setup from the bound
 * LearningPlanStep. A step with LPShort set gets a logo-and-name header above an HTML description,
 * a step whose intType is 0 gets a bare HTML web view, and any other step gets a tappable card.
 * Setup runs on Loaded and again whenever any of the three bindable properties changes, each time
 * replacing Content. Both web-view shapes report their rendered height back from script and store
 * it in the step's uiHeight. Card taps either pass the step to Tapped or show the step's
 * conditions in a popup.
 */
using static CommunityToolkit.Maui.Markup.GridRowsColumns;
using CommunityToolkit.Maui.Markup;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls.Shapes;
using Aspire.Plugin;

namespace Aspire.Common.Views;

public class LearningPlanStepView : ContentView
{
    /// <summary>
    /// Invoked only for a tap on a card whose step has access, after the press animation finishes;
    /// when null, such taps only animate.
    /// </summary>
    public Action<LearningPlanStep> Tapped;

    /// <summary>
    /// Assigning a step rebuilds Content through Setup, discarding whatever shape was shown before.
    /// </summary>
    public static readonly BindableProperty LearningPlanStepProperty = BindableProperty.Create(
    propertyName: "LearningPlanStepProperty",
    returnType: typeof(LearningPlanStep),
    declaringType: typeof(LearningPlanStepView),
    defaultBindingMode: BindingMode.TwoWay,
    propertyChanged: (bindable, oldval, newval) =>
    {
        (bindable as LearningPlanStepView)?.Setup();
    });

    /// <summary>
    /// Colour for text, icons and the progress ring on the card and in both popups. It is copied
    /// into controls when they are built, so a change triggers a full rebuild.
    /// </summary>
    public static readonly BindableProperty ContentColorProperty = BindableProperty.Create(
        propertyName: "ContentColorProperty",
        returnType: typeof(Color),
        declaringType: typeof(LearningPlanStepView),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, oldval, newval) =>
        {
            (bindable as LearningPlanStepView).Setup();
        });

    /// <summary>
    /// Background of the card and of both popups; a change also rebuilds Content.
    /// </summary>
    public static readonly BindableProperty CardColorProperty = BindableProperty.Create(
        propertyName: "CardColorProperty",
        returnType: typeof(Color),
        declaringType: typeof(LearningPlanStepView),
        defaultBindingMode: BindingMode.TwoWay,
        propertyChanged: (bindable, oldval, newval) =>
        {
            (bindable as LearningPlanStepView).Setup();
        });

    public LearningPlanStep LearningPlanStep
    {
        get => (LearningPlanStep)GetValue(LearningPlanStepProperty);
        set => SetValue(LearningPlanStepProperty, value);
    }

    public Color ContentColor
    {
        get => (Color)GetValue(ContentColorProperty);
        set => SetValue(ContentColorProperty, value);
    }

    public Color CardColor
    {
        get => (Color)GetValue(CardColorProperty);
        set => SetValue(CardColorProperty, value);
    }

    /// <summary>
    /// Building on Loaded covers a step that was assigned before the view joined the visual tree,
    /// as well as one assigned afterwards.
    /// </summary>
    public LearningPlanStepView()
	{
        Loaded += LearningPlanStepView_Loaded;
	}

    private void LearningPlanStepView_Loaded(object sender, EventArgs e)
    {
        Setup();
    }

    private void Setup()
    {
        // With no step there is nothing to draw, and the builders below read LearningPlanStep
        // without further null checks.
        if (LearningPlanStep == null)
            return;

        // Order matters: LPShort takes precedence over intType, so a step with LPShort set and
        // intType 0 still gets the page header.
        if (LearningPlanStep.LPShort != null)
        {
            Content = PageHeader();
            return;
        }

        if (LearningPlanStep.intType == 0)
        {
            Content = Header();
            return;
        }

        Content = LearningPlanCard();
    }

    private VerticalStackLayout PageHeader()
    {
        if (LearningPlanStep == null)
            return new VerticalStackLayout();

        // The HTML colours follow dark mode as it is at build time; a later toggle only takes
        // effect on the next rebuild.
        var backgroundColor = SessionService.IsDarkModeOn == true ? "black" : "white";
        var textColor = SessionService.IsDarkModeOn == true ? "white" : "black";

        var webView = new HybridWebView
        {
            HeightRequest = DeviceInfo.Current.Platform == DevicePlatform.iOS ? 90 : LearningPlanStep.uiHeight,
            Source = new HtmlWebViewSource
            {
                Html = $@"
<html>
    <head>
        <meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/>
    </head>
    <body style=""font-family:sans-serif; background-color: {backgroundColor}; color: {textColor}; overflow-y: scroll !important;"">
        {LearningPlanStep?.LPShort?.strDescription ?? ""}
        <script>
            var cssCleanupInterval = setInterval(function () {{
                if (document.readyState == 'complete') {{
                    clearInterval(cssCleanupInterval);
                                
                    var allImages = document.getElementsByTagName('img');
                    for (var i = 0; i < allImages.length; i++) {{
                        var originalSource = allImages[i].src;
                        allImages[i].src = 'https://{SessionService.CurrentClientDomain}' + originalSource;
                    }}

                    setTimeout(() => {{  
                        var body = document.body,
                        html = document.documentElement;
                        var height = Math.max( body.scrollHeight, body.offsetHeight, html.clientHeight, html.scrollHeight, html.offsetHeight );
                        invokeCSharpAction(height);
                    }}, 250);
                }}
            }}, 100);
        </script>
    </body>
</html>"
            }
        };

        // The height arrives as text, and empty or non-numeric data is ignored. It is saved on the
        // step on the main thread, so a later rebuild starts at the measured size, but it is
        // applied to this web view only on Android.
        webView.JSInvokedCSharp += (s, e) =>
        {
            if (string.IsNullOrEmpty(e.Data))
                return;

            var isHeightParsed = double.TryParse(e.Data, out double height);
            if (isHeightParsed)
                MainThread.BeginInvokeOnMainThread(() => {
                if (LearningPlanStep != null)
                    LearningPlanStep.uiHeight = height;

                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                        webView.HeightRequest = height;
                });
        };

        // Side margins of 8 and a spacing of 8 separate the header row from the description below
        // it.
        return new VerticalStackLayout()
        {
            Margin = new Thickness(8,0,8,0),
            Spacing = 8,
            Children =
            {
                new PageHeaderView()
                {
                    // A missing logo or name becomes an empty string, which equals
                    // PageHeaderView's default, so no change callback fires there.
                    ImageURL = LearningPlanStep?.LPShort?.strLogo ?? "",
                    Name = LearningPlanStep?.LPShort?.strName ?? "",
                },
                webView
            }
        };
    }

    /// <summary>
    /// Uses the same measuring scheme as PageHeader, but renders the step's name as the HTML body
    /// on a transparent background. The height is fixed at 120 on iOS, and the web view is returned
    /// on its own.
    /// </summary>
    private View Header()
    {
        var backgroundColor = SessionService.IsDarkModeOn == true ? "black" : "white";
        var textColor = SessionService.IsDarkModeOn == true ? "white" : "black";

        var webView = new HybridWebView
        {
            BackgroundColor = Colors.Transparent,
            HeightRequest = DeviceInfo.Current.Platform == DevicePlatform.iOS ? 120 : LearningPlanStep.uiHeight,
            Source = new HtmlWebViewSource
            {
                Html = $@"
<html>
    <head>
        <meta name='viewport' content='width=device-width,initial-scale=1,maximum-scale=1'/>
    </head>
    <body style=""font-family:sans-serif; background-color: {backgroundColor}; color: {textColor}; overflow-y: scroll !important;"">
        {LearningPlanStep?.strName ?? ""}
        <script>
            var cssCleanupInterval = setInterval(function () {{
                if (document.readyState == 'complete') {{
                    clearInterval(cssCleanupInterval);
                                
                    var allImages = document.getElementsByTagName('img');
                    for (var i = 0; i < allImages.length; i++) {{
                        var originalSource = allImages[i].src;
                        allImages[i].src = 'https://{SessionService.CurrentClientDomain}' + originalSource;
                    }}

                    setTimeout(() => {{  
                        var body = document.body,
                        html = document.documentElement;
                        var height = Math.max( body.scrollHeight, body.offsetHeight, html.clientHeight, html.scrollHeight, html.offsetHeight );
                        invokeCSharpAction(height);
                    }}, 250);
                }}
            }}, 100);
        </script>
    </body>
</html>"
            }
        };

        webView.JSInvokedCSharp += (s, e) =>
        {
            if (string.IsNullOrEmpty(e.Data))
                return;

            var isHeightParsed = double.TryParse(e.Data, out double height);
            if (isHeightParsed)
                MainThread.BeginInvokeOnMainThread(() => {
                if (LearningPlanStep != null)
                    LearningPlanStep.uiHeight = height;

                    if (DeviceInfo.Current.Platform == DevicePlatform.Android)
                        webView.HeightRequest = height;
                });
        };

        return webView;
    }

    /// <summary>
    /// Builds a three-column card: the name as HTML text fills the remaining width, followed by a
    /// 30-wide action control chosen by intType and a 30-wide status icon. Corner radius comes from
    /// the CardCornerRadius value read through RUtils.
    /// </summary>
    private Border LearningPlanCard()
    {
        // For past-due steps the status icon carries its own tap handler, separate from the
        // card's.
        var statusIcon = DetermineLPCardStatus();

        var border = new Border
        {
            BackgroundColor = CardColor,
            Stroke = Microsoft.Maui.Graphics.Colors.Transparent,
            Padding = 8,
            Margin = new Thickness(8,0,0,0),
            Content = new Grid
            {
                ColumnDefinitions = Columns.Define(Star, 30, 30),
                ColumnSpacing = 16,
                Children = 
                {
                    new Label
                    {
                        Text = LearningPlanStep?.strName,
                        TextColor = ContentColor,
                        FontSize = 16,
                        FontAttributes = FontAttributes.None,
                        VerticalOptions = LayoutOptions.Center,
                        TextType = TextType.Html
                    }.Column(0),
                    DetermineLPCardActionIcon().Column(1),
                    statusIcon.Column(2)
                }
            },
            StrokeShape = new RoundRectangle
        {
            CornerRadius = RUtils.GetInt("CardCornerRadius")
        }
        };
        
        border.TapGesture(async () =>
        {
            // Only steps with access animate and notify. The two 62 ms scale steps run in
            // sequence, so Tapped fires after the card is back to full size. Steps without access
            // instead show their conditions HTML in a popup anchored to the card.
            if (LearningPlanStep != null && LearningPlanStep.hasAccess)
            {
                await border.ScaleTo(0.95, 62);
                await border.ScaleTo(1, 62);
                Tapped?.Invoke(LearningPlanStep);
            }
            else
            {
                var popupPrompt = new Popup
                {
                    Color = CardColor,
                    Content = new Label
                    {
                        Text = LearningPlanStep?.strConditions ?? "",
                        TextType = TextType.Html,
                        TextColor = ContentColor,
                        Padding = 8
                    },
                    Anchor = border
                };
                Application.Current.MainPage.ShowPopup(popupPrompt);
            }
        });

        return border;
    }

    /// <summary>
    /// Maps intType to the middle-column control. Types 1, 2, 6, 8, 9 and 11 to 14 get a circular
    /// progress ring, as does any unlisted value, including the 0 used for a null step. Types 3, 4,
    /// 5, 7, 10 and 15 each get a fixed solid icon of size 25.
    /// </summary>
    private View DetermineLPCardActionIcon()
    {
        int iconSize = 25;
        var type = LearningPlanStep?.intType ?? 0;
        switch (type)
        {
            case 1:
            case 2:
            case 6:
            case 8:
            case 9:
            case 11:
            case 12:
            case 13:
            case 14:
                // The ring is hidden for steps without access, so the row shows only the lock
                // status icon. Its unfilled part uses ContentColor at half alpha.
                return new TalrarelCircularProgress()
                {
                    Progress = GetProgressPercentage(),
                    ProgressColor = ContentColor,
                    ProgressLeftColor = ContentColor.WithAlpha(0.5f),
                    WidthRequest = 40,
                    TextColor = ContentColor,
                    Thickness = 3,
                    IsVisible = LearningPlanStep?.hasAccess ?? false
                };
            case 10:
                return new Image
                {
                    Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Memo_Circle_Info, ContentColor, iconSize),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
            case 5:
                return new Image
                {
                    Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Signature, ContentColor, iconSize),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
            case 3:
                return new Image
                {
                    Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Calendar_Day, ContentColor, iconSize),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
            case 4:
                return new Image
                {
                    Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Memo_Circle_Check, ContentColor, iconSize),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
            case 7:
                return new Image
                {
                    Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Clipboard_Question, ContentColor, iconSize),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
            case 15:
                return new Image
                {
                    Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Video, ContentColor, iconSize),
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
        }

        return new TalrarelCircularProgress()
        {
            Progress = GetProgressPercentage(),
            ProgressColor = ContentColor,
            ProgressLeftColor = ContentColor.WithAlpha(0.5f),
            WidthRequest = 40,
            TextColor = ContentColor,
            Thickness = 3,
            IsVisible = LearningPlanStep?.hasAccess ?? false
        };
    }

    /// <summary>
    /// Derives the ring value from currentProgress text. Any text containing "Completed" gives 100,
    /// and other non-empty text is reduced by StringUtils.GetNumbers and then parsed. Null or empty
    /// text leaves 0, as does a parse that throws, which is also logged. A non-null step is
    /// required; Setup ensures one before any card is built.
    /// </summary>
    private int GetProgressPercentage()
    {
        int progress = 0;

        if (!string.IsNullOrEmpty(LearningPlanStep.currentProgress) && LearningPlanStep.currentProgress.Contains("Completed"))
            progress = 100;
        else if (!string.IsNullOrEmpty(LearningPlanStep.currentProgress))
        {
            try
            {
                progress = int.Parse(StringUtils.GetNumbers(LearningPlanStep.currentProgress));
            }
            catch (Exception e)
            {
                AppLogger.LogError(GetType().Name, nameof(GetProgressPercentage), e);
            }
        }

        return progress;
    }

    /// <summary>
    /// Status precedence: no access shows a lock, then a completed step shows a check in an app
    /// colour, then a non-empty past-due string shows a red warning, and anything else shows a
    /// chevron.
    /// </summary>
    private Image DetermineLPCardStatus()
    {
        var img = new Image
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };

        // Computed for every card, even locked or completed ones; a null expiry date is passed as
        // an empty string.
        string pastDueDate = StringUtils.GetPastDueDateStr(LearningPlanStep.expiresOnDate ?? "");

        int iconSize = 25;
        if (LearningPlanStep.hasAccess == false)
        {
            img.Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Lock, ContentColor, iconSize);
        }
        else if (LearningPlanStep.currentProgress != null && LearningPlanStep.currentProgress.Contains("Completed"))
            img.Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Check, ColorUtils.AppColor("CaldanexBlue"), iconSize);
        else if (!string.IsNullOrEmpty(pastDueDate))
        {
            img.Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Triangle_Exclamation, Colors.Red, iconSize);
            // A tap recomputes the past-due text at that moment and fills the localized
            // PastDueSince format string with it. The popup anchors to the whole step view rather
            // than to the icon.
            img.TapGesture(() =>
            {
                string expirationString = StringUtils.GetPastDueDateStr(LearningPlanStep.expiresOnDate ?? "");
                expirationString = string.Format(LanguageService.Instance["PastDueSince"].ToString(), expirationString);

                var descriptionLabel = new Label
                {
                    Text = expirationString,
                    FontSize = 16,
                    Padding = 8,
                    TextColor = ContentColor,
                    VerticalOptions = LayoutOptions.Center
                };

                var popupPrompt = new Popup
                {
                    Color = CardColor,
                    Content = descriptionLabel,
                    Anchor = this
                };
                Application.Current.MainPage.ShowPopup(popupPrompt);
            });
        }
        else
            img.Source = UIUtils.FontAwesomeSolidIcon(IconSet.fas_Chevron_Right, ContentColor, iconSize);

        return img;
    }
}
