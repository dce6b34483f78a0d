/*
 * Android view behind QRScannerView: it wires the view's StartScanning and StopScanning actions
 * and asks for permissions. Once they are granted, it adds a PreviewView and starts CameraX with a
 * QR analyzer. Decoded text goes to CodeScanned unless scanning has been stopped. _Stopped is the
 * shared flag: StopScanning sets it and unbinds the camera, and StartScanning restarts the camera
 * only after such a stop.
 */
using Android.Content;
using Android.Runtime;
using Android.Widget;
using Android.Views;
using AndroidX.Core.Content;
using AndroidX.AppCompat.Widget;
using AndroidX.Camera.View;
using AndroidX.Camera.Core;
using AndroidX.Camera.Lifecycle;
using AndroidX.AppCompat.App;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Common;
using Java.Lang;
using Android.Media;
using Android.Graphics;
using Android.Gms.Tasks;
using Java.Util.Concurrent;
using Google.Common.Util.Concurrent;
using Java.Interop;
using AndroidX.AppCompat.Content.Res;
using Microsoft.Maui.ApplicationModel;
using Java.Util.Concurrent.Atomic;
using Aspire.Common.PlatformViews.Utilities;

namespace Aspire.Common.PlatformViews.Views;

using View = Android.Views.View;

public class QRScannerPlatformView : RelativeLayout
{
	private readonly Context _Context;
	private readonly QRScannerView _ScannerView;

	private IExecutorService? _CameraExecutor;
	private PreviewView? _PreviewView;
	private bool _Stopped;

	#region Methods

	#region Constructors
	public QRScannerPlatformView(Context context, QRScannerView scannerView) : base(context)
	{
		this._Context = context;
		this._ScannerView = scannerView;
		// QRScannerView holds these delegates, so calls made on it reach this instance.
		this._ScannerView.StartScanning = this.StartScanning;
		this._ScannerView.StopScanning = this.StopScanning;
		this.LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent);
		// One background thread for frame analysis, shut down only in the finalizer.
		this._CameraExecutor = Executors.NewSingleThreadExecutor();

		// Fire-and-forget: the constructor returns before permissions are decided, and the preview
		// is added only if they are granted.
		_ = Utils.CheckCameraPermissions(granted =>
		{
			this._ScannerView.HaveCameraPermissions = granted;
			// The sender is null, so subscribers learn the result only through the args.
			this._ScannerView.CameraPermissionResult?.Invoke(null, new CameraPermissionsEventArgs { Granted = granted });
			if (granted)
			{
				this.SetupControls();
				this.StartCamera();
			}
		});
	}

	~QRScannerPlatformView()
	{
		this._CameraExecutor?.Shutdown();
		this._CameraExecutor?.Dispose();
	}
	#endregion

	#region Private Methods
	private void SetupControls()
    {
	    this._PreviewView = new PreviewView(this._Context)
		    { LayoutParameters = new LayoutParams(LayoutParams.MatchParent, LayoutParams.MatchParent) };
        
		this.AddView(this._PreviewView);
    }

    private void StartCamera()
    {
	    // Without permission SetupControls never ran, so _PreviewView is null and no camera
	    // starts.
	    if (this._PreviewView == null || this._CameraExecutor == null)
		    return;

	    var cameraProviderFuture = ProcessCameraProvider.GetInstance(this._Context);
	    
	    cameraProviderFuture.AddListener(
		    new ScanRunnable(this._Context, this._PreviewView, this._CameraExecutor, cameraProviderFuture, (scanned) =>
		    {
                // Frames already in flight after StopScanning are filtered out here by _Stopped.
                if (string.IsNullOrEmpty(scanned) == false && !this._Stopped)
                    this._ScannerView.CodeScanned?.Invoke(null, new QRScanEventArgs { ScannedContent = scanned });
            }),
		    ContextCompat.GetMainExecutor(this._Context)
	    );
    }
	
    private void StartScanning()
    {
        // _Stopped starts false, so calling this before any stop does nothing.
        if (!this._Stopped)
            return;

        this._Stopped = false;
        this.StartCamera();
    }
    
    private void StopScanning()
    {
        // Get blocks the caller until the provider is available; UnbindAll releases every use case
        // bound through this process-wide provider.
        this._Stopped = true;
        (ProcessCameraProvider.GetInstance(this._Context).Get() as ProcessCameraProvider)?.UnbindAll();
    }
	#endregion
	
    #endregion
}
