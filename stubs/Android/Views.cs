// Stand-in for Mono.Android's views and graphics (Android.Views, Android.Views.InputMethods, Android.Widget,
// Android.Webkit, Android.Graphics, Android.Content.Res, Android.Util): plain views nobody draws; bitmaps
// are SkiaSharp bitmaps.
using SkiaSharp;

namespace Android.Util
{
    /// <summary>
    /// Imitates the Mono.Android view, widget, web view and graphics types with plain objects that
    /// only record what they are given. Bitmap wraps an SKBitmap: CreateBitmap draws it through a
    /// Matrix's SKMatrix, CreateScaledBitmap resizes it and Compress encodes it. WebView keeps its
    /// client, its download listener and its exported interfaces, and replays engine events from
    /// LoadUrl, Download and CallJavascriptInterface.
    /// </summary>
    public class Size(int width, int height) : Java.Lang.Object
    {
        public int Width { get; } = width;
        public int Height { get; } = height;
    }
}

namespace Android.Graphics
{
    public readonly record struct Color(byte A, byte R, byte G, byte B)
    {
        public static Color Transparent => new(0, 0, 0, 0);
    }

    public class Matrix : Java.Lang.Object
    {
        internal SKMatrix Value = SKMatrix.Identity;
        public bool PostRotate(float degrees) { Value = Value.PostConcat(SKMatrix.CreateRotationDegrees(degrees)); return true; }
        public bool PreScale(float sx, float sy) { Value = Value.PreConcat(SKMatrix.CreateScale(sx, sy)); return true; }
    }

    public class Bitmap : Java.Lang.Object
    {
        internal SKBitmap Pixels;
        internal Bitmap(SKBitmap pixels) => Pixels = pixels;
        public int Width => Pixels.Width;
        public int Height => Pixels.Height;

        /// <summary>
        /// The filter argument is ignored here, while Android uses it to smooth a rotated or scaled
        /// copy.
        /// </summary>
        public static Bitmap CreateBitmap(Bitmap source, int x, int y, int width, int height, Matrix? m, bool filter)
        {
            var transform = (m?.Value ?? SKMatrix.Identity).PreConcat(SKMatrix.CreateTranslation(-x, -y));
            var bounds = transform.MapRect(SKRect.Create(x, y, width, height));
            var result = new SKBitmap((int)Math.Round(bounds.Width), (int)Math.Round(bounds.Height));
            using var canvas = new SKCanvas(result);
            canvas.SetMatrix(SKMatrix.CreateTranslation(-bounds.Left, -bounds.Top).PreConcat(transform));
            canvas.DrawBitmap(source.Pixels, 0, 0);
            return new Bitmap(result);
        }

        public static Bitmap CreateScaledBitmap(Bitmap source, int width, int height, bool filter) =>
            new(source.Pixels.Resize(new SKImageInfo(width, height), filter ? SKSamplingOptions.Default : new SKSamplingOptions(SKFilterMode.Nearest)));

        /// <summary>
        /// Answers true once the bytes are written. Unlike Android, which returns false when the
        /// bitmap cannot be compressed, a failed encode here throws.
        /// </summary>
        public bool Compress(CompressFormat format, int quality, Stream stream)
        {
            using var data = Pixels.Encode(format.Format, quality);
            data.SaveTo(stream);
            return true;
        }

        public void Recycle() => Pixels.Dispose();

        public sealed class CompressFormat : Java.Lang.Object
        {
            internal readonly SKEncodedImageFormat Format;
            CompressFormat(SKEncodedImageFormat format) => Format = format;
            public static CompressFormat Png { get; } = new(SKEncodedImageFormat.Png);
        }
    }

    public static class BitmapFactory
    {
        public static Bitmap? DecodeByteArray(byte[] data, int offset, int length) =>
            SKBitmap.Decode(new ReadOnlySpan<byte>(data, offset, length)) is { } pixels ? new Bitmap(pixels) : null;
    }

    public class Rect(int left, int top, int right, int bottom) : Java.Lang.Object
    {
        public float ExactCenterX() => (left + right) / 2f;
        public float ExactCenterY() => (top + bottom) / 2f;
    }
}

namespace Android.Content.Res
{
    public class ColorStateList : Java.Lang.Object
    {
        public Android.Graphics.Color DefaultColor { get; private init; }
        public static ColorStateList ValueOf(Android.Graphics.Color color) => new() { DefaultColor = color };
    }
}

namespace Android.Views
{
    public enum SoftInput { AdjustResize = 0x10, AdjustPan = 0x20 }

