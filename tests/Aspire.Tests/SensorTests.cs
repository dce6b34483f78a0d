// The phone's sensors as the app's own classes use them, on the Android stand-in: the video-coaching camera's
// face detection from the camera's image, and the microphone's sound from a WAV file.
using Android.App;
using Android.Content;
using Aspire.Common.PlatformViews;
using Aspire.Common.PlatformViews.Handlers;
using Aspire.Common.Services;
using Aspire.Common.Services.Remote;
using Aspire.Common.ViewModels;
using Aspire.Platforms.Android.Controls;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using SkiaSharp;
using Xunit;

namespace Aspire.Tests;

public sealed class SensorTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("aspire-sensors-").FullName;
    readonly string? dataFolder = Environment.GetEnvironmentVariable("ASPIRE_DATA_DIR");

    public SensorTests()
    {
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", folder);
        Screen.Ask = (question, initial, choices) => Task.FromResult<string?>(choices.Contains("Allow") ? "Allow" : null);
    }

    public void Dispose()
    {
        foreach (var activity in ActivityThread.Activities.ToList()) ActivityThread.Destroy(activity);
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", null);
        Environment.SetEnvironmentVariable("ASPIRE_MICROPHONE_WAV", null);
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", dataFolder);
        Directory.Delete(folder, true);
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
        for (var waited = 0; waited < 100 && view.CurrentImageSample.Length == 0; waited++) await Task.Delay(100);

        var detection = await view.CurrentDetectionAsync().WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal("", detection.ErrorMessage);
        Assert.InRange(detection.Data[0], 0.75f, 0.88f);
        Assert.InRange(detection.Data[1], 0.45f, 0.55f);
    }

    [Fact]
    public async Task MicrophoneLevelComesFromTheWavFile()
    {
        // half a second of a loud 440 Hz tone, 22.05 kHz stereo; the recorder asks for 16 kHz mono
        var wav = Path.Combine(folder, "voice.wav");
        using (var writer = new BinaryWriter(File.Create(wav)))
        {
            writer.Write("RIFF"u8); writer.Write(36 + 44100); writer.Write("WAVEfmt "u8); writer.Write(16); writer.Write((short)1); writer.Write((short)2);
            writer.Write(22050); writer.Write(88200); writer.Write((short)4); writer.Write((short)16); writer.Write("data"u8); writer.Write(44100);
            for (var sample = 0; sample < 11025; sample++)
            {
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

        Assert.InRange(level, -7, -5);
    }
}
