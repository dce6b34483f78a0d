// Stand-in for Microsoft.Maui.Controls.PlatformConfiguration (On<Platform>() and the iOS safe-area setting),
// Shell's back-button behaviour and IQueryAttributable: kept as set, with no effect on this Android phone.
using System.Windows.Input;

namespace Microsoft.Maui.Controls
{
	public interface IConfigPlatform { }

	public interface IPlatformElementConfiguration<out TPlatform, out TElement> where TPlatform : IConfigPlatform where TElement : Element
	{
		TElement Element { get; }
	}

	internal sealed class PlatformElementConfiguration<TPlatform, TElement> : IPlatformElementConfiguration<TPlatform, TElement>
		where TPlatform : IConfigPlatform where TElement : Element
	{
		public PlatformElementConfiguration(TElement element) => Element = element;
		public TElement Element { get; }
	}

	public partial class Page
	{
		public IPlatformElementConfiguration<T, Page> On<T>() where T : IConfigPlatform => new PlatformElementConfiguration<T, Page>(this);
	}

	public interface IQueryAttributable
	{
		void ApplyQueryAttributes(IDictionary<string, object> query);
	}

	public class BackButtonBehavior : BindableObject
	{
		/// <summary>
		/// These are plain properties here, unlike MAUI, where IsVisible, IsEnabled and Command are
		/// bindable properties, so a binding or a style cannot set them.
		/// </summary>
		public bool IsVisible { get; set; } = true;
		public bool IsEnabled { get; set; } = true;
		public ICommand Command { get; set; }
	}

	public static class Shell
	{
		public static readonly BindableProperty BackButtonBehaviorProperty = BindableProperty.CreateAttached("BackButtonBehavior", typeof(BackButtonBehavior), typeof(Shell));
		public static void SetBackButtonBehavior(BindableObject obj, BackButtonBehavior behavior) => obj.SetValue(BackButtonBehaviorProperty, behavior);
	}
}

namespace Microsoft.Maui.Controls.PlatformConfiguration
{
	public sealed class iOS : IConfigPlatform { }
	public sealed class Android : IConfigPlatform { }
}

namespace Microsoft.Maui.Controls.PlatformConfiguration.iOSSpecific
{
	public static class Page
	{
		static readonly BindableProperty UseSafeAreaProperty = BindableProperty.Create("UseSafeArea", typeof(bool), typeof(Page));

		public static IPlatformElementConfiguration<iOS, Controls.Page> UseSafeArea(this IPlatformElementConfiguration<iOS, Controls.Page> config, bool value)
		{
			config.Element.SetValue(UseSafeAreaProperty, value);
			return config;
		}
	}
}
