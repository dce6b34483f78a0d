using Android.Graphics;
using Aspire.Common.PlatformViews.Views;
using Xamarin.Google.MLKit.Vision.Common;
using Xamarin.Google.MLKit.Vision.Face;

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

        /// <summary>
        /// Ends the audio and video without raising RecordingHasFinished. StopRecording raises it.
        /// </summary>
        public void Stop() => Handler?.Invoke(StopRequested);

        public void StartRecording(string name) => Handler?.Invoke(StartRecordRequested, name);

        public void StopRecording() => Handler?.Invoke(StopRecordRequested);

        /// <summary>
        /// Returns 0 with no handler or while not recording, because the handler only fills the
        /// value during a recording.
        /// </summary>
        public double GetMaxAmplitude()
        {
            var args = new AmplitudeArgs();
            Handler?.Invoke(MaxAmplitudeRequested, args);
            return args.CurrentMax;
        }

        static readonly IFaceDetector FaceDetector = FaceDetection.GetClient();

        /// <summary>
        /// The face's centre in the latest frame as fractions (x, y) of its width and height, found by ML Kit's face
        /// detection; empty, with the reason in ErrorMessage, before the first frame, with no face in it or when detection fails.
        /// </summary>
        public Task<DetectResult<float[]>> CurrentDetectionAsync()
        {
            var sample = CurrentImageSample;
            // An empty sample or one that won't decode takes the "No camera frame yet." path.
            var frame = sample.Length == 0 ? null : BitmapFactory.DecodeByteArray(sample, 0, sample.Length);
            if (frame == null)
                return Task.FromResult(new DetectResult<float[]> { Data = Array.Empty<float>(), ErrorMessage = "No camera frame yet." });

            var detection = new TaskCompletionSource<DetectResult<float[]>>();
            // Rotation 0 is passed because the analyzer has already turned the frame upright. The
            // frame is also mirrored, so x is measured in the mirrored image.
            var processing = FaceDetector.Process(InputImage.FromBitmap(frame, 0));
            processing.AddOnSuccessListener(new ScanSuccess(faces =>
            {
                var box = (faces.Count > 0 ? faces[0] as Face : null)?.BoundingBox;
                // Only the first face counts. For example, a box centred at (96, 48) in the
                // 192x192 frame gives [0.5, 0.25].
                detection.TrySetResult(box == null
                    ? new DetectResult<float[]> { Data = Array.Empty<float>(), ErrorMessage = "No face in the frame." }
                    : new DetectResult<float[]> { Data = [box.ExactCenterX() / frame.Width, box.ExactCenterY() / frame.Height] });
            })).AddOnCompleteListener(new ScanComplete(() =>
            {
                // The complete listener also fires after success. TrySetResult keeps whichever
                // result was set first, so a found face is never overwritten here.
                if (!processing.IsSuccessful)
                    detection.TrySetResult(new DetectResult<float[]> { Data = Array.Empty<float>(), ErrorMessage = "Face detection failed." });
            }));
            return detection.Task;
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
