using Android.Content.Res;
using Android.Media;
using Aspire.Common.Services.Device;
using Aspire.Common.Utilities;
#if ANDROID34_0_OR_GREATER
using AndroidX.Core.Content;
#endif

namespace Aspire.Platforms.Android.Controls
{
    public class AudioPlayer : IAudioPlayer
    {
        MediaPlayer player;
        int totalPlaytime;
        bool isPrepared;
        bool isCompleted;
        Action initCompletion;
        public int TotalPlayTimeInMilliSeconds()
        {
            return totalPlaytime;
        }
        public bool IsFinished()
        {
            return isCompleted;
        }

        public int CurrentPlaytimeInMilliSeconds()
        {
            return player?.CurrentPosition ?? 0;
        }


        public void InitFromPath(string path, Action completion)
        {
            this.initCompletion = completion;
            try
            {
                isCompleted = false;
                player = new MediaPlayer();
                player.SetDataSource(path);

                if (OperatingSystem.IsAndroidVersionAtLeast(26))
                {
                    player.SetAudioAttributes(new AudioAttributes.Builder()
                        .SetContentType(AudioContentType.Music)
                        .Build());
                }
                else
                {
                    player.SetAudioStreamType(global::Android.Media.Stream.Music);
                }
                
                player.PrepareAsync();

                player.Prepared += Player_Prepared;
                player.Completion += Player_Completion;
            }
            catch (Exception e)
            {
                AppLogger.LogError(nameof(AudioPlayer), nameof(InitFromPath), e);
                player = null;
            }
        }
        
        public void Pause()
        {
            if (player != null && player.IsPlaying)
            {
                player.Pause();
            }
        }
        
        public void Play()
        {
            if (player != null && !player.IsPlaying)
            {
                player.Start();
            }
        }
        void Player_Completion(object? sender, EventArgs e)
        {
            isCompleted = true;
        }

        void Player_Prepared(object? sender, EventArgs e)
        {
            isPrepared = true;
            totalPlaytime = player?.Duration ?? 0;
            initCompletion?.Invoke();
        }

        public void Stop()
        {
            if (player != null)
            {
                if (isPrepared)
                {
                    player.Stop();
                    player.Release();
                    isPrepared = false;
                }
                isCompleted = false;
                player = null;
            }
        }

        public void SeekToMillis(int msec)
        {
            if (player != null)
            {
                player.SeekTo(msec);
            }
        }
    }
}
