/*
 * Shows Text in a 200-high scroll view and, while IsRunning, moves the scroll offset down by Step
 * every PacingMS milliseconds. The property-change override drives it. New Text resets the offset
 * and jumps to the top. Switching IsRunning on starts a loop tagged with a new run number.
 * Switching it off bumps that number, so the running loop sees the mismatch and ends.
 */
using System.Runtime.CompilerServices;

namespace Aspire.Common.Views;

/// <summary>The speech text, scrolling up by itself one step every PacingMS milliseconds while IsRunning.</summary>
public class TeleprompterView : ContentView
{
    private const double Step = 10;

    public static readonly BindableProperty TextProperty =
        BindableProperty.Create(nameof(Text), typeof(string), typeof(TeleprompterView), string.Empty);
    public static readonly BindableProperty PacingMSProperty =
        BindableProperty.Create(nameof(PacingMS), typeof(int), typeof(TeleprompterView), 500);
    public static readonly BindableProperty IsRunningProperty =
        BindableProperty.Create(nameof(IsRunning), typeof(bool), typeof(TeleprompterView), false);

    public string Text { get => (string)GetValue(TextProperty); set => SetValue(TextProperty, value); }
    public int PacingMS { get => (int)GetValue(PacingMSProperty); set => SetValue(PacingMSProperty, value); }
    public bool IsRunning { get => (bool)GetValue(IsRunningProperty); set => SetValue(IsRunningProperty, value); }

    private readonly ScrollView _Scroll;
    private readonly Label _Text;
    private double _Offset;
    private int _Run;

    public TeleprompterView()
    {
        _Text = new Label { FontSize = 28, FontAttributes = FontAttributes.Bold, TextColor = Colors.White, HorizontalTextAlignment = TextAlignment.Center };
        _Scroll = new ScrollView { Content = _Text, HeightRequest = 200, BackgroundColor = Color.FromArgb("#99000000"), Padding = 16 };
        Content = _Scroll;
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        if (propertyName == TextProperty.PropertyName)
        {
            _Text.Text = Text;
            _Offset = 0;
            _Scroll.ScrollToAsync(0, 0, false);
        }
        else if (propertyName == IsRunningProperty.PropertyName && IsRunning)
            Scroll(++_Run);
        else if (propertyName == IsRunningProperty.PropertyName)
            _Run++;
    }

    private async void Scroll(int run)
    {
        while (IsRunning && run == _Run)
        {
            // The wait never drops below 16 ms: PacingMS 500 gives one 10-unit step each half
            // second, while 0 or a negative value gives one step about every 16 ms.
            await Task.Delay(Math.Max(PacingMS, 16));
            // Checked again after the wait because IsRunning or _Run may have changed during it;
            // without this a stopped or replaced loop would take one extra step.
            if (!IsRunning || run != _Run)
                return;
            _Offset += Step;
            MainThread.BeginInvokeOnMainThread(() => _Scroll.ScrollToAsync(0, _Offset, false));
        }
    }
}
