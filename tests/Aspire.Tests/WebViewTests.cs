// HybridWebView on Android: the handler the app registers joins the page's script to the view.
using Aspire.Common;
using Aspire.Common.Models;
using Aspire.Common.Views;
using Aspire.Plugin;
using Aspire.Platforms.Android.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Hosting;
using Microsoft.Maui.Hosting;
using Xunit;

namespace Aspire.Tests;

public sealed class WebViewTests : IDisposable
{
    /// <summary>
    /// Each test instance gets its own empty temporary directory, which Dispose deletes together
    /// with anything written into it.
    /// </summary>
    readonly string folder = Directory.CreateTempSubdirectory("aspire-webview-").FullName;
    /// <summary>
    /// The previous value is kept so that Dispose can restore it, even when the variable was unset.
    /// </summary>
    readonly string? dataFolder = Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR");
    /// <summary>
    /// Application.Current is process-wide, so the value from before the test is captured here and
    /// put back in Dispose.
    /// </summary>
    readonly Application? application = Application.Current;

    sealed class Activation : IActivationState { }

    public WebViewTests()
    {
        // Points the data directory at the temporary folder before any application is built.
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", folder);
        MainThread.UiContext = null;
    }

    public void Dispose()
    {
        Application.Current = application;
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", dataFolder);
        // The delete is recursive, so files the app created under the data folder do not block it.
        Directory.Delete(folder, true);
    }

    [Fact]
    public void PageScriptMessageThroughTheRegisteredBridgeReachesTheStepView()
    {
        // The handlers ConfigureAspireMaui registers, on a plain application (AspireApp would hook process-wide exception logging).
        var builder = MauiApp.CreateBuilder();
        builder.UseMauiApp<Application>().ConfigureAspireMaui<Application>();
        var app = (Application)builder.Build().Services.GetRequiredService<IApplication>();
        // The starting height of 90 differs from the 412 sent later, so the assertion can only
        // pass if the message changed it.
        var step = new LearningPlanStep { uiHeight = 90, LPShort = new LearningPlanShort { strName = "Onboarding", strDescription = "<p>Welcome</p>" } };
        var stepView = new LearningPlanStepView { LearningPlanStep = step };
        app.MainPage = new ContentPage { Content = stepView };
        ((IWindow)app.OpenWindow(new Activation())).Created();

        // Single throws unless the layout holds exactly one HybridWebView.
        var description = ((VerticalStackLayout)stepView.Content).Children.OfType<HybridWebView>().Single();
        var handler = Assert.IsType<HybridWebViewHandler>(description.Handler);
        // The page's script calls invokeCSharpAction(height), which calls csharpBridge.invokeAction.
        handler.PlatformView.CallJavascriptInterface(HybridWebView.BridgeName, "invokeAction", "412");

        // The tuple compare checks that the string "412" reached both the model and the view as
        // the number 412.
        Assert.Equal((412d, 412d), (step.uiHeight, description.HeightRequest));
    }
}
