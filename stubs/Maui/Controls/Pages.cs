// Stand-in for Microsoft.Maui.Controls Page, ContentPage, NavigationPage, Application and Window: the page
// tree, the navigation and modal stacks, Appearing/Disappearing as pages come and go from the screen, the
// back button, and alerts, action sheets and prompts answered by the person at the screen (Screen.Ask).
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Controls;

public interface INavigation
{
	IReadOnlyList<Page> ModalStack { get; }
	Task PushAsync(Page page);
	Task PushAsync(Page page, bool animated);
	Task<Page> PopAsync();
	Task<Page> PopAsync(bool animated);
	Task PopToRootAsync();
	Task PopToRootAsync(bool animated);
	Task PushModalAsync(Page page);
	Task PushModalAsync(Page page, bool animated);
	Task<Page> PopModalAsync();
	Task<Page> PopModalAsync(bool animated);
}

public partial class Page : VisualElement
{
	public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Page));
	public static readonly BindableProperty PaddingProperty = BindableProperty.Create(nameof(Padding), typeof(Thickness), typeof(Page));
	public static readonly BindableProperty IsBusyProperty = BindableProperty.Create(nameof(IsBusy), typeof(bool), typeof(Page));
	public static readonly BindableProperty IconImageSourceProperty = BindableProperty.Create(nameof(IconImageSource), typeof(ImageSource), typeof(Page));

	internal readonly PageNavigation PageNavigation;

	public Page() => PageNavigation = new PageNavigation(this);

	public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
	public Thickness Padding { get => (Thickness)GetValue(PaddingProperty); set => SetValue(PaddingProperty, value); }
	public bool IsBusy { get => (bool)GetValue(IsBusyProperty); set => SetValue(IsBusyProperty, value); }
	public ImageSource IconImageSource { get => (ImageSource)GetValue(IconImageSourceProperty); set => SetValue(IconImageSourceProperty, value); }
	public IList<ToolbarItem> ToolbarItems { get; } = new List<ToolbarItem>();

	/// <summary>True while the page is on the screen (between Appearing and Disappearing).</summary>
	internal bool HasAppeared { get; private set; }

	public event EventHandler Appearing;
	public event EventHandler Disappearing;

	protected virtual void OnAppearing() { }
	protected virtual void OnDisappearing() { }
	protected virtual bool OnBackButtonPressed() => false;
	protected virtual void OnNavigatedTo(NavigatedToEventArgs args) { }

	public void SendAppearing()
	{
		if (HasAppeared) return;
		HasAppeared = true;
		OnAppearing();
		Appearing?.Invoke(this, EventArgs.Empty);
		OnNavigatedTo(new NavigatedToEventArgs());
	}

	public void SendDisappearing()
	{
		if (!HasAppeared) return;
		HasAppeared = false;
		OnDisappearing();
		Disappearing?.Invoke(this, EventArgs.Empty);
	}

	/// <summary>The back button: the page may take it; else the innermost navigation pops.</summary>
	public bool SendBackButtonPressed() => OnBackButtonPressed();

	public Task DisplayAlert(string title, string message, string cancel) => DisplayAlert(title, message, null, cancel);

	public async Task<bool> DisplayAlert(string title, string message, string accept, string cancel)
	{
		var choices = accept == null ? new[] { cancel } : new[] { accept, cancel };
		var answer = await Screen.Ask(Join(title, message), null, choices);
		return accept != null && answer == accept;
	}

	public Task<string> DisplayActionSheet(string title, string cancel, string destruction, params string[] buttons)
	{
		var choices = new List<string>();
		if (destruction != null) choices.Add(destruction);
		choices.AddRange(buttons ?? []);
		if (cancel != null) choices.Add(cancel);
		return Screen.Ask(title ?? "", null, choices.ToArray());
	}

	static string Join(string title, string message) => string.IsNullOrEmpty(title) ? message ?? "" : string.IsNullOrEmpty(message) ? title : $"{title}\n{message}";
}

public class NavigatedToEventArgs : EventArgs { }

public class ContentPage : Page
{
	public static readonly BindableProperty ContentProperty = BindableProperty.Create(nameof(Content), typeof(View), typeof(ContentPage),
		propertyChanged: (bindable, oldValue, newValue) => ((Element)bindable).Swap(oldValue as Element, newValue as Element));

	public View Content { get => (View)GetValue(ContentProperty); set => SetValue(ContentProperty, value); }

	internal override IEnumerable<Element> LogicalChildren => Content is { } content ? [content] : [];
}

