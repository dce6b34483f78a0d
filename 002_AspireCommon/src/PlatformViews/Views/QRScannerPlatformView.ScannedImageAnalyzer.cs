/*
 * Scans each camera frame for QR codes with ML Kit and passes the first code's display text to
 * Success. A new scanner is created for each frame and is closed, together with the frame, in the
 * completion listener once processing ends.
 */
using Java.Util.Concurrent.Atomic;
using System;
using Android.Media;
using Android.Graphics;
using Android.Runtime;
using AndroidX.Camera.Core;
using Java.Lang;
using Xamarin.Google.MLKit.Vision.BarCode;
using Xamarin.Google.MLKit.Vision.Common;
using IOException = System.IO.IOException;
using Aspire.Common.Utilities;


namespace Aspire.Common.PlatformViews.Views;

public class ScannedImageAnalyzer(Action<string?> Success) : Java.Lang.Object, ImageAnalysis.IAnalyzer
{
	private readonly Action<string?> Success = Success;

	/// <summary>
	/// A small requested analysis size; CameraX may choose a different supported one.
	/// </summary>
	public Android.Util.Size? DefaultTargetResolution => new (50, 50);

	public void Analyze(IImageProxy p0)
    {
        if (p0.Image is { } mediaImage)
        {
			// Rotation is passed in so ML Kit can read codes in a rotated frame without rotating
			// the image first.
			var image = InputImage.FromMediaImage(mediaImage, p0.ImageInfo.RotationDegrees);

            
            var options = new BarcodeScannerOptions.Builder()
                .SetBarcodeFormats(Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode.FormatQrCode)
                .EnableAllPotentialBarcodes()
                .Build();

			var scanner = BarcodeScanning.GetClient(options);

			var result = scanner.Process(image)
				.AddOnSuccessListener(new ScanSuccess((barcodes =>
				{
					if (barcodes.Count > 0)
					{
						var barcode = barcodes[0] as Xamarin.Google.MLKit.Vision.Barcode.Common.Barcode;
						if (barcode != null)
						{
							AppLogger.LogInformation(nameof(QRScannerPlatformView), "scanned something", barcode.DisplayValue ?? "");
							// DisplayValue may be null; QRScannerPlatformView drops null or empty
							// values.
							this.Success?.Invoke(barcode.DisplayValue);
						}
					}
				})))
				.AddOnCompleteListener(new ScanComplete(() =>
				{
					scanner.Close();
					p0.Close();
				}));
		}
		else
		{
			// Frames with no media image are closed at once so analysis keeps going.
			p0.Close();
		}
    }
}