    public class View : Java.Lang.Object
    {
        public View(Android.Content.Context? context) => Context = context;
        public Android.Content.Context? Context { get; }
        public int Id { get; set; } = -1;
        static int lastGeneratedId;
        public static int GenerateViewId() => Interlocked.Increment(ref lastGeneratedId);
        public ViewGroup.LayoutParams? LayoutParameters { get; set; }
        /// <summary>
        /// Always null here, because no view is attached to a window. In Android, a view attached
        /// to a window gives that window's token.
        /// </summary>
        public Android.OS.IBinder? WindowToken => null;
        public Android.Content.Res.ColorStateList? BackgroundTintList { get; set; }
        public IOnClickListener? ClickListener { get; private set; }
        public void SetOnClickListener(IOnClickListener? listener) => ClickListener = listener;
        public void ClearFocus() { }

        public interface IOnClickListener { void OnClick(View? v); }
    }

    public class ViewGroup(Android.Content.Context? context) : View(context)
    {
        public List<View> Children { get; } = new();
        /// <summary>
        /// Adds the child even if it already has a parent, unlike Android, which throws in that
        /// case.
        /// </summary>
        public void AddView(View child) => Children.Add(child);
        public void AddView(View child, LayoutParams? layoutParams) { child.LayoutParameters = layoutParams; Children.Add(child); }

        public class LayoutParams(int width, int height) : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;
            public int Width { get; } = width;
            public int Height { get; } = height;
        }
    }

    public class SurfaceView(Android.Content.Context? context) : View(context) { }

    public class Window : Java.Lang.Object
    {
        public SoftInput SoftInputMode { get; private set; }
        public View DecorView { get; } = new(null);
        public void SetSoftInputMode(SoftInput mode) => SoftInputMode = mode;
    }
}

namespace Android.Views.InputMethods
{
    public enum HideSoftInputFlags { None = 0 }

    public class InputMethodManager : Java.Lang.Object
    {
        /// <summary>
        /// Hides nothing: the answer depends only on whether a token was passed. Since
        /// View.WindowToken is null here, hiding through a view's token gives false.
        /// </summary>
        public bool HideSoftInputFromWindow(Android.OS.IBinder? windowToken, HideSoftInputFlags flags) => windowToken != null;
    }
}

namespace Android.Widget
{
    using Android.Views;

    public enum LayoutRules { Above = 2, AlignParentTop = 10, AlignParentBottom = 12 }

    public class TextView(Android.Content.Context? context) : View(context)
    {
        public string? Text { get; set; }
    }

    public class EditText(Android.Content.Context? context) : TextView(context) { }

    public class Button(Android.Content.Context? context) : TextView(context) { }

    public class FrameLayout(Android.Content.Context? context) : ViewGroup(context) { }

    public class RelativeLayout(Android.Content.Context? context) : ViewGroup(context)
    {
        public new class LayoutParams(int width, int height) : ViewGroup.LayoutParams(width, height)
        {
            public Dictionary<LayoutRules, int> Rules { get; } = new();
            public void AddRule(LayoutRules verb) => Rules[verb] = -1;
            public void AddRule(LayoutRules verb, int subject) => Rules[verb] = subject;
        }
    }
}

namespace Android.Webkit
{
    /// <summary>A web view without a script engine: scripts answer ScriptAnswer ("null" until the person says what the page's
    /// script answers); the page's calls reach the added interfaces through CallJavascriptInterface, its downloads the listener through Download.</summary>
    public class WebView(Android.Content.Context? context) : Android.Views.View(context)
    {
        readonly Dictionary<string, Java.Lang.Object> javascriptInterfaces = new();
        WebViewClient client = new();
        IDownloadListener? downloadListener;
        bool stopped;

        public WebSettings Settings { get; } = new();
        public string? Url { get; private set; }
        /// <summary>Stand-in plumbing: what every script run in the page answers (JSON text).</summary>
        public string ScriptAnswer { get; set; } = "null";

        public void SetWebViewClient(WebViewClient client) => this.client = client;
        /// <summary>
        /// The chrome client is dropped, so its window, alert, confirm and prompt callbacks never
        /// run here, unlike Android.
        /// </summary>
        public void SetWebChromeClient(WebChromeClient? client) { }
        public void SetDownloadListener(IDownloadListener? listener) => downloadListener = listener;
        public void AddJavascriptInterface(Java.Lang.Object obj, string name) => javascriptInterfaces[name] = obj;
        public void EvaluateJavascript(string script, IValueCallback? resultCallback) => resultCallback?.OnReceiveValue(new Java.Lang.String(ScriptAnswer));
        public void StopLoading() => stopped = true;
        /// <summary>
        /// Always gives a result whose Extra is null, while Android describes what was under the
        /// last touch.
        /// </summary>
        public HitTestResult GetHitTestResult() => new();