public class ToolbarItem : Element
{
	public string Text { get; set; }
	public ImageSource IconImageSource { get; set; }
	public System.Windows.Input.ICommand Command { get; set; }
	public event EventHandler Clicked;
	public void Activate() { Command?.Execute(null); Clicked?.Invoke(this, EventArgs.Empty); }
}

public class NavigationPage : Page
{
	public static readonly BindableProperty HasNavigationBarProperty = BindableProperty.CreateAttached("HasNavigationBar", typeof(bool), typeof(NavigationPage), true);

	internal readonly List<Page> Stack = new();

	public NavigationPage() { }
	public NavigationPage(Page root) => Push(root);

	public Page CurrentPage => Stack.Count > 0 ? Stack[^1] : null;


	public static void SetHasNavigationBar(BindableObject page, bool value) => page.SetValue(HasNavigationBarProperty, value);

	internal override IEnumerable<Element> LogicalChildren => Stack;

	internal void Push(Page page)
	{
		Stack.Add(page);
		Adopt(page);
	}

	internal Page Pop()
	{
		if (Stack.Count <= 1) return null;
		var page = Stack[^1];
		Stack.RemoveAt(Stack.Count - 1);
		Release(page);
		return page;
	}

	protected override bool OnBackButtonPressed()
	{
		if (CurrentPage?.SendBackButtonPressed() == true) return true;
		if (Stack.Count > 1) { _ = PageNavigation.PopAsync(); return true; }
		return false;
	}

	public Task PushAsync(Page page) => PageNavigation.PushAsync(page);
	public Task<Page> PopAsync() => PageNavigation.PopAsync();
	public Task PopToRootAsync() => PageNavigation.PopToRootAsync();
}

/// <summary>A page's Navigation: the stack of the NavigationPage it is in, and its window's modal stack.</summary>
internal sealed class PageNavigation : INavigation
{
	readonly Page _page;

	internal PageNavigation(Page page) => _page = page;

	NavigationPage Navigator
	{
		get
		{
			for (Element e = _page; e != null; e = e.Parent)
				if (e is NavigationPage navigation) return navigation;
			return null;
		}
	}

	NavigationPage RequireNavigator => Navigator ?? throw new InvalidOperationException("PushAsync is not supported globally on Android, please use a NavigationPage.");

	Window Window => _page.Window ?? Application.Current?.Windows.FirstOrDefault();

	void Change(Action change)
	{
		if (Window is { } window) window.Showing(change);
		else change();
	}

	public IReadOnlyList<Page> ModalStack => (IReadOnlyList<Page>)Window?.Modals.AsReadOnly() ?? [];

	public Task PushAsync(Page page) => PushAsync(page, true);

	public Task PushAsync(Page page, bool animated)
	{
		var navigator = RequireNavigator;
		Change(() => navigator.Push(page));
		return Task.CompletedTask;
	}

	public Task<Page> PopAsync() => PopAsync(true);

	public Task<Page> PopAsync(bool animated)
	{
		var navigator = RequireNavigator;
		Page popped = null;
		Change(() => popped = navigator.Pop());
		return Task.FromResult(popped);
	}

	public Task PopToRootAsync() => PopToRootAsync(true);

	public Task PopToRootAsync(bool animated)
	{
		var navigator = RequireNavigator;
		Change(() => { while (navigator.Stack.Count > 1) navigator.Pop(); });
		return Task.CompletedTask;
	}

	public Task PushModalAsync(Page page) => PushModalAsync(page, true);

	public Task PushModalAsync(Page page, bool animated)
	{
		var window = Window ?? throw new InvalidOperationException("The page is not on a window.");
		window.Showing(() => { window.Modals.Add(page); window.AdoptModal(page); });
		return Task.CompletedTask;
	}

	public Task<Page> PopModalAsync() => PopModalAsync(true);

	public Task<Page> PopModalAsync(bool animated)
	{
		var window = Window;
		if (window == null || window.Modals.Count == 0) throw new InvalidOperationException("PopModalAsync failed because modal stack is currently empty.");
		var page = window.Modals[^1];
		window.Showing(() => { window.Modals.RemoveAt(window.Modals.Count - 1); window.ReleaseModal(page); });
		return Task.FromResult(page);
	}}

/// <summary>Stand-in plumbing (not a MAUI type): a modal page that lies over the page below without taking it off the
/// screen, as the toolkit's popups do; the page below gets no Disappearing while it is shown.</summary>
public interface IOverlayPage
{
}

