namespace Aspire.Common.PlatformViews
{
    /// <summary>A camera preview that hands on the text of each QR code it reads; its platform view does the work.</summary>
    public class QRScannerView : View
    {
        /// <summary>
        /// Both are raised with a null sender. CodeScanned fires only for non-empty text while
        /// scanning is not stopped.
        /// </summary>
        public EventHandler<QRScanEventArgs> CodeScanned;
        public EventHandler<CameraPermissionsEventArgs> CameraPermissionResult;

        /// <summary>Set by the platform view.</summary>
        public Action StartScanning { get; set; }
        public Action StopScanning { get; set; }

        /// <summary>
        /// Set when the permission check answers, just before CameraPermissionResult is raised.
        /// </summary>
        public bool HaveCameraPermissions { get; set; }
    }

    public class QRScanEventArgs : EventArgs
    {
        public string ScannedContent { get; set; } = string.Empty;
    }

    public class CameraPermissionsEventArgs : EventArgs
    {
        public bool Granted { get; set; }
    }
}