        /// <summary>Goes to url as the engine would: the client may take it over, then the page starts and finishes unless stopped.</summary>
        public void LoadUrl(string url)
        {
            // The client callbacks run before LoadUrl returns, while Android loads asynchronously
            // and calls them later.
            stopped = false;
            if (client.ShouldOverrideUrlLoading(this, new WebResourceRequest(Android.Net.Uri.Parse(url))) || stopped) return;
            Url = url;
            client.OnPageStarted(this, url, null);
            if (!stopped) client.OnPageFinished(this, url);
        }

        /// <summary>What a page's script does with name.method(argument): calls the [JavascriptInterface] method exported under that name.</summary>
        public void CallJavascriptInterface(string name, string method, string argument)
        {
            var target = javascriptInterfaces[name];
            target.GetType().GetMethods().Single(m => m.IsDefined(typeof(JavascriptInterfaceAttribute), false)
                && m.GetCustomAttributes(typeof(Java.Interop.ExportAttribute), false) is [Java.Interop.ExportAttribute { Name: var exported }] && exported == method)
                .Invoke(target, [argument]);
        }

        /// <summary>What a page does when a link of it downloads url: the download listener gets it, with a data: URL's type.</summary>
        public void Download(string url) => downloadListener?.OnDownloadStart(url, "", "",
            url.StartsWith("data:", StringComparison.OrdinalIgnoreCase) ? url[5..].Split(';', ',')[0] : "", -1);

        public class HitTestResult : Java.Lang.Object
        {
            public string? Extra { get; init; }
        }

        sealed class WebResourceRequest(Android.Net.Uri url) : Java.Lang.Object, IWebResourceRequest
        {
            public Android.Net.Uri Url => url;
        }
    }

    public interface IWebResourceRequest { Android.Net.Uri Url { get; } }
    public interface IValueCallback { void OnReceiveValue(Java.Lang.Object? value); }
    public interface IDownloadListener { void OnDownloadStart(string url, string userAgent, string contentDisposition, string mimetype, long contentLength); }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class JavascriptInterfaceAttribute : Attribute { }

    public class WebViewClient : Java.Lang.Object
    {
        public virtual bool ShouldOverrideUrlLoading(WebView view, IWebResourceRequest request) => false;
        public virtual void OnPageStarted(WebView view, string url, Android.Graphics.Bitmap? favicon) { }
        public virtual void OnPageFinished(WebView view, string url) { }
    }

    public class WebChromeClient : Java.Lang.Object
    {
        public virtual bool OnCreateWindow(WebView view, bool isDialog, bool isUserGesture, Android.OS.Message? resultMsg) => false;
        public virtual bool OnJsAlert(WebView view, string url, string message, JsResult result) => false;
        public virtual bool OnJsConfirm(WebView view, string url, string message, JsResult result) => false;
        public virtual bool OnJsPrompt(WebView view, string url, string message, string defaultValue, JsPromptResult result) => false;
    }

    public class JsResult : Java.Lang.Object
    {
        public void Confirm() { }
        public void Cancel() { }
    }

    public class JsPromptResult : JsResult
    {
        public void Confirm(string result) { }
    }

    public class CookieManager : Java.Lang.Object
    {
        public static CookieManager Instance { get; } = new();
        /// <summary>
        /// Always reports true, while Android reports whether any cookies were removed.
        /// </summary>
        public void RemoveAllCookies(IValueCallback? callback) => callback?.OnReceiveValue(new Java.Lang.Boolean(true));
        public void Flush() { }
    }

    public class WebSettings : Java.Lang.Object
    {
        public bool SupportMultipleWindows { get; private set; }
        public bool SupportZoom { get; private set; }
        public bool JavaScriptEnabled { get; set; }
        public bool JavaScriptCanOpenWindowsAutomatically { get; set; }
        public bool DomStorageEnabled { get; set; }
        public bool AllowContentAccess { get; set; }
        public bool AllowFileAccess { get; set; }
        public bool AllowFileAccessFromFileURLs { get; set; }
        public bool AllowUniversalAccessFromFileURLs { get; set; }
        public bool LoadWithOverviewMode { get; set; }
        public bool UseWideViewPort { get; set; }
        public bool DisplayZoomControls { get; set; }
        public bool BuiltInZoomControls { get; set; }
        public void SetSupportMultipleWindows(bool support) => SupportMultipleWindows = support;
        public void SetSupportZoom(bool support) => SupportZoom = support;
    }
}
