/*
 * Hosts a CameraX preview inside an Android RelativeLayout for NativeCameraView and points the
 * view's TakePhoto, StartVideoRecording and EndVideoRecording delegates at its own methods. The
 * camera starts only after the permission check reports a grant; until then the controller is null
 * and each capture method returns without acting. Photos and videos are written to
 * FileSystem.AppDataDirectory under time-stamped names, and the saved path reaches the caller
 * through a callback on the main executor. The active Recording and the pending end callback live
 * in fields, so one recording runs at a time and its finalize event can report the file.
 */
using System.ComponentModel;
using Android.Content;
using Android.Widget;
using AndroidX.Camera.Core;
using AndroidX.Camera.Video;
using AndroidX.Camera.View;
using AndroidX.Core.Content;
using Aspire.Common.PlatformViews.Utilities;
using Aspire.Common.Utilities;
using Microsoft.Maui.Storage;

namespace Aspire.Common.PlatformViews.Views;

/// <summary>
/// The Android camera behind NativeCameraView: a CameraX preview whose controller takes photos and records videos
/// into the app's data folder, handing each saved file's path to the view's callbacks.
/// </summary>
public class NativeCameraPlatformView : RelativeLayout
{
	private readonly Context _Context;
	private readonly NativeCameraView _CameraView;
	private LifecycleCameraController? _CameraController;
	private Recording? _Recording;
	private Action<string>? _RecordingSaved;

	public NativeCameraPlatformView(Context context, NativeCameraView cameraView) : base(context)
	{
		this._Context = context;
		this._CameraView = cameraView;
		// Replaces the view's no-op delegates, so the view's calls now reach this class.
		this._CameraView.TakePhoto = this.TakePhoto;
		this._CameraView.StartVideoRecording = this.StartVideoRecording;
		this._CameraView.EndVideoRecording = this.EndVideoRecording;
		// Lets a CameraPosition change switch the running camera.
		this._CameraView.PropertyChanged += this.CameraView_PropertyChanged;
		this.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);

		// The outcome arrives through the callback, which records the permission on the view
		// either way; the returned task is discarded.
		_ = Utils.CheckCameraPermissions(granted =>
		{
			this._CameraView.HaveCameraPermissions = granted;
			if (granted)
				this.StartCamera();
		});
	}

	private void StartCamera()
	{
		var previewView = new PreviewView(this._Context)
			{ LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) };
		this.AddView(previewView);

		this._CameraController = new LifecycleCameraController(this._Context);
		this._CameraController.SetEnabledUseCases(CameraController.ImageCapture | CameraController.VideoCapture);
		this._CameraController.CameraSelector = this.SelectedCamera();
		// The Context must implement ILifecycleOwner, such as an activity, or this cast throws
		// InvalidCastException.
		this._CameraController.BindToLifecycle((AndroidX.Lifecycle.ILifecycleOwner)this._Context);
		previewView.Controller = this._CameraController;
	}

	private CameraSelector SelectedCamera() =>
		this._CameraView.CameraPosition == CameraPosition.FrontFacing ? CameraSelector.DefaultFrontCamera : CameraSelector.DefaultBackCamera;

	private void CameraView_PropertyChanged(object? sender, PropertyChangedEventArgs e)
	{
		// A change before the camera starts is ignored; StartCamera reads the current position
		// when it runs.
		if (e.PropertyName == nameof(NativeCameraView.CameraPosition) && this._CameraController != null)
			this._CameraController.CameraSelector = this.SelectedCamera();
	}

	private void TakePhoto(Action<string> saved)
	{
		if (this._CameraController == null)
			return;

		// The name carries the time to the millisecond, so successive photos get distinct files.
		var photo = new Java.IO.File(FileSystem.AppDataDirectory, $"photo_{DateTime.Now:yyyyMMdd_HHmmssfff}.jpg");
		// The callback gets the path only on success; on failure PhotoSaved logs the exception and
		// saved is never called.
		this._CameraController.TakePicture(
			new ImageCapture.OutputFileOptions.Builder(photo).Build(),
			ContextCompat.GetMainExecutor(this._Context),
			new PhotoSaved(() => saved(photo.AbsolutePath)));
	}

	private void StartVideoRecording()
	{
		// A second start while recording is ignored, so only one Recording exists at a time.
		if (this._CameraController == null || this._Recording != null)
			return;

		var video = new Java.IO.File(FileSystem.AppDataDirectory, $"video_{DateTime.Now:yyyyMMdd_HHmmssfff}.mp4");
		// AudioConfig.Create(true) records sound along with the video.
		this._Recording = this._CameraController.StartRecording(
			new FileOutputOptions.Builder(video).Build(),
			AndroidX.Camera.View.Video.AudioConfig.Create(true),
			ContextCompat.GetMainExecutor(this._Context),
			new VideoEvents(videoRecordEvent =>
			{
				// A clean finalize hands the path to the callback that EndVideoRecording stored;
				// if no callback was stored, nothing is reported.
				if (videoRecordEvent is VideoRecordEvent.Finalize { HasError: false })
					this._RecordingSaved?.Invoke(video.AbsolutePath);
				else if (videoRecordEvent is VideoRecordEvent.Finalize)
				{
					// ended with an error before it was stopped: the next start records anew
					if (this._RecordingSaved == null)
						this._Recording = null;
					AppLogger.LogError(nameof(NativeCameraPlatformView), nameof(StartVideoRecording), $"The recording of {video.AbsolutePath} ended with an error.");
				}
				this._RecordingSaved = null;
			}));
	}

	private void EndVideoRecording(Action<string> saved)
	{
		if (this._Recording == null)
			return;

		// The callback is stored before Stop so the later finalize event can find it. _Recording
		// is cleared at once, so a new start is allowed before that event arrives.
		this._RecordingSaved = saved;
		this._Recording.Stop();
		this._Recording = null;
	}

	private class VideoEvents(Action<VideoRecordEvent> accept) : Java.Lang.Object, AndroidX.Core.Util.IConsumer
	{
		public void Accept(Java.Lang.Object? t)
		{
			// Only VideoRecordEvent objects are passed on; anything else is dropped.
			if (t is VideoRecordEvent videoRecordEvent)
				accept(videoRecordEvent);
		}
	}

	private class PhotoSaved(Action saved) : Java.Lang.Object, ImageCapture.IOnImageSavedCallback
	{
		public void OnImageSaved(ImageCapture.OutputFileResults outputFileResults) => saved();

		public void OnError(ImageCaptureException exception) =>
			AppLogger.LogError(nameof(NativeCameraPlatformView), nameof(TakePhoto), exception);
	}
}
