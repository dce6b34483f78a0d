// Stand-in for SkiaSharp.Extended.UI.Maui's SKLottieView, its file source and its resources: a plain view that
// keeps which animation it shows and how often it repeats; nothing is drawn, an animation ends at once.
using Microsoft.Maui.Controls;

namespace SkiaSharp.Extended.UI.Controls
{
	public enum SKLottieRepeatMode { Restart, Reverse }

	public abstract class SKLottieImageSource : Element { }

	public class SKFileLottieImageSource : SKLottieImageSource
	{
		public string File { get; set; }
		public override string ToString() => File;
	}

	public class SKLottieView : View
	{
		public static readonly BindableProperty SourceProperty = BindableProperty.Create(nameof(Source), typeof(SKLottieImageSource), typeof(SKLottieView));
		public static readonly BindableProperty RepeatCountProperty = BindableProperty.Create(nameof(RepeatCount), typeof(int), typeof(SKLottieView));
		public static readonly BindableProperty RepeatModeProperty = BindableProperty.Create(nameof(RepeatMode), typeof(SKLottieRepeatMode), typeof(SKLottieView));
		public static readonly BindableProperty IsAnimationEnabledProperty = BindableProperty.Create(nameof(IsAnimationEnabled), typeof(bool), typeof(SKLottieView), true);

		public SKLottieImageSource Source { get => (SKLottieImageSource)GetValue(SourceProperty); set => SetValue(SourceProperty, value); }
		public int RepeatCount { get => (int)GetValue(RepeatCountProperty); set => SetValue(RepeatCountProperty, value); }
		public SKLottieRepeatMode RepeatMode { get => (SKLottieRepeatMode)GetValue(RepeatModeProperty); set => SetValue(RepeatModeProperty, value); }
		public bool IsAnimationEnabled { get => (bool)GetValue(IsAnimationEnabledProperty); set => SetValue(IsAnimationEnabledProperty, value); }
	}
}

namespace SkiaSharp.Extended.UI.Controls.Themes
{
	/// <summary>The control's theme resources, merged into the application's.</summary>
	public class SKLottieViewResources : ResourceDictionary { }
}
