using System.Globalization;
using System.Net;
using System.Text;
using Aspire.Common.Components;
using Aspire.Common.Helpers;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using CommunityToolkit.Maui.Behaviors;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Storage;
using Microsoft.Maui.Controls.Shapes;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using static CommunityToolkit.Maui.Markup.GridRowsColumns;

namespace Aspire.Common.Utilities;

public static class UIUtils
{
    // IconSet names start with the Font Awesome style prefix; the aliases are the fonts registered in AppBuilderExtensions.
    // The sharp prefixes come first: "fas_" would not match them, but the order keeps the table readable.
    static readonly (string Prefix, string FontFamily)[] _IconFonts =
    {
        ("fass_", "FontAwesomeSharpSolid"),
        ("fasr_", "FontAwesomeSharpRegular"),
        ("fasl_", "FontAwesomeSharpLight"),
        ("fas_", "FontAwesomeSolid"),
        ("far_", "FontAwesome"),
        ("fal_", "FontAwesomeLight"),
        ("fat_", "FontAwesomeThin"),
        ("fad_", "FontAwesomeDuotone"),
        ("fab_", "FontAwesomeBrands"),
    };

    // Theme-dependent resource keys: the key the views read, then its light and its dark value.
    static readonly (string Key, string Light, string Dark)[] _ThemeColors =
    {
        ("CardColor", "CardLight", "CardDark"),
        ("SlideOutColor", "SlideOutLight", "SlideOutDark"),
        ("FABBrush", "FABBrushLight", "FABBrushDark"),
        ("PopupColor", "PopupLight", "PopupDark"),
        ("PageColor", "PageLight", "PageDark"),
        ("TextColor", "TextLight", "TextDark"),
        ("SecondaryColor", "SecondaryLight", "SecondaryDark"),
        ("DisabledColor", "DisabledLight", "DisabledDark"),
        ("BottomNavSelected", "BottomNavSelectedLight", "BottomNavSelectedDark"),
    };

    /// <summary>
    /// The first matching prefix wins. A name with no known prefix falls back to the regular
    /// "FontAwesome" family. iconName must not be null.
    /// </summary>
    public static string GetFontFamily(string iconName)
    {
        foreach (var (prefix, fontFamily) in _IconFonts)
        {
            if (iconName.StartsWith(prefix, StringComparison.Ordinal))
                return fontFamily;
        }
        return "FontAwesome";
    }

    /// <summary>
    /// The family comes from the enum name's prefix, not always the solid one, and the glyph comes
    /// from the enum's description.
    /// </summary>
    public static FontImageSource FontAwesomeSolidIcon(IconSet icon, Color color, double size)
    {
        return new FontImageSource
        {
            FontFamily = GetFontFamily(icon.ToString()),
            Glyph = EnumHelper.GetEnumDescription(icon),
            Color = color,
            Size = size
        };
    }

    public static View HorizontalLine(Color? color = null, string? text = null)
    {
        var lineColor = color ?? ColorUtils.AppColor("SecondaryColor");
        // Without text this is a single full-width line. With text it is line, label, line, and
        // the two star columns split the width left over around the label.
        if (string.IsNullOrEmpty(text))
        {
            return new BoxView { Color = lineColor, HeightRequest = 1, HorizontalOptions = LayoutOptions.Fill };
        }

        return new Grid
        {
            ColumnDefinitions = Columns.Define(Star, Auto, Star),
            ColumnSpacing = 8,
            Children =
            {
                new BoxView { Color = lineColor, HeightRequest = 1 }.CenterVertical().Column(0),
                new Label { Text = text, TextColor = lineColor, FontSize = 14 }.Center().Column(1),
                new BoxView { Color = lineColor, HeightRequest = 1 }.CenterVertical().Column(2)
            }
        };
    }

