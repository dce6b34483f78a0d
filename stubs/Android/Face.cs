// Stand-in for ML Kit's face detection (the Xamarin.Google.MLKit.Vision.Face binding): no face model, a plain
// skin-tone finder. The face's bounding box is the bounds of the frame's skin-toned pixels (the outer 5 % of them
// on each side left out as strays); a frame with hardly any skin has no face.
using SkiaSharp;
using Xamarin.Google.MLKit.Vision.Common;

namespace Xamarin.Google.MLKit.Vision.Face
{
    public class Face : Java.Lang.Object
    {
        internal Face(Android.Graphics.Rect boundingBox) => BoundingBox = boundingBox;
        public Android.Graphics.Rect BoundingBox { get; }
    }

    public interface IFaceDetector { Android.Gms.Tasks.Task Process(InputImage image); }

    public static class FaceDetection
    {
        public static IFaceDetector GetClient() => new Detector();

        /// <summary>Finds the skin-toned pixels of the frame, off the main thread.</summary>
        sealed class Detector : Java.Lang.Object, IFaceDetector
        {
            public Android.Gms.Tasks.Task Process(InputImage image) => new(System.Threading.Tasks.Task.Run<Java.Lang.Object?>(() =>
            {
                var pixels = image.Pixels;
                var columns = new int[pixels.Width];
                var rows = new int[pixels.Height];
                var count = 0;
                for (var y = 0; y < pixels.Height; y++)
                    for (var x = 0; x < pixels.Width; x++)
                        if (IsSkin(pixels.GetPixel(x, y))) { columns[x]++; rows[y]++; count++; }
                if (count < pixels.Width * pixels.Height / 100) return new Android.Runtime.JavaList();
                var box = new Android.Graphics.Rect(Share(columns, count * 0.05), Share(rows, count * 0.05), Share(columns, count * 0.95) + 1, Share(rows, count * 0.95) + 1);
                return new Android.Runtime.JavaList(new[] { new Face(box) });
            }));

            /// <summary>A common RGB rule for skin in daylight: reddish, neither grey nor too dark.</summary>
            static bool IsSkin(SKColor c) => c.Red > 95 && c.Green > 40 && c.Blue > 20 && c.Red > c.Blue && c.Red - c.Green > 15 && c.Red - Math.Min(c.Green, c.Blue) > 15;

            /// <summary>The first row or column by which more than the given number of skin pixels have been seen.</summary>
            static int Share(int[] counts, double seen)
            {
                for (var at = 0; at < counts.Length; at++)
                    if ((seen -= counts[at]) < 0) return at;
                return counts.Length - 1;
            }
        }
    }
}
