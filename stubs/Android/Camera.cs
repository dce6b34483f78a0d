// Stand-in for the Xamarin.AndroidX.Camera bindings (AndroidX.Camera.Core, .Lifecycle, .View, .Video) and
// Guava's ListenableFuture (Google.Common.Util.Concurrent): the camera's frames come from the image file that
// the setting ASPIRE_CAMERA_IMAGE names (none: no frames), a few times a second while the camera is bound to
// a live activity; a photo is that image as JPEG, a video recording an MPEG-4 file of it for the recording's length.
using System.Diagnostics;
using Android.App;
using Android.Content;
using AndroidX.Camera.Core;
using AndroidX.Lifecycle;
using Java.Lang;
using Java.Util.Concurrent;
using SkiaSharp;

namespace Google.Common.Util.Concurrent
{
    public interface IListenableFuture
    {
        void AddListener(IRunnable listener, IExecutor executor);
        Java.Lang.Object? Get();
    }
}

namespace AndroidX.Camera.Core
{
    public sealed class CameraSelector : Java.Lang.Object
    {
        CameraSelector() { }
        /// <summary>
        /// Both selectors give the same frames here, and binding ignores the selector; CameraX
        /// opens the back or front lens.
        /// </summary>
        public static CameraSelector DefaultBackCamera { get; } = new();
        public static CameraSelector DefaultFrontCamera { get; } = new();
    }

    public abstract class UseCase : Java.Lang.Object { }

    public sealed class Preview : UseCase
    {
        public ISurfaceProvider? SurfaceProvider { get; private set; }
        /// <summary>
        /// The provider is stored but never fed, so previews stay blank, unlike CameraX, which
        /// streams camera frames to it.
        /// </summary>
        public void SetSurfaceProvider(ISurfaceProvider? provider) => SurfaceProvider = provider;

        public interface ISurfaceProvider { }

        public class Builder
        {
            public Preview Build() => new();
        }
    }

    public interface IImageInfo { int RotationDegrees { get; } }

    public interface IImageProxy
    {
        Android.Media.Image? Image { get; }
        IImageInfo ImageInfo { get; }
        Android.Graphics.Bitmap ToBitmap();
        void Close();
    }

    public sealed class ImageAnalysis : UseCase
    {
        public const int StrategyKeepOnlyLatest = 0;
        public const int CoordinateSystemOriginal = 0;

        IExecutor? executor;
        IAnalyzer? analyzer;
        int busy;

        public interface IAnalyzer
        {
            void Analyze(IImageProxy p0);
            Android.Util.Size? DefaultTargetResolution => null;
            int TargetCoordinateSystem => CoordinateSystemOriginal;
        }

        public void SetAnalyzer(IExecutor executor, IAnalyzer analyzer) { this.executor = executor; this.analyzer = analyzer; }

        /// <summary>Hands the frame to the analyzer; with the analyzer still on the last one it is dropped (keep only latest).</summary>
        internal void Deliver(SKBitmap frame)
        {
            if (executor == null || analyzer == null || Interlocked.Exchange(ref busy, 1) == 1) return;
            var proxy = new ImageProxy(frame.Copy(), () => Volatile.Write(ref busy, 0));
            var target = analyzer;
            executor.Execute(new Runnable(() => target.Analyze(proxy)));
        }

        sealed class ImageProxy(SKBitmap frame, Action closed) : Java.Lang.Object, IImageProxy, IImageInfo
        {
            public Android.Media.Image? Image { get; } = new(frame);
            public IImageInfo ImageInfo => this;
            /// <summary>
            /// Always 0 here; CameraX reports how far the frame must turn to stand upright.
            /// </summary>
            public int RotationDegrees => 0;
            public Android.Graphics.Bitmap ToBitmap() => new(frame.Copy());
            public void Close() => closed();
        }

        public class Builder
        {
            /// <summary>
            /// The strategy is ignored and frames are always dropped while the analyzer is busy;
            /// CameraX can also block the producer instead.
            /// </summary>
            public Builder SetBackpressureStrategy(int strategy) => this;
            public ImageAnalysis Build() => new();
        }
    }

