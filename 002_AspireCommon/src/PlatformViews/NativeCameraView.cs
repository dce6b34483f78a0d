namespace Aspire.Common.PlatformViews
{
    /// <summary>A photo and video camera; its platform view fills the capture delegates.</summary>
    public class NativeCameraView : View
    {
        /// <summary>
        /// Defaults to the rear camera. A change while the camera runs switches it at once through
        /// the platform view's PropertyChanged handler.
        /// </summary>
        public static readonly BindableProperty CameraPositionProperty =
            BindableProperty.Create(nameof(CameraPosition), typeof(CameraPosition), typeof(NativeCameraView), CameraPosition.RearFacing);

        public CameraPosition CameraPosition
        {
            get => (CameraPosition)GetValue(CameraPositionProperty);
            set => SetValue(CameraPositionProperty, value);
        }

        /// <summary>
        /// Set by the platform view when the permission check answers; false until then.
        /// </summary>
        public bool HaveCameraPermissions { get; set; }

        /// <summary>Takes a photo and hands the saved file's path to the callback.</summary>
        public Action<Action<string>> TakePhoto { get; set; } = _ => { };
        /// <summary>
        /// These do nothing until the platform view replaces them.
        /// </summary>
        public Action StartVideoRecording { get; set; } = () => { };
        /// <summary>Ends the recording and hands the saved video's path to the callback.</summary>
        public Action<Action<string>> EndVideoRecording { get; set; } = _ => { };
    }
}
