namespace Aspire.Common.PlatformViews
{
    /// <summary>
    /// The video-coaching camera: a preview that records video plus a WAV file, reports the microphone's amplitude and
    /// where the face is. Its handler does the camera work through the commands named after the *Requested members.
    /// </summary>
    public class FaceDetectionCameraView : View
    {
        public static readonly BindableProperty PositionProperty =
            BindableProperty.Create(nameof(Position), typeof(FDCameraPosition), typeof(FaceDetectionCameraView), FDCameraPosition.Unset);

        public FDCameraPosition Position
        {
            get => (FDCameraPosition)GetValue(PositionProperty);
            set => SetValue(PositionProperty, value);
        }

        /// <summary>The latest frame, a 192x192 PNG, set by the handler.</summary>
        public byte[] CurrentImageSample { get; set; } = Array.Empty<byte>();

        public Action<RecordingFinishedEventArgs> RecordingHasFinished { get; set; }

        // Command names of the handler's CommandMapper.
        public const string StopRequested = nameof(StopRequested);
        public const string MaxAmplitudeRequested = nameof(MaxAmplitudeRequested);
        public const string StartRecordRequested = nameof(StartRecordRequested);
        public const string StopRecordRequested = nameof(StopRecordRequested);

        public void Stop() => Handler?.Invoke(StopRequested);

        public void StartRecording(string name) => Handler?.Invoke(StartRecordRequested, name);

        public void StopRecording() => Handler?.Invoke(StopRecordRequested);

        public double GetMaxAmplitude()
        {
            var args = new AmplitudeArgs();
            Handler?.Invoke(MaxAmplitudeRequested, args);
            return args.CurrentMax;
        }

        /// <summary>
        /// The face's centre in the latest frame as fractions (x, y) of its width and height. The face-landmark model
        /// is not part of the app, so no detection is made: the result is empty with the reason in ErrorMessage.
        /// </summary>
        public Task<DetectResult<float[]>> CurrentDetectionAsync()
        {
            var error = CurrentImageSample.Length == 0 ? "No camera frame yet." : "No face detection model is available.";
            return Task.FromResult(new DetectResult<float[]> { Data = Array.Empty<float>(), ErrorMessage = error });
        }
    }

    public class RecordingFinishedEventArgs : EventArgs
    {
        public string VideoPath { get; set; } = string.Empty;
        public string AudioPath { get; set; } = string.Empty;
        public string VideoFileName { get; set; } = string.Empty;
        public string AudioFileName { get; set; } = string.Empty;
    }

    public class AmplitudeArgs
    {
        public int CurrentMax { get; set; }
    }

    public class DetectResult<T>
    {
        public T Data { get; set; }
        public string ErrorMessage { get; set; } = string.Empty;
    }
}
