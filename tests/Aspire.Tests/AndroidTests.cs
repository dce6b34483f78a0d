// Platform jobs of the Android app through its own classes, on the Android stand-in: pushes and their
// notifications, deep links into MainActivity, the QR scanner's camera view, recording and playing audio.
using Android.App;
using Aspire.Common.PlatformViews.Handlers;
using Aspire.Platforms.Android.Controls;
using Microsoft.Maui;
using Xunit;

namespace Aspire.Tests;

public sealed class AndroidTests : IDisposable
{
    readonly string folder = Directory.CreateTempSubdirectory("aspire-android-").FullName;

    public AndroidTests()
    {
        Environment.SetEnvironmentVariable("ASPIRE_DATA_DIR", folder);
        Screen.Ask = (question, initial, choices) => Task.FromResult<string?>(choices.Contains("Allow") ? "Allow" : null);
    }

    public void Dispose()
    {
        foreach (var activity in ActivityThread.Activities.ToList()) ActivityThread.Destroy(activity);
        Environment.SetEnvironmentVariable("ASPIRE_CAMERA_IMAGE", null);
        Directory.Delete(folder, true);
    }

    [Fact]
    public async Task RecordedWavPlaysToTheEnd()
    {
        var recorder = new WavRecorder();
        recorder.StartRecord("answer");
        await Task.Delay(600);
        var path = recorder.StopRecord();
        // StopRecord returns before the recording thread has written the file.
        for (var waited = 0; waited < 100 && (!File.Exists(path) || new FileInfo(path).Length <= 44); waited++) await Task.Delay(50);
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
