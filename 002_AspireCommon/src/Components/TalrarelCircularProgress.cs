/*
 * Draws a progress ring with a GraphicsView and overlays a centred percentage Label in the same
 * Grid cell. Every property change on the control, not just its own bindable properties, copies
 * the clamped Progress, the colours and the thickness into the private RingDrawable. It then
 * invalidates the view so the ring redraws. Setting WidthRequest also sets HeightRequest, keeping
 * the control square.
 */
using System.Runtime.CompilerServices;

namespace Aspire.Common.Components;

/// <summary>A ring showing a completion percentage, with the percentage in its middle.</summary>
public class TalrarelCircularProgress : Grid
{
    private readonly GraphicsView _Ring;
    private readonly Label _Percentage;
    /// <summary>
    /// Field initialisers run before the base constructor, so this is never null in
    /// OnPropertyChanged, which writes to it without a check; _Ring is assigned in the constructor
    /// body and is guarded with ?. there.
    /// </summary>
    private readonly RingDrawable _Drawable = new();

    public static readonly BindableProperty ProgressProperty =
        BindableProperty.Create(nameof(Progress), typeof(int), typeof(TalrarelCircularProgress), 0);
    public static readonly BindableProperty ProgressColorProperty =
        BindableProperty.Create(nameof(ProgressColor), typeof(Color), typeof(TalrarelCircularProgress), Colors.Blue);
    public static readonly BindableProperty ProgressLeftColorProperty =
        BindableProperty.Create(nameof(ProgressLeftColor), typeof(Color), typeof(TalrarelCircularProgress), Colors.LightGray);
    public static readonly BindableProperty TextColorProperty =
        BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TalrarelCircularProgress), Colors.Black);
    public static readonly BindableProperty ThicknessProperty =
        BindableProperty.Create(nameof(Thickness), typeof(double), typeof(TalrarelCircularProgress), 3.0);

    public int Progress { get => (int)GetValue(ProgressProperty); set => SetValue(ProgressProperty, value); }
    public Color ProgressColor { get => (Color)GetValue(ProgressColorProperty); set => SetValue(ProgressColorProperty, value); }
    public Color ProgressLeftColor { get => (Color)GetValue(ProgressLeftColorProperty); set => SetValue(ProgressLeftColorProperty, value); }
    public Color TextColor { get => (Color)GetValue(TextColorProperty); set => SetValue(TextColorProperty, value); }
    public double Thickness { get => (double)GetValue(ThicknessProperty); set => SetValue(ThicknessProperty, value); }

    public TalrarelCircularProgress()
    {
        _Ring = new GraphicsView { Drawable = _Drawable };
        // Starts at "0%" to match Progress's default, since no change notification fires for a
        // default value.
        _Percentage = new Label { FontSize = 10, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center, Text = "0%" };
        Children.Add(_Ring);
        Children.Add(_Percentage);
    }

    protected override void OnPropertyChanged([CallerMemberName] string propertyName = "")
    {
        base.OnPropertyChanged(propertyName);
        // Keeps the ring circular by mirroring width into height; a height request on its own is
        // not mirrored back to the width.
        if (propertyName == WidthRequestProperty.PropertyName)
            HeightRequest = WidthRequest;
        // Out-of-range values are clamped for both the label and the ring, so 130 shows "100%" and
        // -5 shows "0%".
        _Percentage.Text = $"{Math.Clamp(Progress, 0, 100)}%";
        _Percentage.TextColor = TextColor;
        _Drawable.Progress = Math.Clamp(Progress, 0, 100);
        _Drawable.ProgressColor = ProgressColor;
        _Drawable.LeftColor = ProgressLeftColor;
        _Drawable.Thickness = (float)Thickness;
        _Ring?.Invalidate();
    }

    private class RingDrawable : IDrawable
    {
        public int Progress { get; set; }
        public Color ProgressColor { get; set; } = Colors.Blue;
        public Color LeftColor { get; set; } = Colors.LightGray;
        public float Thickness { get; set; } = 3;

        public void Draw(ICanvas canvas, RectF dirtyRect)
        {
            // The diameter is the shorter side minus the stroke, so the stroke, centred on the
            // path, stays inside the view. In a 40x50 rect with thickness 3 the circle is 37
            // across, with x at 1.5 and y at 6.5.
            var size = Math.Min(dirtyRect.Width, dirtyRect.Height) - Thickness;
            var x = dirtyRect.Center.X - size / 2;
            var y = dirtyRect.Center.Y - size / 2;
            canvas.StrokeSize = Thickness;
            canvas.StrokeColor = LeftColor;
            canvas.DrawEllipse(x, y, size, size);
            // At 0 only the full background circle is drawn.
            if (Progress <= 0)
                return;
            canvas.StrokeColor = ProgressColor;
            // The arc starts at 90 and ends at 90 minus the done share of 360, drawn with the
            // clockwise flag set and left open. Progress 25 ends at 0, a quarter turn, and 100
            // ends at -270, a full turn.
            canvas.DrawArc(x, y, size, size, 90, 90 - 360f * Progress / 100f, true, false);
        }
    }
}
