// Stand-in for the phone (see README): starts the app the way Android does, shows its screen as text on the
// terminal and passes on the person's taps and typing. One UI thread: a loop over a queue, with a
// SynchronizationContext over it installed as MainThread.UiContext; the terminal is read on another thread.
//   dotnet run --project stubs/Host [-- deep-link-URL]
using System.Collections;
using System.Collections.Concurrent;
using System.Globalization;
using System.Text.Json;
using Android.App;
using Android.Content;
using Aspire.Plugin;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Views;
using Firebase.Messaging;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using SkiaSharp.Extended.UI.Controls;
using static System.FormattableString;
using Application = Microsoft.Maui.Controls.Application;

return new Aspire.Host.Phone(Console.In, Console.Out).Run(args.FirstOrDefault());

namespace Aspire.Host
{
	/// <summary>The one UI thread: work posted from anywhere runs in order on the thread that runs the loop.</summary>
	public sealed class UiThread : SynchronizationContext
	{
		readonly BlockingCollection<(SendOrPostCallback work, object? state)> _queue = new();

		public int Pending => _queue.Count;

		/// <summary>
		/// Unlike the base SynchronizationContext, which hands posted work to the thread pool, this
		/// queues it for the one loop thread. Work posted after Stop is dropped without an error.
		/// </summary>
		public override void Post(SendOrPostCallback work, object? state)
		{
			try { _queue.Add((work, state)); }
			catch (InvalidOperationException) { } // the app has ended
		}

		/// <summary>
		/// Unlike the base SynchronizationContext, which runs Send's work at once on the calling
		/// thread, this runs it on the loop's thread and blocks the caller until it is done. A
		/// caller that the loop itself is waiting on therefore never returns.
		/// </summary>
		public override void Send(SendOrPostCallback work, object? state)
		{
			if (Current == this) { work(state); return; }
			using var done = new ManualResetEventSlim();
			Post(s => { try { work(s); } finally { done.Set(); } }, state);
			done.Wait();
		}

		/// <summary>
		/// The base class returns a new context here. This one returns itself, so every copy posts
		/// into the same queue and the same thread.
		/// </summary>
		public override SynchronizationContext CreateCopy() => this;

		public void Stop() => _queue.CompleteAdding();

		/// <summary>Runs the posted work until Stop; after each piece, idle is called when nothing more waits.</summary>
		public void Loop(Action<Exception> failed, Action idle)
		{
			SetSynchronizationContext(this);
			foreach (var (work, state) in _queue.GetConsumingEnumerable())
			{
				try { work(state); }
				catch (Exception e) { failed(e); }
				if (_queue.Count == 0) idle();
			}
		}
	}

	/// <summary>The phone: the app's process started as Android starts it, its screen as text, and the person's input.</summary>
	public sealed class Phone(TextReader input, TextWriter output)
	{
		readonly UiThread _ui = new();
		readonly Queue<(string question, string? initial, string[] choices, TaskCompletionSource<string?> answer)> _questions = new();
		List<Action<string?>> _targets = new();
		string _shown = "";

		public int Run(string? link)
		{
			MainThread.UiContext = _ui;
			Screen.Ask = Ask;
			Screen.Tell = text => _ui.Post(_ => output.WriteLine("» " + text), null);
			Screen.Changed += () => _ui.Post(_ => { }, null);
			NotificationManager.Posted += _ => _ui.Post(_ => { }, null);
			_ui.Post(_ => Start(link), null);
			new Thread(ReadInput) { IsBackground = true, Name = "terminal" }.Start();
			_ui.Loop(Failed, Draw);
			return 0;
		}

		void Failed(Exception e) => output.WriteLine($"! {e.GetBaseException().GetType().Name}: {e.GetBaseException().Message}");