    public sealed class ImageCaptureException(string message) : Java.Lang.Exception(message) { }

    public static class ImageCapture
    {
        public interface IOnImageSavedCallback
        {
            void OnImageSaved(OutputFileResults outputFileResults);
            void OnError(ImageCaptureException exception);
        }

        public sealed class OutputFileResults : Java.Lang.Object { }

        public sealed class OutputFileOptions : Java.Lang.Object
        {
            internal readonly Java.IO.File File;
            OutputFileOptions(Java.IO.File file) => File = file;

            public class Builder(Java.IO.File file)
            {
                public OutputFileOptions Build() => new(file);
            }
        }
    }

    internal sealed class Runnable(Action run) : Java.Lang.Object, IRunnable
    {
        public void Run() => run();
    }

    /// <summary>The phone's camera: while bound to a live owner it feeds the setting's image to the bound analyses.</summary>
    internal sealed class CameraDevice
    {
        public static SKBitmap? Frame()
        {
            var path = Environment.GetEnvironmentVariable("ASPIRE_CAMERA_IMAGE");
            return string.IsNullOrEmpty(path) || !File.Exists(path) ? null : SKBitmap.Decode(path);
        }

        readonly Timer timer;
        public CameraDevice(ILifecycleOwner owner, Func<IEnumerable<ImageAnalysis>> analyses)
        {
            var frame = Frame();
            timer = new Timer(_ =>
            {
                // Frames keep coming until the activity is destroyed; CameraX stops the camera as
                // soon as its owner's lifecycle stops.
                if (owner is Android.App.Activity { IsDestroyed: true }) { Close(); return; }
                if (frame != null) foreach (var analysis in analyses()) analysis.Deliver(frame);
            }, null, 0, 200);
        }

        public void Close() => timer.Dispose();
    }
}

namespace AndroidX.Camera.Lifecycle
{
    public sealed class ProcessCameraProvider : Java.Lang.Object
    {
        static readonly ProcessCameraProvider instance = new();
        CameraDevice? camera;
        List<UseCase> bound = new();

        public static Google.Common.Util.Concurrent.IListenableFuture GetInstance(Context context) => new Future(instance);

        public void UnbindAll()
        {
            camera?.Close();
            camera = null;
            bound = new();
        }

        public Java.Lang.Object BindToLifecycle(ILifecycleOwner lifecycleOwner, CameraSelector cameraSelector, params UseCase[] useCases)
        {
            bound.AddRange(useCases);
            camera ??= new CameraDevice(lifecycleOwner, () => bound.OfType<ImageAnalysis>().ToArray());
            return this;
        }

        sealed class Future(Java.Lang.Object value) : Java.Lang.Object, Google.Common.Util.Concurrent.IListenableFuture
        {
            public void AddListener(IRunnable listener, IExecutor executor) => executor.Execute(listener);
            public Java.Lang.Object? Get() => value;
        }
    }
}

namespace AndroidX.Camera.Video
{
    public sealed class FileOutputOptions : Java.Lang.Object
    {
        internal readonly Java.IO.File File;
        FileOutputOptions(Java.IO.File file) => File = file;

        public class Builder(Java.IO.File file)
        {
            public FileOutputOptions Build() => new(file);
        }
    }

    public class VideoRecordEvent : Java.Lang.Object
    {
        /// <summary>
        /// Only Start and Finalize are sent here; the real recorder also sends Status events while
        /// recording, and Pause and Resume.
        /// </summary>
        public sealed class Start : VideoRecordEvent { }

        public sealed class Finalize : VideoRecordEvent
        {
            public bool HasError { get; init; }
        }
    }

    /// <summary>A running recording: stopping it writes the file and finalizes.</summary>
    public sealed class Recording : Java.Lang.Object
    {
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly Action<VideoRecordEvent> events;
        readonly string path;
        bool stopped;

