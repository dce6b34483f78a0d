// Stand-in for the Google bindings (Android.Gms.Tasks, Firebase, Firebase.Messaging, Xamarin.Google.MLKit):
// tasks that complete and call their listeners on the main thread; a Firebase token made when the process
// starts and push messages delivered to the app's messaging service (FirebaseMessaging.Deliver, stand-in
// plumbing for the cloud); ML Kit's barcode scanner reading the frame with ZXing.Net.
using System.Security.Cryptography;
using Android.Content;
using Android.OS;
using SkiaSharp;

namespace Android.Gms.Tasks
{
    public interface IOnSuccessListener { void OnSuccess(Java.Lang.Object? result); }
    public interface IOnCompleteListener { void OnComplete(Task task); }

    public class Task : Java.Lang.Object
    {
        readonly System.Threading.Tasks.Task<Java.Lang.Object?> work;
        internal Task(System.Threading.Tasks.Task<Java.Lang.Object?> work) => this.work = work;

        public bool IsSuccessful => work.IsCompletedSuccessfully;

        public Task AddOnSuccessListener(IOnSuccessListener listener)
        {
            work.ContinueWith(done =>
            {
                if (done.IsCompletedSuccessfully) Looper.PostToMain(() => listener.OnSuccess(done.Result));
            });
            return this;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            work.ContinueWith(_ => Looper.PostToMain(() => listener.OnComplete(this)));
            return this;
        }
    }
}

namespace Firebase
{
    public sealed class FirebaseApp : Java.Lang.Object
    {
        public static FirebaseApp? Instance { get; private set; }
        public static FirebaseApp? InitializeApp(Context context) => Instance ??= new FirebaseApp();
    }
}

namespace Firebase.Messaging
{
    public sealed class FirebaseMessaging : Java.Lang.Object
    {
        public static FirebaseMessaging Instance { get; } = new();
        readonly string token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(96)).Replace('+', '-').Replace('/', '_');

        public Android.Gms.Tasks.Task GetToken() => new(System.Threading.Tasks.Task.FromResult<Java.Lang.Object?>(token));

        /// <summary>Stand-in plumbing: a push message arrives; the app's messaging service (from its manifest entry) receives it.</summary>
        public void Deliver(IDictionary<string, string> data, string? title = null, string? body = null)
        {
            var service = (FirebaseMessagingService)Android.App.ActivityThread.StartService("com.google.firebase.MESSAGING_EVENT");
            service.OnMessageReceived(new RemoteMessage(data, title == null && body == null ? null : new RemoteMessage.Notification(title, body)));
        }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message) { }
    }

    public class RemoteMessage : Java.Lang.Object
    {
        readonly Notification? notification;
        internal RemoteMessage(IDictionary<string, string> data, Notification? notification) { Data = data; this.notification = notification; }
        public IDictionary<string, string> Data { get; }
        public Notification? GetNotification() => notification;

        public class Notification(string? title, string? body) : Java.Lang.Object
        {
            public string? Title { get; } = title;
            public string? Body { get; } = body;
        }
    }
}

namespace Xamarin.Google.MLKit.Vision.Common
{
    public sealed class InputImage : Java.Lang.Object
    {
        internal readonly SKBitmap Pixels;
        InputImage(SKBitmap pixels) => Pixels = pixels;
        /// <summary>
        /// The rotation is ignored here and the pixels are used as they are, unlike ML Kit, which
        /// rotates the frame by rotationDegrees before detecting.
        /// </summary>
        public static InputImage FromMediaImage(Android.Media.Image image, int rotationDegrees) => new(image.Pixels);
        public static InputImage FromBitmap(Android.Graphics.Bitmap bitmap, int rotationDegrees) => new(bitmap.Pixels);
    }
}

namespace Xamarin.Google.MLKit.Vision.Barcode.Common
{
    public class Barcode : Java.Lang.Object
    {
        public const int FormatQrCode = 256;
        public string? DisplayValue { get; init; }
    }
}

namespace Xamarin.Google.MLKit.Vision.BarCode
{
    using Xamarin.Google.MLKit.Vision.Barcode.Common;
    using Xamarin.Google.MLKit.Vision.Common;

    public sealed class BarcodeScannerOptions : Java.Lang.Object
    {
        internal readonly int[] Formats;
        BarcodeScannerOptions(int[] formats) => Formats = formats;

        public class Builder
        {
            int[] formats = [];
            public Builder SetBarcodeFormats(int format, params int[] moreFormats) { formats = [format, .. moreFormats]; return this; }
            /// <summary>
            /// Does nothing in this stub; in ML Kit this makes the scanner also return barcodes it
            /// found but could not decode.
            /// </summary>
            public Builder EnableAllPotentialBarcodes() => this;
            public BarcodeScannerOptions Build() => new(formats);
        }
    }

    public interface IBarcodeScanner { Android.Gms.Tasks.Task Process(InputImage image); void Close(); }

    public static class BarcodeScanning
    {
        public static IBarcodeScanner GetClient(BarcodeScannerOptions options) => new Scanner(options);

        /// <summary>Decodes the frame's QR codes with ZXing.Net, off the main thread.</summary>
        sealed class Scanner(BarcodeScannerOptions options) : Java.Lang.Object, IBarcodeScanner
        {
            public Android.Gms.Tasks.Task Process(InputImage image) => new(System.Threading.Tasks.Task.Run<Java.Lang.Object?>(() =>
            {
                var barcodes = new Android.Runtime.JavaList();
                // Only QR codes are read here, and at most one per frame; ML Kit reads every
                // format asked for and returns each barcode it finds.
                if (!options.Formats.Contains(Barcode.FormatQrCode)) return barcodes;
                using var pixels = image.Pixels.Copy(SKColorType.Bgra8888);
                var source = new ZXing.RGBLuminanceSource(pixels.Bytes, pixels.Width, pixels.Height, ZXing.RGBLuminanceSource.BitmapFormat.BGRA32);
                var reader = new ZXing.BarcodeReaderGeneric { Options = { PossibleFormats = [ZXing.BarcodeFormat.QR_CODE], TryHarder = true } };
                var result = reader.Decode(source);
                return result == null ? barcodes : new Android.Runtime.JavaList(new[] { new Barcode { DisplayValue = result.Text } });
            }));

            /// <summary>
            /// An empty body here; ML Kit's Close releases the scanner's resources.
            /// </summary>
            public void Close() { }
        }
    }
}
