/*
 * Tests the app's own UI helpers in the test process. It checks which font an icon gets from its
 * style prefix. It checks how the theme choice and the portal branding rewrite the app's colour
 * resources and notify registered listeners. It checks how a height posted by a step's web view
 * script reaches both the step and its view. xUnit makes a new instance for each test, so each
 * test gets a fresh ASPIRE_DATA_DIR folder, and Dispose puts the former value back.
 */
using Aspire.Common;
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using Aspire.Common.Utilities;
using Aspire.Common.Views;
using Aspire.Plugin;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Xunit;

namespace Aspire.Tests;

/// <summary>The rules of the app's own UI helpers that its pages rest on: icon fonts, the theme and branding, the web view's bridge.</summary>
public class OwnUiTests : IDisposable
{
    readonly string _dataFolder = Directory.CreateTempSubdirectory("aspire-ownui-").FullName;
    /// <summary>
    /// A null value here means the variable was unset, and passing null back to
    /// SetEnvironmentVariable removes it again.
    /// </summary>
    readonly string? _formerDataFolder = Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR");

    public OwnUiTests()
    {
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", _dataFolder);
        MainThread.UiContext = null;
    }

    // the test run's own folder again, not the person's (~/.aspire), for the tests that follow
    public void Dispose() => Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", _formerDataFolder);

    [Fact]
    public void IconsTakeTheFontOfTheirStylePrefix()
    {
        static string FontOf(IconSet icon) => ((FontImageSource)new IconImage { Icon = icon }.Source).FontFamily;

        Assert.Equal("FontAwesomeSolid", FontOf(IconSet.fas_Bars));
        Assert.Equal("FontAwesomeSharpLight", FontOf(IconSet.fasl_Question));
        Assert.Equal("FontAwesome", FontOf(IconSet.far_Fingerprint));
        // The fab_ brand icon gets FontAwesomeBrands even through FontAwesomeSolidIcon, so the
        // font follows the prefix, not the method called.
        Assert.Equal("FontAwesomeBrands", UIUtils.FontAwesomeSolidIcon(IconSet.fab_42_Group, Colors.Black, 20).FontFamily);
    }

    [Fact]
    public void ThemeChoiceAndPortalBrandingReachTheAppColoursAndTheListeners()
    {
        var app = new Application();
        app.Resources.MergedDictionaries.Add(new Aspire.Resources.Styles.Colors());
        var told = new List<TalrarelMessage>();
        var listener = new object();
        // The listener object is only the registration key; unregistering it at the end keeps it
        // from hearing later tests.
        AppMessagingService.Register(listener, (_, message) => told.Add(message.Value));
        string Hex(string key) => key.AppColor().ToArgbHex();

        // With the system theme off, the dark flag alone decides, so UserAppTheme becomes Dark.
        SessionService.IsSystemTheme = false;
        SessionService.IsDarkModeOn = true;
        UIUtils.CheckAppTheme();

        Assert.Equal(AppTheme.Dark, app.UserAppTheme);
        Assert.Equal(("#FFFFFF", "#363638"), (Hex("TextColor"), Hex("CardColor")));
        Assert.Contains(told, message => message.ControlId == nameof(UIUtils) && message.MessageType == "theme-changed");

        // Dark mode is still on, so the dark card colour applies at once; the light text colour
        // shows only after switching to light mode.
        UIUtils.SyncStyles(new AppCustomization { CardBackgroundColorDarkMode = "#445566", TextColorLightMode = "#112233", PrimaryAccentColor = "#778899", GlobalCardCornerRadius = 4 });

        Assert.Equal(("#445566", "#778899", 4), (Hex("CardColor"), Hex("Primary"), RUtils.GetInt("CardCornerRadius")));

        SessionService.IsDarkModeOn = false;
        UIUtils.CheckAppTheme();

        Assert.Equal(("#112233", "#ECF4FF"), (Hex("TextColor"), Hex("CardColor")));

        // With the system theme on, UserAppTheme stays Unspecified, and the platform's Dark brings
        // back the branded dark card colour.
        SessionService.IsSystemTheme = true;
        app.SetPlatformAppTheme(AppTheme.Dark);
        UIUtils.CheckAppTheme();

        Assert.Equal((AppTheme.Unspecified, "#445566"), (app.UserAppTheme, Hex("CardColor")));
        AppMessagingService.Unregister(listener);
    }

    [Fact]
    public void APageScriptMessageReachesThePageThroughTheWebViewBridge()
    {
        var step = new LearningPlanStep { uiHeight = 90, LPShort = new LearningPlanShort { strName = "Onboarding", strDescription = "<p>Welcome</p>" } };
        var stepView = new LearningPlanStepView { LearningPlanStep = step };
        var description = ((VerticalStackLayout)stepView.Content).Children.OfType<HybridWebView>().Single();
        Assert.Contains("invokeCSharpAction(height)", ((HtmlWebViewSource)description.Source).Html);

        // What the page's script passes to invokeCSharpAction: the height of its content.
        description.HandleScriptReceived("412");

        // The string "412" replaces the starting height of 90 on both the step and the view.
        Assert.Equal((412d, 412d), (step.uiHeight, description.HeightRequest));
    }
}