		/// <summary>As Android does: the process's Application (MAUI builds the app in OnCreate), then the launcher activity with its intent.</summary>
		void Start(string? link)
		{
			if (File.Exists(ClipboardFile)) new ClipboardManager().Text = File.ReadAllText(ClipboardFile);
			ActivityThread.StartApplication(typeof(Aspire.MainApplication).Assembly);
			if (link == null || !Open(link)) ActivityThread.StartActivity(new Intent(Intent.ActionMain));
		}

		/// <summary>A deep link goes to the activity whose intent filter takes it; with none, Android would open the browser.</summary>
		bool Open(string link)
		{
			try { ActivityThread.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(link))); return true; }
			catch (InvalidOperationException) { output.WriteLine($"» no activity takes {link}: the browser would open it"); return false; }
		}

		void ReadInput()
		{
			string? line;
			while ((line = input.ReadLine()) != null)
			{
				var text = line.Trim();
				_ui.Post(_ => Handle(text), null);
			}
			_ui.Post(_ => Handle("quit"), null);
		}

		void Handle(string line)
		{
			if (_questions.Count > 0) { Answer(line); return; }
			var parts = line.Split(' ', 3, StringSplitOptions.RemoveEmptyEntries);
			var command = parts.Length > 0 ? parts[0] : "";
			var argument = line.Length > command.Length ? line[command.Length..].Trim() : "";
			switch (command)
			{
				case "": _shown = ""; break;
				case "tap" or "type" when parts.Length > 1 && int.TryParse(parts[1], out var number) && number >= 1 && number <= _targets.Count:
					_targets[number - 1](command == "type" ? (parts.Length > 2 ? parts[2] : "") : null);
					break;
				case "back": // back out of the last activity: the phone's home screen, its notifications still there
					ActivityThread.Back();
					break;
				case "push":
					var data = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(argument)!
						.ToDictionary(pair => pair.Key, pair => pair.Value.ValueKind == JsonValueKind.String ? pair.Value.GetString()! : pair.Value.GetRawText());
					Task.Run(() => FirebaseMessaging.Instance.Deliver(data)).ContinueWith(task => _ui.Post(_ => Failed(task.Exception!), null), TaskContinuationOptions.OnlyOnFaulted);
					break;
				case "link": // from another app: the app goes to the background and gets the link there
					ActivityThread.Background();
					Open(argument);
					break;
				case "home":
					ActivityThread.Background();
					break;
				case "open": // the app's icon: back from the background, or started anew when its last activity has ended
					if (ActivityThread.Activities.Count > 0) ActivityThread.Foreground();
					else ActivityThread.StartActivity(new Intent(Intent.ActionMain));
					break;
				case "prefs": // the system settings' entry for the app's preferences
					ActivityThread.Background();
					ActivityThread.StartActivity(new Intent(Intent.ActionApplicationPreferences));
					break;
				case "copy":
					new ClipboardManager().Text = argument;
					KeepClipboard();
					break;
				case "page" or "script" or "download": // the shown page's script: a message to the app, what it answers the app from now on, a download its link starts
					if (Bridge() is not { } web) output.WriteLine("» the screen shows no page whose script reaches the app");
					else if (command == "page") web.CallJavascriptInterface(HybridWebView.BridgeName, "invokeAction", argument);
					else if (command == "script") web.ScriptAnswer = argument;
					else web.Download(argument);
					break;
				case "quit":
					Stop();
					break;
				default:
					output.WriteLine("? tap N | type N text | back | push JSON | link URL | home | open | prefs | copy TEXT | page TEXT | script JSON | download URL | quit");
					break;
			}
		}

		/// <summary>The app goes away as Android ends it: its activities pause, stop and are destroyed.</summary>
		void Stop()
		{
			KeepClipboard();
			while (ActivityThread.Activities.Count > 0) ActivityThread.Destroy(ActivityThread.Activities[^1]);
			_ui.Stop();
		}

		/// <summary>The phone's clipboard outlives the app: it is kept with the phone's data for the next start.</summary>
		static string ClipboardFile => Path.Combine(Microsoft.Maui.Storage.FileSystem.AppDataDirectory, "clipboard.txt");

		static void KeepClipboard() => File.WriteAllText(ClipboardFile, new ClipboardManager().Text ?? "");

		/// <summary>The platform web view of the shown page that carries the bridge HybridWebViewHandler put there for the page's script.</summary>
		static Android.Webkit.WebView? Bridge() => ShownPage() is not { } page ? null : Descendants(page).OfType<HybridWebView>().Select(web => web.Handler?.PlatformView).OfType<Android.Webkit.WebView>().LastOrDefault();

		static IEnumerable<Element> Descendants(Element element) => element is VisualElement { IsVisible: false } ? []
			: Children(element).SelectMany(child => Descendants(child).Prepend(child));

		// ---- questions (alerts, action sheets, prompts, fingerprint, speech) ----

		Task<string?> Ask(string question, string? initial, string[] choices)
		{
			var answer = new TaskCompletionSource<string?>(TaskCreationOptions.RunContinuationsAsynchronously);
			_ui.Post(_ =>
			{
				_questions.Enqueue((question, initial, choices, answer));
				if (_questions.Count == 1) ShowQuestion();
			}, null);
			return answer.Task;
		}

		void ShowQuestion()
		{
			var (question, initial, choices, _) = _questions.Peek();
			Show();
			output.WriteLine("? " + question + (string.IsNullOrEmpty(initial) ? "" : $" (now: {initial})"));
			for (int i = 0; i < choices.Length; i++) output.WriteLine($"  {i + 1}) {choices[i]}");
			output.WriteLine(choices.Length > 0 ? "(answer with a number; an empty line cancels)" : "(type the answer; an empty line cancels)");
		}

		void Answer(string line)
		{
			var (_, _, choices, answer) = _questions.Peek();
			var chosen = int.TryParse(line, out var n) && n >= 1 && n <= choices.Length ? choices[n - 1]
				: choices.FirstOrDefault(choice => string.Equals(choice, line, StringComparison.OrdinalIgnoreCase));
			if (choices.Length > 0 && chosen == null && line.Length > 0) { ShowQuestion(); return; }
			_questions.Dequeue();
			answer.SetResult(choices.Length == 0 ? (line.Length == 0 ? null : line) : chosen);
			if (_questions.Count > 0) ShowQuestion();
			_shown = "";
		}

		// ---- the screen as text ----

		void Draw()
		{
			if (_questions.Count == 0) Show();
		}

		void Show()
		{
			var lines = new List<string>();
			var targets = new List<Action<string?>>();
			var window = Application.Current?.Windows.FirstOrDefault();
			var modals = window?.Page?.Navigation.ModalStack ?? [];
			var front = ActivityThread.Front;
			if (front == null) lines.Add("(the home screen: `open` brings the app back)");
			else if (front is not MauiAppCompatActivity)
			{
				lines.Add($"== {front.Title} ==");
				foreach (var view in front.ContentViews) Draw(view, lines, targets);
			}
			else if (modals.Count > 0 && Innermost(window!.Page) is { } below) lines.Add($"({Name(below)} below)");
			if (front is MauiAppCompatActivity && ShownPage() is { } page)
			{
				lines.Add($"== {Name(page)} ==");
				foreach (var item in page.ToolbarItems) Number(lines, targets, $"({item.Text})", _ => item.Activate());
				Draw(page, lines, targets, "");
				// a page whose web view is out of sight (Opacity 0 until its script says it is ready) still runs that script: its address, for `page`
				if (!lines.Any(line => line.Contains("<web ")) && Descendants(page).OfType<HybridWebView>().LastOrDefault() is { Source: UrlWebViewSource { Url: var url } })
					lines.Add($"(out of sight: <web {url}>)");
			}
			foreach (var posted in new NotificationManager().GetActiveNotifications())
				Number(lines, targets, $"(notification) {posted.Notification.Extras.GetString(Notification.ExtraTitle)}: {posted.Notification.Extras.GetString(Notification.ExtraText)}",
					_ => NotificationManager.Tap(posted));
			var text = string.Join(Environment.NewLine, lines);
			_targets = targets;
			if (text == _shown) return;
			_shown = text;
			output.WriteLine();
			output.WriteLine(text);
			output.WriteLine("> ");
			output.Flush();
		}

		/// <summary>An activity's own Android views (not MAUI's): texts as far as the screen shows them, buttons numbered.</summary>
		static void Draw(Android.Views.View view, List<string> lines, List<Action<string?>> targets)
		{
			if (view is Android.Widget.Button button) Number(lines, targets, $"({button.Text})", _ => button.ClickListener?.OnClick(button));
			else if (view is Android.Widget.TextView { Text: { Length: > 0 } text })
			{
				var shown = text.TrimEnd().Split('\n');
				lines.AddRange(shown.Take(ScreenLines));
				if (shown.Length > ScreenLines) lines.Add($"(… {shown.Length - ScreenLines} more lines below the screen)");
			}
			foreach (var child in (view as Android.Views.ViewGroup)?.Children ?? []) Draw(child, lines, targets);
		}

		const int ScreenLines = 20;

		/// <summary>The app's page on the screen: the top modal page (else the window's page), and the current page inside it.</summary>
		static Page? ShownPage()
		{
			var window = Application.Current?.Windows.FirstOrDefault();
			var modals = window?.Page?.Navigation.ModalStack ?? [];
			return Innermost(modals.Count > 0 ? modals[^1] : window?.Page);
		}

		static string Name(Page page) => string.IsNullOrEmpty(page.Title) ? page.GetType().Name : page.Title;

		static Page? Innermost(Page? page) => page is NavigationPage navigation ? Innermost(navigation.CurrentPage) : page;

		static void Number(List<string> lines, List<Action<string?>> targets, string text, Action<string?> act)
		{
			targets.Add(act);
			lines.Add($"[{targets.Count}] {text}");
		}

		void Draw(Element element, List<string> lines, List<Action<string?>> targets, string indent)
		{
			if (Hidden(element)) return;
			var taps = Taps(element);
			Action<string?>? tapped = taps.Count == 0 ? null : _ => taps.ForEach(tap => tap.SendTapped(element as View ?? element.Parent?.Parent as View));
			if (element.Parent is ListView list) tapped = _ => list.SendItemTapped(element.BindingContext);
			else if (element.Parent is SelectableItemsView { SelectionMode: not SelectionMode.None } items) tapped = _ => items.SelectedItem = element.BindingContext;
			string? line = element switch
			{
				Label label => label.Text ?? string.Concat(label.FormattedText?.Spans.Select(span => span.Text) ?? []),
				Span span when taps.Count > 0 => span.Text,
				Button button => $"({button.Text})",
				ImageButton button => $"({Source(button)})",
				Entry entry when entry.IsPassword => $"[{(string.IsNullOrEmpty(entry.Text) ? entry.Placeholder + "_" : new string('*', entry.Text.Length))}]",
				InputView field => $"[{(string.IsNullOrEmpty(field.Text) ? field.Placeholder + "_" : field.Text)}]",
				Switch toggle => $"switch {(toggle.IsToggled ? "on" : "off")}",
				CheckBox box => box.IsChecked ? "[x]" : "[ ]",
				RadioButton radio => $"({(radio.IsChecked ? "o" : " ")}) {radio.Content}",
				Picker picker => $"{picker.Title}: {Display(picker, picker.SelectedItem) ?? "(choose)"}",
				Image image => $"<image {Source(image)}>",
				WebView web => $"<web {(web.Source as UrlWebViewSource)?.Url ?? "(page)"}>",
				SKLottieView { Source: { } animation } => $"<animation {animation}>",
				Slider slider => Invariant($"slider {slider.Value:0.##} ({slider.Minimum:0.##} to {slider.Maximum:0.##})"),
				MediaElement media => $"<media {media.Source} {(media.CurrentState == MediaElementState.Playing ? "playing" : "paused")}>",
				ActivityIndicator { IsRunning: true } => "(busy…)",
				_ => null,
			};
			Action<string?>? act = element switch
			{
				Button button => (Action<string?>)(_ => button.SendClicked()),
				ImageButton button => _ => button.SendClicked(),
				InputView field => text => { field.Focus(); if (text != null) { field.Text = text; field.Unfocus(); } },
				Switch toggle => _ => toggle.IsToggled = !toggle.IsToggled,
				CheckBox box => _ => box.IsChecked = !box.IsChecked,
				RadioButton radio => _ => radio.IsChecked = true,
				Picker picker => _ => Pick(picker),
				Slider slider => text => { if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var value)) slider.SendDragged(value); },
				_ => null,
			} ?? tapped;
			var children = Children(element).ToList();
			if (act == null)
			{
				if (!string.IsNullOrEmpty(line)) lines.Add(indent + line);
			}
			else if (line != null || children.Count == 0)
				Number(lines, targets, line ?? "(tap)", act);
			else if (!children.Any(HasInput))
			{
				Number(lines, targets, string.Join(" · ", Texts(element).Where(text => text.Length > 0)), act);
				return;
			}
			else
			{
				Number(lines, targets, "(tap)", act);
				indent += "  ";
			}
			foreach (var child in children) Draw(child, lines, targets, indent);
		}

		async void Pick(Picker picker)
		{
			var items = (picker.ItemsSource ?? (IList)picker.Items).Cast<object>().ToList();
			var choice = await Screen.Ask(picker.Title ?? "Choose", null, items.Select(item => Display(picker, item) ?? "").ToArray());
			if (choice != null) picker.SelectedIndex = items.FindIndex(item => Display(picker, item) == choice);
		}

		static string? Display(Picker picker, object? item)
		{
			if (item == null) return null;
			var path = (picker.ItemDisplayBinding as Binding)?.Path;
			return path == null || path == "." ? item.ToString() : item.GetType().GetProperty(path)?.GetValue(item)?.ToString();
		}

		/// <summary>An image by its source; an icon font's glyph, which a terminal cannot draw, by the icon the view names.</summary>
		static string Source(View view) => view.GetValue(view is Image ? Image.SourceProperty : ImageButton.SourceProperty) switch
		{
			FileImageSource file => file.File,
			UriImageSource uri => uri.Uri?.ToString() ?? "",
			FontImageSource font => view.GetType().GetProperty("Icon")?.GetValue(view)?.ToString()
				?? string.Concat(font.Glyph?.Select(c => char.IsControl(c) || c is >= '\uE000' and <= '\uF8FF' ? $"U+{(int)c:X4}" : c.ToString()) ?? []),
			null => "",
			var source => source.GetType().Name,
		};

		/// <summary>A finger's tap raises every tap recognizer of the view.</summary>
		static List<TapGestureRecognizer> Taps(Element element) => ((element as View)?.GestureRecognizers ?? (element as Span)?.GestureRecognizers)?.OfType<TapGestureRecognizer>().ToList() ?? [];

		/// <summary>What a phone shows nothing of: a view that is not visible, or fully transparent.</summary>
		static bool Hidden(Element element) => element is VisualElement { IsVisible: false } or VisualElement { Opacity: <= 0 };

		static IEnumerable<Element> Children(Element element) => ((IVisualTreeElement)element).GetVisualChildren().OfType<Element>().Where(child => child is not Page);

		static bool HasInput(Element element) => Hidden(element) ? false
			: element is Button or ImageButton or InputView or Switch or CheckBox or RadioButton or Picker or Slider
			|| Taps(element).Count > 0
			|| Children(element).Any(HasInput);

		static IEnumerable<string> Texts(Element element) => Hidden(element) ? []
			: element switch
			{
				Label label => [label.Text ?? string.Concat(label.FormattedText?.Spans.Select(span => span.Text) ?? [])],
				Image image => [$"<image {Source(image)}>"],
				_ => Children(element).SelectMany(Texts),
			};
	}
}