public interface IWindow
{
	void Created();
	void Activated();
	void Deactivated();
	void Stopped();
	void Resumed();
	void Destroying();
	bool BackButtonClicked();
}

public class Window : NavigableElement, IWindow
{
	public static readonly BindableProperty PageProperty = BindableProperty.Create(nameof(Page), typeof(Page), typeof(Window),
		propertyChanged: (bindable, oldValue, newValue) => ((Window)bindable).PageChanged((Page)oldValue, (Page)newValue));
	public static readonly BindableProperty TitleProperty = BindableProperty.Create(nameof(Title), typeof(string), typeof(Window));

	internal readonly List<Page> Modals = new();
	readonly List<Page> _shown = new();

	public Window() { }
	public Window(Page page) => Page = page;

	public Page Page { get => (Page)GetValue(PageProperty); set => SetValue(PageProperty, value); }
	public string Title { get => (string)GetValue(TitleProperty); set => SetValue(TitleProperty, value); }
	public bool IsCreated { get; private set; }

	public event EventHandler Created;
	public event EventHandler Activated;
	public event EventHandler Deactivated;
	public event EventHandler Stopped;
	public event EventHandler Resumed;
	public event EventHandler Destroying;

	internal override IEnumerable<Element> LogicalChildren => Page is { } page ? Modals.Prepend(page) : Modals;

	void PageChanged(Page oldPage, Page newPage)
	{
		Showing(() =>
		{
			this.Swap(oldPage, newPage);
			// A new page for the window takes the place of everything shown, modal pages included.
			foreach (var modal in Modals) Release(modal);
			Modals.Clear();
		});
	}

	internal void AdoptModal(Page page) => Adopt(page);
	internal void ReleaseModal(Page page) => Release(page);

	/// <summary>Runs a change of what is shown, then sends Disappearing to pages that left the screen and Appearing to those that came.</summary>
	internal void Showing(Action change)
	{
		change();
		if (!IsCreated) return;
		var now = ShownPages();
		foreach (var page in _shown.Where(p => !now.Contains(p)).Reverse().ToList()) page.SendDisappearing();
		foreach (var page in now.Where(p => !_shown.Contains(p)).ToList()) page.SendAppearing();
		_shown.Clear();
		_shown.AddRange(now);
		Screen.Refresh();
	}

	/// <summary>The pages on the screen now: the top modal (or the window's page) and the current pages inside it;
	/// overlays (the toolkit's popups) leave the page below them on the screen, and come after it.</summary>
	internal List<Page> ShownPages()
	{
		var pages = new List<Page>();
		var below = Modals.Count - 1;
		while (below >= 0 && Modals[below] is IOverlayPage) below--;
		foreach (var shown in Modals.Skip(below + 1).Prepend(below >= 0 ? Modals[below] : Page))
			for (var page = shown; page != null; page = page is NavigationPage navigation ? navigation.CurrentPage : null)
				pages.Add(page);
		return pages;
	}

	/// <summary>The page the person sees and works with: the innermost shown page.</summary>
	public Page CurrentPage => ShownPages().LastOrDefault();

	void IWindow.Created()
	{
		IsCreated = true;
		Attach();
		Created?.Invoke(this, EventArgs.Empty);
		Showing(() => { });
	}

	void IWindow.Activated() => Activated?.Invoke(this, EventArgs.Empty);
	void IWindow.Deactivated() => Deactivated?.Invoke(this, EventArgs.Empty);

	void IWindow.Stopped()
	{
		Stopped?.Invoke(this, EventArgs.Empty);
	}

	void IWindow.Resumed() => Resumed?.Invoke(this, EventArgs.Empty);
	/// <summary>The activity ended: its pages leave the screen and the app lets the window go (a new activity opens a new one on MainPage).</summary>
	void IWindow.Destroying()
	{
		foreach (var page in _shown.AsEnumerable().Reverse()) page.SendDisappearing();
		_shown.Clear();
		Destroying?.Invoke(this, EventArgs.Empty);
		(Parent as Application)?.RemoveWindow(this);
	}

	/// <summary>The phone's back button: the shown page takes it, else the top modal closes.</summary>
	bool IWindow.BackButtonClicked()
	{
		var top = Modals.Count > 0 ? Modals[^1] : Page;
		if (top?.SendBackButtonPressed() == true) return true;
		if (Modals.Count > 0) { _ = top.Navigation.PopModalAsync(); return true; }
		return false;
	}
}
