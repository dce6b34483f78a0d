// Platform jobs of the Android app through its own classes, on the Android stand-in: pushes and their
// notifications, deep links into MainActivity, the QR scanner's camera view, recording and playing audio, the
// video-coaching camera's face detection from the camera's image, the capture view's photos, and the microphone's
// sound from a WAV file.
using Android.App;
using Android.Content;
using Aspire;
using Aspire.Common.Models;
using Aspire.Common.PlatformViews;
using Aspire.Common.PlatformViews.Handlers;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.ViewModels;
using Aspire.Common.Views;
using Aspire.Platforms.Android.Controls;
using CommunityToolkit.Mvvm.Messaging;
using Firebase.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Xunit;
using SkiaSharp;

namespace Aspire.Tests;

/// <summary>
/// Each test gets its own temporary data folder through ASPIRE_DATA_DIR. Preferences and
/// SecureStorage reread their JSON files on every call, so no test sees another's stored values.
/// </summary>
public sealed class AndroidTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("aspire-android-").FullName;
    /// <summary>
    /// The former value is kept so that Dispose can put it back. If it was unset, it is null, and
    /// setting null removes the variable again.
    /// </summary>
    readonly string? dataFolder = Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR");

    public AndroidTests()
    {
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", folder);
        // Permission prompts get "Allow", and any other question is cancelled with null. The
        // fingerprint question offers "yes" and "no", so it gets null, and IsAvailableAsync gives
        // false.
        Screen.Ask = (question, initial, choices) => Task.FromResult<string?>(choices.Contains("Allow") ? "Allow" : null);
    }

    public void Dispose()
    {
        // Every activity a test started is destroyed here. Tests assert Assert.Single on
        // ActivityThread.Activities, so leftover activities would break the next test.
        foreach (var activity in ActivityThread.Activities.ToList()) ActivityThread.Destroy(activity);
        // These are cleared so that a later test does not point at an image or WAV in the folder
        // deleted below.
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", null);
        Environment.SetEnvironmentVariable("ASPIRE_MICROPHONE_WAV", null);
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", dataFolder);
        Directory.Delete(folder, true);
    }

    /// <summary>
    /// The push payload nests JSON inside strings twice. The outer JSONStringExtraData is an array
    /// of one announcement, and that item's own JSONStringExtraData holds the title and the
    /// immediate flag. For example, AnnouncementPush("41", "Safety week") gives TypeID "41" and
    /// inner {"title":"Safety week","immediate":"0"}.
    /// </summary>
    internal static Dictionary<string, string> AnnouncementPush(string announcementId, string title, string immediate = "0") => new()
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
            // The same announcement id is delivered a second time, and Assert.Single below expects
            // the repeat to post nothing.
            FirebaseMessaging.Instance.Deliver(AnnouncementPush("41", "Safety week"));

            var notification = Assert.Single(shown);
            Assert.Equal(MainActivity.NOTIFICATION_ID, notification.Id);
            // The announcement's title is expected as the notification's ExtraText.
            Assert.Equal("Safety week", notification.Notification.Extras.GetString(Notification.ExtraText));

            // Tapping must start MainActivity and leave the push's data in
            // SessionService.CurrentNotificationData. There the title comes back as Body, and the
            // id as the TypeID of the nested list.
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
            // With immediate "1", the same id 52 posts twice, where "0" posted once.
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
        // The app reports a deep link as a message whose ControlId is "deep-link-received" and
        // whose MessageType carries the URL.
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
        // ZXing gives 4 bytes per pixel in BGRA order, which is the layout Bgra8888 expects. This
        // is why the raw copy below fills the bitmap exactly.
        var pixels = new ZXing.BarcodeWriterPixelData { Format = ZXing.BarcodeFormat.QR_CODE, Options = { Width = 300, Height = 300, Margin = 2 } }
            .Write("https://demo.yardiaspire.com/app");
        using (var bitmap = new SKBitmap(new SKImageInfo(pixels.Width, pixels.Height, SKColorType.Bgra8888)))
        {
            System.Runtime.InteropServices.Marshal.Copy(pixels.Pixels, 0, bitmap.GetPixels(), pixels.Pixels.Length);
            using var png = File.Create(image);
            bitmap.Encode(png, SKEncodedImageFormat.Png, 100);
        }
        // The test points ASPIRE_CAMERA_IMAGE at the PNG as what the camera sees.
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", image);
        _ = MainActivity.NOTIFICATION_EXTRAKEY;
        // A started activity becomes Platform.CurrentActivity, which is the Android context that
        // the handler's Context falls back to.
        ActivityThread.StartActivity(new Intent(Intent.ActionMain));

        var view = new QRScannerView();
        var scanned = new TaskCompletionSource<QRScanEventArgs>();
        view.CodeScanned += (_, args) => scanned.TrySetResult(args);
        var handler = new QRScannerHandler();
        // An empty service provider is enough here, because the MauiContext is only needed for its
        // Context.
        handler.SetMauiContext(new MauiContext(new ServiceCollection().BuildServiceProvider()));
        handler.SetVirtualView(view);

        // The event may fire for every frame, so TrySetResult keeps the first result and ignores
        // later calls. The 20-second limit turns a scanner that never reads into a failure instead
        // of a hang.
        var result = await scanned.Task.WaitAsync(TimeSpan.FromSeconds(20));
        // The permission prompt was answered "Allow" by the Screen.Ask set in the constructor.
        Assert.True(view.HaveCameraPermissions);
        Assert.Equal("https://demo.yardiaspire.com/app", result.ScannedContent);

        // closed, the scanner reads no more; opened again, it reads again
        view.StopScanning();
        var again = new TaskCompletionSource<QRScanEventArgs>();
        view.CodeScanned += (_, args) => again.TrySetResult(args);
        await Task.Delay(1000);
        // A full second with the same code still in view must pass without a scan.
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
        // The check reads the WAV header at fixed offsets. Offset 0 holds "RIFF", offset 24 holds
        // the 16000 Hz sample rate, and offset 40 holds the data size, which is the file length
        // minus the 44-byte header.
        Assert.Equal("RIFF", System.Text.Encoding.ASCII.GetString(wav, 0, 4));
        Assert.Equal(16000, BitConverter.ToInt32(wav, 24));
        Assert.Equal(wav.Length - 44, BitConverter.ToInt32(wav, 40));

        var player = new AudioPlayer();
        var prepared = new TaskCompletionSource();
        player.InitFromPath(path, () => prepared.TrySetResult());
        await prepared.Task.WaitAsync(TimeSpan.FromSeconds(5));
        var length = player.TotalPlayTimeInMilliSeconds();
        // About 600 ms were recorded, so the length must fall between 500 and 3000 ms.
        Assert.InRange(length, 500, 3000);

        player.Play();
        await Task.Delay(150);
        // After 150 ms, the position must have moved but not reached the end.
        Assert.InRange(player.CurrentPlaytimeInMilliSeconds(), 50, length - 1);
        // The loop polls at most 100 times at 50 ms, so playback gets about 5 seconds to finish.
        for (var waited = 0; waited < 100 && !player.IsFinished(); waited++) await Task.Delay(50);
        Assert.True(player.IsFinished());
        Assert.Equal(length, player.CurrentPlaytimeInMilliSeconds());
    }

    [Fact]
    public async Task CoachingCameraFindsAFaceFarOffCentre()
    {
        // a face at the left edge of the camera's image: the app mirrors the front camera's frame
        var image = Path.Combine(folder, "face.png");
        using (var bitmap = new SKBitmap(320, 240))
        using (var canvas = new SKCanvas(bitmap))
        {
            canvas.Clear(new SKColor(40, 60, 90));
            // The expected ranges fit the circle's centre as a fraction of the frame after
            // mirroring. X is 60 of 320 = 0.1875, which mirrors to 0.8125, and y is 120 of 240 =
            // 0.5.
            canvas.DrawCircle(60, 120, 40, new SKPaint { Color = new SKColor(224, 172, 140) });
            using var png = File.Create(image);
            bitmap.Encode(png, SKEncodedImageFormat.Png, 100);
        }
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", image);
        await Permissions.RequestAsync<Permissions.Camera>();
        _ = MainActivity.NOTIFICATION_EXTRAKEY;
        ActivityThread.StartActivity(new Intent(Intent.ActionMain));

        var view = new FaceDetectionCameraView();
        var handler = new FaceDetectionCameraViewHandler();
        handler.SetMauiContext(new MauiContext(new ServiceCollection().BuildServiceProvider()));
        handler.SetVirtualView(view);
        view.Position = FDCameraPosition.Front;
        // The loop waits up to 10 seconds for the first camera frame before asking for a
        // detection.
        for (var waited = 0; waited < 100 && view.CurrentImageSample.Length == 0; waited++) await Task.Delay(100);

        var detection = await view.CurrentDetectionAsync().WaitAsync(TimeSpan.FromSeconds(10));
        // An empty ErrorMessage is what a successful detection gives.
        Assert.Equal("", detection.ErrorMessage);
        Assert.InRange(detection.Data[0], 0.75f, 0.88f);
        Assert.InRange(detection.Data[1], 0.45f, 0.55f);
    }

    [Fact]
    public async Task TwoPhotosTakenAtOnceOnTheCaptureViewAreSavedApart()
    {
        var image = Path.Combine(folder, "room.png");
        using (var bitmap = new SKBitmap(640, 480))
        using (var png = File.Create(image))
        {
            bitmap.Erase(new SKColor(40, 60, 90));
            bitmap.Encode(png, SKEncodedImageFormat.Png, 100);
        }
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", image);
        _ = MainActivity.NOTIFICATION_EXTRAKEY;
        ActivityThread.StartActivity(new Intent(Intent.ActionMain));
        // The capture view holds a NativeCameraView. The test finds it and connects its handler by
        // hand.
        var capture = new ACameraView { CaptureType = MRCaptureType.Photo };
        var saved = new List<string>();
        capture.TookPhoto = saved.Add;
        var camera = ViewTests.Find<NativeCameraView>(capture).Single();
        var handler = new NativeCameraHandler();
        handler.SetMauiContext(new MauiContext(new ServiceCollection().BuildServiceProvider()));
        handler.SetVirtualView(camera);
        await PageTests.Until(() => camera.HaveCameraPermissions);

        var shutter = ViewTests.Find<Aspire.Common.Components.FAB>(capture).Single(button => button.Icon == Aspire.Common.IconSet.fas_Camera);
        ViewTests.Tap(shutter);
        // The second tap comes before the first photo is saved. Two distinct paths are expected,
        // so the second photo must not overwrite the first.
        ViewTests.Tap(shutter);

        await PageTests.Until(() => saved.Count == 2);
        Assert.NotEqual(saved[0], saved[1]);
    }

    [Fact]
    public async Task MicrophoneLevelComesFromTheWavFile()
    {
        // half a second of a loud 440 Hz tone, 22.05 kHz stereo; the recorder asks for 16 kHz mono
        var wav = Path.Combine(folder, "voice.wav");
        using (var writer = new BinaryWriter(File.Create(wav)))
        {
            // The header describes PCM with 2 channels at 22050 Hz, 16 bits per sample and 4-byte
            // blocks. The byte rate is 22050 × 4 = 88200, the data size is 11025 frames × 4 =
            // 44100, and the RIFF size is 36 plus the data size.
            writer.Write("RIFF"u8); writer.Write(36 + 44100); writer.Write("WAVEfmt "u8); writer.Write(16); writer.Write((short)1); writer.Write((short)2);
            writer.Write(22050); writer.Write(88200); writer.Write((short)4); writer.Write((short)16); writer.Write("data"u8); writer.Write(44100);
            for (var sample = 0; sample < 11025; sample++)
            {
                // Both channels get the same sample with a peak of 16000, about half of the 16-bit
                // maximum.
                var value = (short)(16000 * Math.Sin(2 * Math.PI * 440 * sample / 22050));
                writer.Write(value); writer.Write(value);
            }
        }
        Environment.SetEnvironmentVariable("ASPIRE_MICROPHONE_WAV", wav);
        var recording = new AudioRecordingViewModel(new WavRecorder(), new AudioPlayer(), new FileServices(), new VideoCoachingService());

        recording.StartRecording();
        await Task.Delay(300);
        var level = recording.CurrentVoiceLevel();
        recording.StopRecording(_ => { });

        // The range brackets −6.2, which is 20·log10(16000/32767), the tone's peak against 16-bit
        // full scale.
        Assert.InRange(level, -7, -5);
    }
}
