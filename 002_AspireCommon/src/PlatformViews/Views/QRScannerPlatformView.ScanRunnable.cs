/*
 * Runs when the camera provider future completes and binds a preview and a QR frame analyzer to
 * the activity's lifecycle. The preview draws into the given PreviewView. Frames are analyzed on
 * the supplied executor by ScannedImageAnalyzer, and its decoded text goes to Success.
 */
using Android.Content;
using Android.Media;
using Android.Graphics;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using Android.OS;
using AndroidX.Camera.Core;
using AndroidX.Camera.Lifecycle;
using AndroidX.Camera.View;
using AndroidX.Lifecycle;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using AndroidX.Core.Graphics;
using Google.Common.Util.Concurrent;
using Java.Lang;
using Java.Util.Concurrent;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Barcode.Common;
using Xamarin.Google.MLKit.Vision.Common;
using Xamarin.Google.MLKit.Vision.Barcode;
using static Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode;
using Aspire.Common.Utilities;
using Exception = Java.Lang.Exception;


namespace Aspire.Common.PlatformViews.Views;

public class ScanRunnable(
	Context context,
	PreviewView previewView,
	IExecutorService cameraExecutor,
	IListenableFuture cameraProviderFuture,
	Action<string> Success) : Java.Lang.Object, IRunnable
{
	private readonly Context Context = context;
	private readonly PreviewView PreviewView = previewView;
	private readonly IExecutorService CameraExecutor = cameraExecutor;
	private readonly IListenableFuture CameraProviderFuture = cameraProviderFuture;
	private readonly Action<string> Success = Success;
	
	public void Run()
	{
		try
		{
			// Used to bind the lifecycle of cameras to the lifecycle owner
			if (this.CameraProviderFuture.Get() is ProcessCameraProvider cameraProvider)
			{

				// Preview
				var preview = new Preview.Builder().Build();
				preview.SetSurfaceProvider(PreviewView.SurfaceProvider);
                
				// Frame by frame analyze
				var imageAnalysis = new ImageAnalysis.Builder()
					.SetBackpressureStrategy(ImageAnalysis.StrategyKeepOnlyLatest)
					.Build();

				// Analysis runs on CameraExecutor, off the main thread, and only the newest frame
				// is kept while one is being scanned.
				imageAnalysis.SetAnalyzer(this.CameraExecutor, new ScannedImageAnalyzer(this.Success));

				// Select back camera as a default
				var cameraSelector = CameraSelector.DefaultBackCamera;
				// Unbinding first removes use cases from any earlier binding on this process-wide
				// provider, including those from a previous StartCamera call.
				cameraProvider.UnbindAll();
				// Context must be the MauiAppCompatActivity itself; the cast makes the camera
				// follow that activity's lifecycle.
				cameraProvider.BindToLifecycle((AndroidX.Lifecycle.ILifecycleOwner)(MauiAppCompatActivity)this.Context, cameraSelector, preview, imageAnalysis);
			}
		}
		catch (Exception e)
		{
			// Only Java exceptions are caught, because of the alias; they are logged and the
			// camera stays unbound.
			AppLogger.LogError(nameof(QRScannerPlatformView), "Android - ScanRunnable", e);
		}
	}
}
