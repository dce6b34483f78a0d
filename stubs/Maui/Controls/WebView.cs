// Stand-in for Microsoft.Maui.Controls.WebView and its sources: setting Source "loads" it on the UI thread after the
// setter returns (Navigating, none for HTML, then Navigated with success unless a Navigating handler cancelled);
// nothing is fetched or drawn.
namespace Microsoft.Maui.Controls;

public abstract class WebViewSource : BindableObject
{
	public static implicit operator WebViewSource(string url) => new UrlWebViewSource { Url = url };
	public static implicit operator WebViewSource(Uri url) => new UrlWebViewSource { Url = url?.AbsoluteUri };
}

public class UrlWebViewSource : WebViewSource
{
	public string Url { get; set; }
	public override string ToString() => Url;
}

public class HtmlWebViewSource : WebViewSource
{
	public string Html { get; set; }
	public string BaseUrl { get; set; }
	public override string ToString() => BaseUrl ?? "(html)";
}

public enum WebNavigationEvent { Back = 1, Forward, NewPage, Refresh }
public enum WebNavigationResult { Success = 1, Cancel, Timeout }

public class WebNavigationEventArgs : EventArgs
{
	protected WebNavigationEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) { NavigationEvent = navigationEvent; Source = source; Url = url; }
	public WebNavigationEvent NavigationEvent { get; }
	public WebViewSource Source { get; }
	public string Url { get; }
}

public class WebNavigatingEventArgs : WebNavigationEventArgs
{
	public WebNavigatingEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url) : base(navigationEvent, source, url) { }
	public bool Cancel { get; set; }
}

public class WebNavigatedEventArgs : WebNavigationEventArgs
{
	public WebNavigatedEventArgs(WebNavigationEvent navigationEvent, WebViewSource source, string url, WebNavigationResult result) : base(navigationEvent, source, url) => Result = result;
	public WebNavigationResult Result { get; }
}

public class WebView : View
{
	public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(WebViewSource), typeof(WebView),
		propertyChanged: (bindable, oldValue, newValue) => ((WebView)bindable).Load((WebViewSource)newValue));

	readonly List<string> _history = new();
	readonly Stack<string> _forward = new();

	public WebViewSource Source { get => (WebViewSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
	public bool CanGoBack => _history.Count > 1;
	public bool CanGoForward => _forward.Count > 0;
	public event EventHandler<WebNavigatingEventArgs> Navigating;
	public event EventHandler<WebNavigatedEventArgs> Navigated;

	/// <summary>The page starts and finishes loading after the setter returns; a page given as HTML raises no Navigating.</summary>
	void Load(WebViewSource source)
	{
		if (source == null) return;
		Microsoft.Maui.Dispatching.Dispatcher.GetForCurrentThread().Dispatch(() =>
		{
			if (source == Source) Navigate(source.ToString(), WebNavigationEvent.NewPage, source is not HtmlWebViewSource);
		});
	}

	/// <summary>The page goes to url (the person followed a link, or Source was set).</summary>
	public bool SendNavigation(string url, WebNavigationEvent navigationEvent = WebNavigationEvent.NewPage) => Navigate(url, navigationEvent, true);

	bool Navigate(string url, WebNavigationEvent navigationEvent, bool raiseNavigating)
	{
		var source = Source;
		if (raiseNavigating)
		{
			var navigating = new WebNavigatingEventArgs(navigationEvent, source, url);
			Navigating?.Invoke(this, navigating);
			if (navigating.Cancel)
			{
				Navigated?.Invoke(this, new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Cancel));
				return false;
			}
		}
		_history.Add(url);
		if (navigationEvent == WebNavigationEvent.NewPage) _forward.Clear();
		Navigated?.Invoke(this, new WebNavigatedEventArgs(navigationEvent, source, url, WebNavigationResult.Success));
		return true;
	}

	public void GoBack()
	{
		if (!CanGoBack) return;
		_forward.Push(_history[^1]);
		_history.RemoveAt(_history.Count - 1);
		var url = _history[^1];
		_history.RemoveAt(_history.Count - 1);
		SendNavigation(url, WebNavigationEvent.Back);
	}

	public void GoForward()
	{
		if (CanGoForward) SendNavigation(_forward.Pop(), WebNavigationEvent.Forward);
	}


	/// <summary>
	/// The script is never run and the result is always null here, unlike MAUI, which runs it in
	/// the page and returns its result as a string.
	/// </summary>
	public Task<string> EvaluateJavaScriptAsync(string script) => Task.FromResult<string>(null);
}
