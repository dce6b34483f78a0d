// Stand-in for MAUI's Android handlers of the views whose Android views the app maps (WebViewHandler over
// Android.Webkit.WebView, EntryHandler and EditorHandler over AppCompatEditText) and Microsoft.Maui.Platform's
// MauiWebView.
using AndroidX.AppCompat.Widget;
using Microsoft.Maui.Controls;

namespace Microsoft.Maui.Platform
{
	/// <summary>
	/// These mappers add nothing to ViewMapper, so unlike MAUI's, they map no Entry, Editor or
	/// WebView property such as Text or Source.
	/// </summary>
	public class MauiWebView(Android.Content.Context context) : Android.Webkit.WebView(context) { }
}

namespace Microsoft.Maui.Handlers
{
	public class WebViewHandler : ViewHandler<WebView, Android.Webkit.WebView>
	{
		public static PropertyMapper<WebView, WebViewHandler> Mapper = new(ViewMapper);

		public WebViewHandler() : base(Mapper) { }

		public WebViewHandler(IPropertyMapper mapper, CommandMapper commandMapper) : base(mapper, commandMapper) { }

		protected override Android.Webkit.WebView CreatePlatformView() => new Microsoft.Maui.Platform.MauiWebView(Context);
	}

	public class EntryHandler : ViewHandler<Entry, AppCompatEditText>
	{
		public static PropertyMapper<Entry, EntryHandler> Mapper = new(ViewMapper);

		public EntryHandler() : base(Mapper) { }

		protected override AppCompatEditText CreatePlatformView() => new(Context);
	}

	public class EditorHandler : ViewHandler<Editor, AppCompatEditText>
	{
		public static PropertyMapper<Editor, EditorHandler> Mapper = new(ViewMapper);

		public EditorHandler() : base(Mapper) { }

		protected override AppCompatEditText CreatePlatformView() => new(Context);
	}
}