    public static Border AngularLookingIconButton(IconSet icon, string colorResourceKey, string text = "", Color? textColor = null)
    {
        var foreground = textColor ?? Colors.White;
        var content = new HorizontalStackLayout { Spacing = 8, HorizontalOptions = LayoutOptions.Center };
        content.Children.Add(new IconImage { Icon = icon, IconColor = foreground, IconSize = 18 }.CenterVertical());
        if (!string.IsNullOrEmpty(text))
        {
            content.Children.Add(new Label { Text = text, TextColor = foreground, FontSize = 16, FontAttributes = FontAttributes.Bold }.CenterVertical());
        }

        var button = new Border
        {
            Padding = new Thickness(16, 8),
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = 8 },
            Content = content
        };
        // Bound as a dynamic resource, so the background follows later changes to that key made by
        // SyncStyles or CheckAppTheme. A plain colour would keep the value it had at creation.
        button.SetDynamicResource(VisualElement.BackgroundColorProperty, colorResourceKey);
        return button;
    }

    public static Grid StatusLabel(IconSet icon, string text, Color color)
    {
        return new Grid
        {
            ColumnDefinitions = Columns.Define(Auto, Star),
            ColumnSpacing = 6,
            Children =
            {
                new IconImage { Icon = icon, IconColor = color, IconSize = 14 }.CenterVertical().Column(0),
                new Label { Text = text, TextColor = color, FontSize = 14 }.CenterVertical().Column(1)
            }
        };
    }

    public static Border Alert(string title, string message, Action onOK, string OkLabel)
    {
        var ok = new CommonButton
        {
            Text = OkLabel,
            ButtonType = CommonButtonType.Outlined,
            ForegroundColor = ColorUtils.AppColor("TextColor")
        };
        // A null onOK is allowed; the button then does nothing.
        ok.Clicked += (_, _) => onOK?.Invoke();

        var alert = new Border
        {
            Padding = 16,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = RUtils.GetInt("PopupPageCornerRadius") },
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Children =
                {
                    new Label { Text = title, FontSize = 18, FontAttributes = FontAttributes.Bold, TextColor = ColorUtils.AppColor("TextColor") },
                    new Label { Text = message, FontSize = 14, TextColor = ColorUtils.AppColor("TextColor") },
                    ok.End()
                }
            }
        };
        // PopupColor is one of the theme keys CheckAppTheme rewrites, so the alert changes colour
        // with the theme.
        alert.SetDynamicResource(VisualElement.BackgroundColorProperty, "PopupColor");
        return alert;
    }

    public static Border TakeLPStepVideoAlert(IStatusReadyPage host, int stepId, string title, IconSet icon, Action onCancel, Action onRecord)
    {
        var language = LanguageService.Instance;
        var cancel = new CommonButton { Text = language["Cancel"], ButtonType = CommonButtonType.Outlined, ForegroundColor = ColorUtils.AppColor("TextColor") };
        var record = new CommonButton { Text = language["Record Response"], Icon = icon, ButtonType = CommonButtonType.Filled, ForegroundColor = Colors.White, BackgroundColor = ColorUtils.AppColor("CaldanexBlue") };
        cancel.Clicked += (_, _) => onCancel?.Invoke();
        record.Clicked += (_, _) => onRecord?.Invoke();

        var alert = new Border
        {
            Padding = 16,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = RUtils.GetInt("PopupPageCornerRadius") },
            AutomationId = $"{stepId}",
            Content = new VerticalStackLayout
            {
                Spacing = 12,
                Children =
                {
                    new IconImage { Icon = icon, IconColor = ColorUtils.AppColor("TextColor"), IconSize = 30 }.CenterHorizontal(),
                    new Label { Text = title, FontSize = 18, FontAttributes = FontAttributes.Bold, HorizontalTextAlignment = TextAlignment.Center, TextColor = ColorUtils.AppColor("TextColor") },
                    new HorizontalStackLayout { Spacing = 12, Children = { cancel, record } }.CenterHorizontal()
                }
            }
        };
        alert.SetDynamicResource(VisualElement.BackgroundColorProperty, "PopupColor");
        return alert;
    }

    public static Border CompanyLogoImage(string url, Color backgroundColor, Color? logoColor = null)
    {
        return new Border
        {
            BackgroundColor = backgroundColor,
            Stroke = logoColor ?? Colors.Transparent,
            StrokeThickness = 0,
            StrokeShape = new RoundRectangle { CornerRadius = RUtils.GetInt("BrandImageCornerRadius") },
            Padding = 16,
            Content = new Image { Source = url, Aspect = Aspect.AspectFit, HeightRequest = 80 }
        };
    }

    public static Shadow GetHandshakeShadow(Color color)
    {
        return new Shadow
        {
            Brush = color,
            Offset = new Point(0, -6),
            Radius = 20,
            Opacity = 0.6f
        };
    }

    public static void SaveCompanyColor(string hex)
    {
        SessionService.BannerColorHex = hex;
    }

    /// <summary>Puts the portal's branding into the app's resources (the keys of Colors.xaml), then applies the theme.</summary>
    public static void SyncStyles(AppCustomization styles)
    {
        var resources = Application.Current?.Resources;
        if (resources is null || styles is null)
            return;

        void SetColor(string key, string hex)
        {
            // A blank or unparsable value leaves the colour already in the resources, so the
            // portal may omit any of these.
            if (!string.IsNullOrWhiteSpace(hex) && Color.TryParse(hex, out var color))
                resources[key] = color;
        }

        SetColor("CardLight", styles.CardBackgroundColorLightMode);
        SetColor("CardDark", styles.CardBackgroundColorDarkMode);
        SetColor("SlideOutLight", styles.SlideOutBackgroundColorLightMode);
        SetColor("SlideOutDark", styles.SlideOutBackgroundColorDarkMode);
        SetColor("FABBrushLight", styles.ButtonShadowColorLightMode);
        SetColor("FABBrushDark", styles.ButtonShadowColorDarkMode);
        SetColor("PopupLight", styles.PopupPageBackgroundColorLightMode);
        SetColor("PopupDark", styles.PopupPageBackgroundColorDarkMode);
        SetColor("TextLight", styles.TextColorLightMode);
        SetColor("TextDark", styles.TextColorDarkMode);
        SetColor("DisabledLight", styles.UnselectedBottomNavBarItemColorLightMode);
        SetColor("DisabledDark", styles.UnselectedBottomNavBarItemColorDarkMode);
        SetColor("BottomNavSelectedLight", styles.SelectedBottomNavBarItemColorLightMode);
        SetColor("BottomNavSelectedDark", styles.SelectedBottomNavBarItemColorDarkMode);
        SetColor("Primary", styles.PrimaryAccentColor);
        SetColor("MoreMenuItemIconColor", styles.MoreMenuIconColor);

        // Unlike the colours, the radii are always overwritten, so a 0 from the portal gives
        // square corners. They are stored as long.
        resources["CardCornerRadius"] = (long)styles.GlobalCardCornerRadius;
        resources["PopupPageCornerRadius"] = (long)styles.GlobalPopupPageCornerRadius;
        resources["BrandImageCornerRadius"] = (long)styles.MoreMenuBrandImageCornerRadius;
        resources["DragPillCornerRadius"] = (long)styles.DraggablePopupTopPillCornerRadius;
        resources["TextInputCornerRadius"] = (long)styles.TextInputCornerRadius;
        resources["MoreMenuZoomedOutCornerRadius"] = (long)styles.MoreMenuZoomedOutCornerRadius;
        resources["TrainingSearchHeaderCornerRadius"] = (long)styles.TrainingSearchHeaderCornerRadius;

        // This must come after the colours are set. CheckAppTheme copies the new Light/Dark values
        // into the keys the views read; without it, the views keep the previous colours.
        CheckAppTheme();
    }

    /// <summary>Applies the chosen theme (system, dark or light) to the app and its theme colours, and tells the listeners.</summary>
    public static void CheckAppTheme()
    {
        var app = Application.Current;
        if (app is null)
            return;

        // Marshalled to the main thread because it changes UserAppTheme and shared resources. The
        // method returns before this has run.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            bool isDark;
            if (SessionService.IsSystemTheme)
            {
                app.UserAppTheme = AppTheme.Unspecified;
                // With UserAppTheme unspecified, RequestedTheme reflects the system setting.
                isDark = app.RequestedTheme == AppTheme.Dark;
            }
            else
            {
                isDark = SessionService.IsDarkModeOn;
                app.UserAppTheme = isDark ? AppTheme.Dark : AppTheme.Light;
            }

            foreach (var (key, light, dark) in _ThemeColors)
            {
                // Copies the light or dark value into the key the views read. When that variant is
                // missing, the key keeps its previous value.
                if (app.Resources.TryGetValue(isDark ? dark : light, out var value))
                    app.Resources[key] = value;
            }

            // Sent only after the resources are updated, so listeners read the new colours.
            AppMessagingService.Send(nameof(UIUtils), "theme-changed", isDark ? AppTheme.Dark : AppTheme.Light);
        });
    }

    public static void CheckAppLanguage()
    {
        // CurrentCulture must be a culture name CultureInfo knows, otherwise it throws.
        LanguageService.Instance.SetCulture(new CultureInfo(SessionService.CurrentCulture));
    }

    public static StatusBarBehavior DetermineStatusBarBehavior(Color? color = null, StatusBarStyle style = StatusBarStyle.Default)
    {
        var isDark = Application.Current?.RequestedTheme == AppTheme.Dark;
        return new StatusBarBehavior
        {
            StatusBarColor = color ?? ColorUtils.AppColor("PageColor"),
            StatusBarStyle = style != StatusBarStyle.Default ? style : isDark ? StatusBarStyle.LightContent : StatusBarStyle.DarkContent
        };
    }

    /// <summary>Asks the person to update the app until they do: the alert comes back each time they return to a page.</summary>
    public static void UpdateAppAlert()
    {
        MainThread.BeginInvokeOnMainThread(async () =>
        {
            var page = Application.Current?.MainPage;
            // NeedsToUpdateApp is read when the queued action runs, not when it is queued.
            if (page is null || !SessionService.NeedsToUpdateApp)
                return;

            var language = LanguageService.Instance;
            // The alert has a single button, so dismissing it always leads to the store link.
            await page.DisplayAlert(language["Update Required"], language["A new version of the app is available. Please update to continue."], language["Update"]);
            await Launcher.Default.OpenAsync($"market://details?id={AppInfo.Current.PackageName}");
        });
    }

    /// <summary>Runs the fingerprint/face check; the answer contains "Success" when the person was recognised.</summary>
    public static async Task<string> InitializeBiometricAuthentication(string reason)
    {
        try
        {
            if (!await CrossFingerprint.Current.IsAvailableAsync())
                return LanguageService.Instance["Biometrics Unavailable"];

            var request = new AuthenticationRequestConfiguration(LanguageService.Instance["BiometricAuth"], string.IsNullOrEmpty(reason) ? LanguageService.Instance["BiometricAuth"] : reason);
            var result = await CrossFingerprint.Current.AuthenticateAsync(request, CancellationToken.None);
            // Failures come back as "Status: message" rather than as an exception.
            return result.Status == FingerprintAuthenticationResultStatus.Succeeded ? "Success" : $"{result.Status}: {result.ErrorMessage}";
        }
        catch (Exception ex)
        {
            AppLogger.LogError(nameof(UIUtils), nameof(InitializeBiometricAuthentication), ex);
            // Exceptions are logged and returned as "Error: ..." text, never rethrown.
            return $"Error: {ex.Message}";
        }
    }

    /// <summary>Saves a file given as base64 (a data: URI prefix is dropped) or as bytes where the person chooses.</summary>
    public static async Task FileSave(IStatusIndicatorManager status, IStatusReadyPage page, string fileName, string extension, string? base64, byte[]? bytes = null)
    {
        try
        {
            if (bytes is null)
            {
                var data = base64 ?? "";
                var comma = data.IndexOf(',');
                // The header is dropped only when the text starts with "data:" and holds a comma,
                // e.g. "data:application/pdf;base64,JVBE" gives "JVBE". With no bytes and a null
                // base64 the result is an empty file. Bad base64 throws FormatException, which the
                // catch reports as a failed download.
                if (data.StartsWith("data:") && comma >= 0)
                    data = data[(comma + 1)..];
                bytes = Convert.FromBase64String(data);
            }

            using var stream = new MemoryStream(bytes);
            // The person picks the location. Cancelling is not a success, so it shows the failure
            // status.
            var result = await FileSaver.Default.SaveAsync($"{fileName}.{extension}", stream, CancellationToken.None);
            if (result.IsSuccessful)
                status.ShowCompletedWithStatus(new WeakReference<IStatusReadyPage>(page), LanguageService.Instance["Saved!"]);
            else
                status.ShowErrorWithStatus(new WeakReference<IStatusReadyPage>(page), LanguageService.Instance["File Download Failed"]);
        }
        catch (Exception ex)
        {
            AppLogger.LogError(nameof(UIUtils), nameof(FileSave), ex);
            status.ShowErrorWithStatus(new WeakReference<IStatusReadyPage>(page), LanguageService.Instance["File Download Failed"]);
        }
    }

    /// <summary>Makes a PDF of an event's attendees on the portal and saves it.</summary>
    public static async Task PrintAttendeeList(IStatusIndicatorManager status, IStatusReadyPage page, ITrainingService training, int eventId)
    {
        status.ShowLoadingWithStatus(new WeakReference<IStatusReadyPage>(page), LanguageService.Instance["Loading"]);

        var list = await training.GetEventAttendeesById(eventId);
        // The heading is the first event's name, or the id as text when there is none.
        var eventName = list.eventData.FirstOrDefault()?.strEventName ?? $"{eventId}";

        var html = new StringBuilder();
        // Every value is HTML-encoded so that names or other fields cannot change the markup.
        html.Append("<html><body><h2>").Append(WebUtility.HtmlEncode(eventName)).Append("</h2>");
        html.Append("<table><tr><th>Name</th><th>Email</th><th>Department</th><th>Title</th><th>Status</th><th>Attendance</th></tr>");
        foreach (var attendee in list.attendees)
        {
            // DispName comes first. Otherwise first and last name are joined; when both are
            // missing this gives " ".
            var name = string.IsNullOrEmpty(attendee.DispName) ? $"{attendee.strFName} {attendee.strLName}" : attendee.DispName;
            html.Append("<tr>");
            foreach (var cell in new[] { name, attendee.strEmail, attendee.strDepartment, attendee.strTitle, attendee.Status, attendee.Attendance })
                html.Append("<td>").Append(WebUtility.HtmlEncode(cell ?? "")).Append("</td>");
            html.Append("</tr>");
        }
        html.Append("</table></body></html>");

        var fileName = $"Attendees-{eventId}";
        var pdf = await training.GetPDFForString(html.ToString(), $"{fileName}.pdf");
        // A null or empty PDF ends with the failure status, and nothing is saved.
        if (pdf is null || pdf.Length == 0)
        {
            status.ShowErrorWithStatus(new WeakReference<IStatusReadyPage>(page), LanguageService.Instance["File Download Failed"]);
            return;
        }

        // The bytes are passed directly, so FileSave skips base64 decoding. For event 42 this
        // saves "Attendees-42.pdf".
        await FileSave(status, page, fileName, "pdf", null, pdf);
    }
}