        internal Recording(string path, Action<VideoRecordEvent> events)
        {
            this.path = path;
            this.events = events;
            events(new VideoRecordEvent.Start());
        }

        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            var hasError = false;
            try
            {
                using var frame = CameraDevice.Frame();
                using var image = frame?.Encode(SKEncodedImageFormat.Jpeg, 90);
                Android.Media.Mp4.Write(path, clock.Elapsed, "mp42", image?.ToArray() ?? []);
            }
            catch (IOException) { hasError = true; }
            events(new VideoRecordEvent.Finalize { HasError = hasError });
        }

        public void Close() => Stop();
    }
}

namespace AndroidX.Camera.View.Video
{
    public sealed class AudioConfig : Java.Lang.Object
    {
        AudioConfig() { }
        /// <summary>
        /// enableAudio is ignored and recordings have no sound; with audio enabled, CameraX records
        /// the microphone.
        /// </summary>
        public static AudioConfig Create(bool enableAudio) => new();
    }
}

namespace AndroidX.Camera.View
{
    using AndroidX.Camera.Video;

    public class PreviewView(Context context) : Android.Widget.FrameLayout(context), Preview.ISurfaceProvider
    {
        public Preview.ISurfaceProvider SurfaceProvider => this;
        public CameraController? Controller { get; set; }
    }

    public abstract class CameraController : Java.Lang.Object
    {
        public const int ImageCapture = 1;
        public const int ImageAnalysis = 2;
        public const int VideoCapture = 4;
    }

    /// <summary>Binds analysis, photo and video capture to a lifecycle owner.</summary>
    public sealed class LifecycleCameraController(Context context) : CameraController
    {
        readonly AndroidX.Camera.Core.ImageAnalysis analysis = new();
        /// <summary>
        /// Only analysis is on by default here; LifecycleCameraController also enables image
        /// capture by default, so TakePicture fails here until it is turned on.
        /// </summary>
        int useCases = ImageAnalysis;
        CameraDevice? camera;

        public CameraSelector CameraSelector { get; set; } = CameraSelector.DefaultBackCamera;
        public int ImageAnalysisBackpressureStrategy { get; set; }

        public void SetEnabledUseCases(int enabledUseCases) => useCases = enabledUseCases;

        public void BindToLifecycle(ILifecycleOwner lifecycleOwner)
        {
            camera?.Close();
            camera = new CameraDevice(lifecycleOwner, () => (useCases & ImageAnalysis) != 0 ? [analysis] : []);
        }

        public void SetImageAnalysisAnalyzer(IExecutor executor, AndroidX.Camera.Core.ImageAnalysis.IAnalyzer analyzer) => analysis.SetAnalyzer(executor, analyzer);

        /// <summary>A photo is the camera's image, saved as JPEG.</summary>
        public void TakePicture(AndroidX.Camera.Core.ImageCapture.OutputFileOptions outputFileOptions, IExecutor executor, AndroidX.Camera.Core.ImageCapture.IOnImageSavedCallback imageSavedCallback)
        {
            using var frame = (useCases & ImageCapture) != 0 && camera != null ? CameraDevice.Frame() : null;
            if (frame == null)
            {
                executor.Execute(new Runnable(() => imageSavedCallback.OnError(new ImageCaptureException("no image captured"))));
                return;
            }
            // A write failure throws to the caller here; CameraX reports it through OnError.
            using (var file = File.Create(outputFileOptions.File.AbsolutePath))
                frame.Encode(file, SKEncodedImageFormat.Jpeg, 90);
            executor.Execute(new Runnable(() => imageSavedCallback.OnImageSaved(new AndroidX.Camera.Core.ImageCapture.OutputFileResults())));
        }

        public Recording StartRecording(FileOutputOptions outputOptions, AndroidX.Camera.View.Video.AudioConfig audioConfig, IExecutor executor, AndroidX.Core.Util.IConsumer listener)
        {
            if ((useCases & VideoCapture) == 0 || camera == null) throw new Java.Lang.Exception("video capture is not enabled or not bound");
            return new Recording(outputOptions.File.AbsolutePath, recordEvent => executor.Execute(new Runnable(() => listener.Accept(recordEvent))));
        }
    }
}
