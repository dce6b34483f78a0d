// Platform jobs of the Android app through its own classes, on the Android stand-in: pushes and their
// notifications, deep links into MainActivity, the QR scanner's camera view, recording and playing audio.
using Android.App;
using Android.Content;
using Aspire;
using Aspire.Common.Models;
using Aspire.Common.PlatformViews;
using Aspire.Common.PlatformViews.Handlers;
using Aspire.Common.Services;
using Aspire.Platforms.Android.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Xunit;
using SkiaSharp;

namespace Aspire.Tests;

public sealed class AndroidTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("aspire-android-").FullName;
    readonly string? dataFolder = Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR");

    public AndroidTests()
    {
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", folder);
        Screen.Ask = (question, initial, choices) => Task.FromResult<string?>(choices.Contains("Allow") ? "Allow" : null);
    }

    public void Dispose()
    {
        foreach (var activity in ActivityThread.Activities.ToList()) ActivityThread.Destroy(activity);
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", null);
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", dataFolder);
        Directory.Delete(folder, true);
    }

    static Dictionary<string, string> AnnouncementPush(string announcementId, string title, string immediate = "0") => new()
    {
        ["Type"] = "3",
        ["JSONStringExtraData"] = System.Text.Json.JsonSerializer.Serialize(new[]
        {
            new { Type = "3", TypeID = announcementId, JSONStringExtraData = System.Text.Json.JsonSerializer.Serialize(new { title, immediate }) },
        }),
    };

    [Fact]
    public void AnnouncementPushIsShownOnceAndItsTapHandsItsDataToMainActivity()
    {
        var shown = new List<StatusBarNotification>();
        Action<StatusBarNotification> show = shown.Add;
        NotificationManager.Posted += show;
        try
        {
            FirebaseMessaging.Instance.Deliver(AnnouncementPush("41", "Safety week"));
            FirebaseMessaging.Instance.Deliver(AnnouncementPush("41", "Safety week"));

            var notification = Assert.Single(shown);
            Assert.Equal(MainActivity.NOTIFICATION_ID, notification.Id);
            Assert.Equal("Safety week", notification.Notification.Extras.GetString(Notification.ExtraText));

            NotificationManager.Tap(notification);
            Assert.IsType<MainActivity>(Assert.Single(ActivityThread.Activities));
            var tapped = System.Text.Json.JsonSerializer.Deserialize<RemoteNotification>(SessionService.CurrentNotificationData)!;
            Assert.Equal("Safety week", tapped.Body);
            Assert.Equal("41", Assert.Single(System.Text.Json.JsonSerializer.Deserialize<List<RemoteNotification>>(tapped.JSONStringExtraData)!).TypeID);
        }
        finally { NotificationManager.Posted -= show; }
    }

    [Fact]
    public void ImmediateAnnouncementIsShownAgain()
    {
        var shown = new List<StatusBarNotification>();
        Action<StatusBarNotification> show = shown.Add;
        NotificationManager.Posted += show;
        try
        {
            FirebaseMessaging.Instance.Deliver(AnnouncementPush("52", "Office closed", immediate: "1"));
            FirebaseMessaging.Instance.Deliver(AnnouncementPush("52", "Office closed", immediate: "1"));

            Assert.Equal(2, shown.Count);
        }
        finally { NotificationManager.Posted -= show; }
    }

    [Theory]
    [InlineData("https://demo.learnportal.example/l-42", "https://demo.learnportal.example/l-42")]
    [InlineData("aspire://demo.yardiaspire.com/Course/17", "https://demo.yardiaspire.com/Course/17")]
    public void DeepLinkOpensMainActivityAndReachesTheApp(string url, string received)
    {
        var recipient = new object();
        string? link = null;
        AppMessagingService.Register(recipient, (_, message) => { if (message.Value.ControlId == "deep-link-received") link = message.Value.MessageType; });
        try
        {
            _ = MainActivity.NOTIFICATION_EXTRAKEY;
            ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(url)));

            Assert.IsType<MainActivity>(Assert.Single(ActivityThread.Activities));
            Assert.Equal(received, link);
        }
        finally { WeakReferenceMessenger.Default.UnregisterAll(recipient); }
    }

    [Fact]
    public async Task QrScannerReadsTheCodeTheCameraSees()
    {
        var image = Path.Combine(folder, "qr.png");
        var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 300, Height = 300, Margin = 2 } }
            .Write("https://demo.yardiaspire.com/app");
        using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888)))
        {
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            using var png = File.Create(image);
            bitmap.Encode(png, SKEncodedImageFormat.Png, 100);
        }
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", image);
        _ = MainActivity.NOTIFICATION_EXTRAKEY;
        ActivityThread.StartActivity(new Intent(Intent.ActionMain));

        var view = new QRScannerView();
        var scanned = new TaskCompletionSource<QRScanEventArgs>();
        view.CodeScanned += (_, args) => scanned.TrySetResult(args);
        var handler = new QRScannerHandler();
        handler.SetMauiContext(new MauiContext(new ServiceCollection().BuildServiceProvider()));
        handler.SetVirtualView(view);

        var result = await scanned.Task.WaitAsync(TimeSpan.FromSeconds(20));
        Assert.True(view.HaveCameraPermissions);
        Assert.Equal("https://demo.yardiaspire.com/app", result.ScannedContent);

        // closed, the scanner reads no more; opened again, it reads again
        view.StopScanning();
        var again = new TaskCompletionSource<QRScanEventArgs>();
        view.CodeScanned += (_, args) => again.TrySetResult(args);
        await Task.Delay(1000);
        Assert.False(again.Task.IsCompleted);
        view.StartScanning();
        await again.Task.WaitAsync(TimeSpan.FromSeconds(20));
    }

    [Fact]
    public async Task RecordedWavPlaysToTheEnd()
    {
        var recorder = new WavRecorder();
        recorder.StartRecord("answer");
        await Task.Delay(600);
        var path = recorder.StopRecord();
        var wav = await File.ReadAllBytesAsync(path);
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal(16000, BitConverter.ToInt32(wav, 24));
        Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));

        var player = new AudioPlayer();
        var prepared = new TaskCompletionSource();
        player.InitFromPath(path, () => prepared.TrySetResult());
        await prepared.Task.WaitAsync(TimeSpan.FromSeconds(5));
        var length = player.TotalPlayTimeInMilliSeconds();
        Assert.InRange(length, 500, 3000);

        player.Play();
        await Task.Delay(150);
        Assert.InRange(player.CurrentPlaytimeInMilliSeconds(), 50, length - 1);
        for (var waited = 0; waited < 100 && !player.IsFinished(); waited++) await Task.Delay(50);
        Assert.True(player.IsFinished());
        Assert.Equal(length, player.CurrentPlaytimeInMilliSeconds());
    }
}
