/*
 * Android handler that puts a CameraX preview inside a RelativeLayout, passes each analyzed frame
 * to the view as PNG bytes, and records an MP4 video alongside a separate WAV file from
 * WavRecorder. Setting Position to anything but Off checks camera permission, builds the executors
 * and the preview, and configures a LifecycleCameraController once the camera provider is ready.
 * Commands from the view start, stop or query a recording. Recording is the shared state that
 * tells them whether one is running. The audio and video files share one base name, so
 * FinishRecording can report both paths together.
 */
using Android.Content;
using Android.Util;
using Android.Widget;
using Android.Views;

using Android.Graphics;
using Microsoft.Maui.Handlers;
using Java.Lang;
using static Android.Provider.MediaStore;
using AndroidX.Camera.Core;
using Java.Util.Concurrent;
using Android.Media;
using AndroidX.Camera.View;
using AndroidX.Core.Content;
using AndroidX.Lifecycle;
using AndroidX.AppCompat.App;
using Google.Common.Util.Concurrent;
using AndroidX.Camera.Lifecycle;
using static AndroidX.Camera.Core.ImageAnalysis;
using Android.Renderscripts;
using CommunityToolkit.Maui.Core;
using Aspire.Common.Services;
using Microsoft.Maui.ApplicationModel;
using Exception = Java.Lang.Exception;
using AndroidX.Camera.Video;
using Android.Provider;
using Javax.Net.Ssl;
using Java.IO;
using AndroidX.Core.Util;
using CommunityToolkit.Maui.Alerts;

namespace Aspire.Common.PlatformViews.Handlers;

public class FaceDetectionCameraViewHandler : ViewHandler<FaceDetectionCameraView, RelativeLayout>
{
    /// <summary>
    /// Only Position is mapped on top of the base view mapper, so camera setup runs when the view
    /// is first mapped and again each time Position changes.
    /// </summary>
    public static IPropertyMapper<FaceDetectionCameraView, FaceDetectionCameraViewHandler> PropertyMapper =
        new PropertyMapper<FaceDetectionCameraView, FaceDetectionCameraViewHandler>(ViewHandler.ViewMapper)
        {
            [nameof(FaceDetectionCameraView.Position)] = MapCameraPosition
        };
    
    /// <summary>
    /// Each command the view sends is routed to a static Map method below, together with the
    /// command's args object.
    /// </summary>
    public static CommandMapper<FaceDetectionCameraView, FaceDetectionCameraViewHandler> CommandMapper = new (ViewHandler.ViewCommandMapper)
    {
        [nameof(FaceDetectionCameraView.StopRequested)] = MapStopRequested,
        [nameof(FaceDetectionCameraView.MaxAmplitudeRequested)] = MapMaxAmplitudeRequested,
        [nameof(FaceDetectionCameraView.StartRecordRequested)] = MapStartRecordRequested,
        [nameof(FaceDetectionCameraView.StopRecordRequested)] = MapStopRecordRequested,
    };

    public bool HavePermissions { get; private set; }
    public PreviewView? PreviewView { get; private set; }
    public IExecutorService? CameraExecutor { get; private set; }
    public IExecutorService? ImageAnalysisExecutor { get; private set; }
    public ImageAnalysis? ImageAnalysis { get; private set; }
    public LifecycleCameraController? CameraController { get; private set; }
    public Recording? Recording { get; private set; }
    /// <summary>
    /// Created with the handler and reused for every recording; its SavePath and FileName back
    /// AudioPath and AudioFileName.
    /// </summary>
    public WavRecorder AudioRecord { get; private set; } = new();

    /// <summary>
    /// Set by MapStartRecordRequested and kept after stopping, so FinishRecording can still report
    /// them.
    /// </summary>
    public string VideoPath { get; private set; } = string.Empty;
    public string VideoFileName { get; private set; } = string.Empty;

    public string AudioPath => this.AudioRecord.SavePath;
    public string AudioFileName => this.AudioRecord.FileName;
    
    public FaceDetectionCameraViewHandler() : base(PropertyMapper, CommandMapper)
    {

    }

    protected override RelativeLayout CreatePlatformView()
    {
        return new RelativeLayout(Context!);
    }

    protected override void ConnectHandler(RelativeLayout platformView)
    {
        base.ConnectHandler(platformView);
    }

    protected override void DisconnectHandler(RelativeLayout platformView)
    {
        platformView.Dispose();
        base.DisconnectHandler(platformView);
    }

