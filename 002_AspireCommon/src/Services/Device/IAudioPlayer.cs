/*
 * Audio playback contract in which InitFromPath takes a file path and a completion callback, and
 * Play, Pause, Stop and SeekToMillis control playback. Positions and durations are reported as int
 * milliseconds.
 */
using Android.Media;
using Android.OS;
using Aspire.Common.Services;
using CommunityToolkit.Maui.Markup;
using NLog;
using Caldanex.Maui.Controls;

namespace Aspire.Common.Services.Device
{
    public interface IAudioPlayer
    {
        void InitFromPath(string path, Action completion);
        void Play();
        void Pause();
        void Stop();
        int CurrentPlaytimeInMilliSeconds();
        int TotalPlayTimeInMilliSeconds();
        bool IsFinished();
        void SeekToMillis(int msec);
    }
}
