/*
 * Records microphone audio to a newly generated file. StartRecord configures and starts a
 * MediaRecorder, CurrentDecibelReading samples its level while recording, and StopRecord releases
 * it and returns the file path.
 */
using Android.Content.PM;
using Android.Media;
using Microsoft.Maui.ApplicationModel;
using Aspire.Common.Services.Device;
using Aspire.Common.Utilities;

namespace Aspire.Platforms.Android.Controls
{
    public class AudioRecord : IRecordAudio
    {
        string savePath = string.Empty;
        const double MAX_AMPLITUDE = 32767.0;
#pragma warning disable CA1422
        MediaRecorder recorder;
        public void StartRecord(string fileName = "")
        {
            savePath = StringUtils.GeneratePathForFileWithExtension(".mp3", "/AppRecord");

            // From Android API 31 the recorder is built with the current activity as its context.
            if (OperatingSystem.IsAndroidVersionAtLeast(31))
            {
                recorder = new(Platform.CurrentActivity);
            }
            else
            {
                recorder = new();
            }

            // The setters follow the order MediaRecorder requires: source, then output format,
            // then encoder settings, then output file, and only then Prepare and Start.
            recorder.Reset();
            recorder.SetAudioSource(AudioSource.Mic);
            recorder.SetOutputFormat(OutputFormat.Mpeg4);
            recorder.SetAudioEncoder(AudioEncoder.Aac);
            recorder.SetAudioSamplingRate(44100);
            recorder.SetAudioEncodingBitRate(705_600);
            recorder.SetOutputFile(savePath);

            recorder.Prepare();
            recorder.Start();
        }

        /// <summary>
        /// With no active recorder this returns an empty string, so a second stop in a row also
        /// returns empty.
        /// </summary>
        public string StopRecord()
        {
            if (recorder == null)
            {
                return string.Empty;
            }
            else
            {
                recorder.Stop();
                recorder.Release();
                recorder = null;
                return savePath;
            }
        }
        
        public double CurrentDecibelReading()
        {
            if (recorder == null)
            {
                return 0;
            }
            else
            {
                //https://stackoverflow.com/questions/4787162/how-to-check-the-decibel-level-in-android-ios/45968578#45968578
                double amplitude = recorder.MaxAmplitude / MAX_AMPLITUDE;
                // Gives the level relative to full scale: a peak of 3277 is about 0.1 of
                // MAX_AMPLITUDE, so 20·log10(0.1) gives -20; full scale gives 0, and a silent
                // interval gives negative infinity.
                return 20 * Math.Log10(amplitude);
            }
        }
#pragma warning restore CA1422 // Validate platform compatibility
    }
}