    /// <summary>
    /// Mapper actions return void, so this runs as async void and the mapper does not wait for the
    /// camera; with Off nothing is created or torn down.
    /// </summary>
    public static async void MapCameraPosition(FaceDetectionCameraViewHandler handler, FaceDetectionCameraView cameraView)
    {
        if (cameraView.Position == FDCameraPosition.Off)
            return;
        // This only checks the current status and does not prompt, so permission must already have
        // been granted, for example through Utils.CheckCameraPermissions.
        var cameraStatus = await Permissions.CheckStatusAsync<Permissions.Camera>();
        handler.HavePermissions = cameraStatus == PermissionStatus.Granted;
        if (handler.HavePermissions)
        {
            // Every mapping with a non-Off position creates fresh executors and adds another
            // PreviewView to the layout.
            handler.CameraExecutor = Executors.NewSingleThreadExecutor();
            handler.ImageAnalysisExecutor = Executors.NewSingleThreadExecutor();
            handler.PreviewView = new PreviewView(handler.Context!);
            handler.PreviewView.LayoutParameters = new Android.Views.ViewGroup.LayoutParams(Android.Views.ViewGroup.LayoutParams.MatchParent, Android.Views.ViewGroup.LayoutParams.MatchParent);
            handler.PlatformView!.AddView(handler.PreviewView);

            // The future's value is never read; its listener only signals that the camera provider
            // is ready before the controller is built.
            var cameraProviderFuture = ProcessCameraProvider.GetInstance(handler.Context!);
            
            cameraProviderFuture.AddListener(
                new CameraRunnable(() =>
                {
                    // Exception is Java.Lang.Exception here because of the alias at the top, so
                    // only Java exceptions are swallowed; a failure can leave the camera partly
                    // configured, and a null CameraController makes MapStartRecordRequested return
                    // early.
                    try
                    {
                        handler.CameraController = new LifecycleCameraController(handler.Context!);
                        handler.CameraController.SetEnabledUseCases(AndroidX.Camera.View.CameraController.ImageAnalysis | AndroidX.Camera.View.CameraController.VideoCapture);
                        // The cast requires the current activity to be a MauiAppCompatActivity,
                        // and binding ties the camera to that activity's lifecycle.
                        handler.CameraController.BindToLifecycle((MauiAppCompatActivity)Microsoft.Maui.ApplicationModel.Platform.CurrentActivity!);
                        handler.PreviewView.Controller = handler.CameraController;
                        // The back camera is the fallback for any Position other than Front.
                        var cs = CameraSelector.DefaultBackCamera;
                        switch (cameraView.Position)
                        {
                            case FDCameraPosition.Front:
                                cs = CameraSelector.DefaultFrontCamera;
                                break;
                            case FDCameraPosition.Rear:
                                cs = CameraSelector.DefaultBackCamera;
                                break;
                        }
                        handler.CameraController.CameraSelector = cs;
                        // Frames that arrive while the analyzer is busy are dropped, so it always
                        // works on the newest one.
                        handler.CameraController.ImageAnalysisBackpressureStrategy = ImageAnalysis.StrategyKeepOnlyLatest;
                        handler.CameraController.SetImageAnalysisAnalyzer(handler.ImageAnalysisExecutor!, new ImgAnalyzerDelegate((sample) =>
                        {
                            // Runs on ImageAnalysisExecutor, not the UI thread, and each processed
                            // frame replaces the previous sample.
                            cameraView.CurrentImageSample = sample;
                        }));
                    }
                    catch (Exception) { }
                }),
                ContextCompat.GetMainExecutor(handler.Context!));
		}
    }

    /// <summary>
    /// Stops audio and video without raising RecordingHasFinished.
    /// </summary>
    public static void MapStopRequested(FaceDetectionCameraViewHandler handler, FaceDetectionCameraView cameraView, object? args)
    {
        FinishRecording(handler, cameraView, false);
	}

    public static void MapMaxAmplitudeRequested(FaceDetectionCameraViewHandler handler, FaceDetectionCameraView cameraView, object? args)
    {
	    // The result is written back into the args object; it stays unchanged when args is another
	    // type or no recording is active.
	    if (args is not AmplitudeArgs message) 
		    return;

	    if (handler.Recording != null && handler.AudioRecord != null)
		    message.CurrentMax = handler.AudioRecord.CurrentMaxAmplitude;
    }

    /// <summary>
    /// Acts as a toggle: a call made while recording stops both streams and returns without
    /// starting a new recording and without raising RecordingHasFinished.
    /// </summary>
    public static void MapStartRecordRequested(FaceDetectionCameraViewHandler handler, FaceDetectionCameraView cameraView, object? args)
    {
        if (handler.Recording != null)
        {
            handler.AudioRecord.StopRecord();
            handler.Recording.Stop();
            handler.Recording = null;
            return;
        }

        if (handler.CameraController == null)
	        return;
        
        // args is the base file name: for "clip1", audio goes to clip1.wav and video to clip1.mp4,
        // both in AppDataDirectory.
        if (args is not string arg) 
	        return;
        
        // Audio starts before video, and WavRecorder deletes any existing WAV file with the same
        // name.
        handler.AudioRecord.StartRecord(arg);

        handler.VideoFileName = $"{arg}.mp4";
        handler.VideoPath = System.IO.Path.Combine(FileSystem.AppDataDirectory, handler.VideoFileName);

        var video = new Java.IO.File(FileSystem.AppDataDirectory, handler.VideoFileName);

        // The video also carries sound through AudioConfig.Create(true); the consumer receives
        // every record event on the main thread but acts only on Finalize.
        handler.Recording = handler.CameraController.StartRecording(
            new FileOutputOptions.Builder(video).Build(), 
            AndroidX.Camera.View.Video.AudioConfig.Create(true),
            ContextCompat.GetMainExecutor(handler.Context!),
            new VideoConsumer(videoRecordEvent =>
            {
                var finalEvent = videoRecordEvent as VideoRecordEvent.Finalize;
                if (finalEvent == null)
                    return;
                // On error the recording is closed and cleared, so the next start call begins a
                // new recording instead of toggling off.
                if (finalEvent.HasError)
                {
                    handler.Recording?.Close();
                    handler.Recording = null;
                    CommunityToolkit.Maui.Alerts.Toast.Make(LanguageService.Instance["Recording Failed"], ToastDuration.Long, 14).Show();
                    return;
                }
                CommunityToolkit.Maui.Alerts.Toast.Make(LanguageService.Instance["Recording Finished"], ToastDuration.Long, 14).Show();
            })
        );
	}

    public static void MapStopRecordRequested(FaceDetectionCameraViewHandler handler, FaceDetectionCameraView cameraView, object? args)
    {
        FinishRecording(handler, cameraView, true);
    }

    /// <summary>
    /// StopRecord joins the audio thread, so the WAV file is fully written before the event fires;
    /// the video file is finalized separately, when its Finalize event reaches the consumer set up
    /// at start.
    /// </summary>
    private static void FinishRecording(FaceDetectionCameraViewHandler handler, FaceDetectionCameraView cameraView, bool shouldFireEvent)
    {
        handler.AudioRecord.StopRecord();
        handler.Recording?.Stop();
        handler.Recording = null;

        if (shouldFireEvent)
        {
            cameraView.RecordingHasFinished?.Invoke(new RecordingFinishedEventArgs
            {
                VideoPath = handler.VideoPath,
                AudioPath = handler.AudioPath,
                AudioFileName = handler.AudioFileName,
                VideoFileName = handler.VideoFileName
            });
        }
    }
}

/// <summary>
/// Bridges the Java consumer callback to a C# action and ignores objects that are not a
/// VideoRecordEvent.
/// </summary>
public class VideoConsumer(Action<VideoRecordEvent> accept) : Java.Lang.Object, IConsumer
{
    public void Accept(Java.Lang.Object? t)
    {
        if (t is VideoRecordEvent videoEvent)
        {
            accept?.Invoke(videoEvent);
        }
    }
}

/// <summary>
/// Wraps a C# action as a Java Runnable so it can be registered as a future listener.
/// </summary>
public class CameraRunnable(Action run) : Java.Lang.Object, IRunnable
{
    public void Run()
    {
        run?.Invoke();
    }
}

/// <summary>
/// Turns each camera frame into a 192 by 192 PNG byte array for the view's sample property.
/// </summary>
public class ImgAnalyzerDelegate(Action<byte[]> gotSample) : Java.Lang.Object, ImageAnalysis.IAnalyzer
{
    /// <summary>
    /// This is the requested analysis size; CameraX may pick a nearby supported resolution.
    /// </summary>
    public Android.Util.Size? DefaultTargetResolution => new
    (
        1280,
        720
    );

    public int TargetCoordinateSystem => ImageAnalysis.CoordinateSystemOriginal;

    public void Analyze(IImageProxy p0)
    {
        var bitmap = p0.ToBitmap();
        try
        {
            Matrix? m = new Matrix();
            // Rotating by RotationDegrees makes the frame upright; for example, a 1280x720 frame
            // with 90 degrees becomes 720x1280.
            m.PostRotate(p0.ImageInfo.RotationDegrees);
            var bm = Bitmap.CreateBitmap(bitmap, 0, 0, bitmap.Width, bitmap.Height, m, true);

			var matrix = new Matrix();
            // Mirrors horizontally whichever camera is selected.
            matrix.PreScale(-1, 1);
			var mirroredBitmap = Bitmap.CreateBitmap(bm, 0, 0, bm.Width, bm.Height, matrix, true);
			// Scaling does not keep the aspect ratio: 720x1280 becomes 192x192, so the height is
			// compressed more than the width.
			var resisedBitmap = Bitmap.CreateScaledBitmap(mirroredBitmap, 192, 192, false);

			var stream = new MemoryStream();
			resisedBitmap.Compress(Bitmap.CompressFormat.Png, 100 /*ignored for PNG*/, stream);
			var bitmapData = stream.ToArray();
			// The intermediate bitmaps are recycled only after the PNG bytes have been copied out
			// of them.
			bm.Recycle();
			mirroredBitmap.Recycle();
			resisedBitmap.Recycle();
            gotSample?.Invoke(bitmapData);
        }
        catch
        { }
        finally
        {
            // The proxy is closed even when conversion throws, so CameraX can deliver the next
            // frame; a failed frame simply produces no sample.
            bitmap.Recycle();
            p0.Close();
        }
	}
}
