/*
 * Keeps a sliding window of the last 100 amplitude samples and draws them as vertical bars, newest
 * at the right edge. Add shifts the window left and drops the oldest sample. Draw renders only as
 * many of the newest samples as fit in the width, each bar centred vertically.
 */
using Aspire.Common.Utilities;

using Microsoft.Maui.Graphics.Platform;
using Microsoft.Maui.Devices;

namespace Aspire.Common.Views;

public class AmplitudeVisualizer : IDrawable
{
    public const double MAX_AMPLITUDE = -160;

    private const int DEFAULT_PADDING = 8;
    private const int DEFAULT_WIDTH = 5;
    private const int DEFAULT_HEIGHT = 0;
    private const int SAMPLE_NUMBERS = 100;

    private double[] _amplitudes;
    
    public AmplitudeVisualizer()
    {
        _amplitudes = new double[SAMPLE_NUMBERS];
        for (var i = 0; i < SAMPLE_NUMBERS; i++)
        {
            _amplitudes[i] = 0;
        }
    }

    public void Add(double amplitude)
    {
        for (var i = 1; i < SAMPLE_NUMBERS; i++)
        {
            _amplitudes[i - 1] = _amplitudes[i];
        }
        _amplitudes[SAMPLE_NUMBERS - 1] = amplitude;
    }

    public void Reset()
    {
        for (var i = 0; i < SAMPLE_NUMBERS; i++)
        {
            _amplitudes[i] = 0;
        }
    }

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        canvas.FillColor = ColorUtils.AppColor("BerryRed");

        var barsThatFit = dirtyRect.Width / (float)(DEFAULT_WIDTH + DEFAULT_PADDING);
        // Example: a width of 130 fits 130/13 = 10 bars, so i runs from 99 down to 90, with x
        // going from 117 down to 0.
        for (var i = SAMPLE_NUMBERS - 1; i >= SAMPLE_NUMBERS - barsThatFit; i--)
        {
            var y = Math.Abs(_amplitudes[i]);
            if (y > 0)
            {
                // Zero samples draw with zero height. Otherwise, height = a × −160 / −50 + 160
                // (with −40 on iOS). For example, a = −20 on Android gives 3200 / −50 + 160 = 96.
                y = _amplitudes[i] * MAX_AMPLITUDE;
                y /= DeviceInfo.Platform == DevicePlatform.iOS ? -40 : -50;
                y += Math.Abs(MAX_AMPLITUDE);
            }

            var x = dirtyRect.Width - (DEFAULT_WIDTH + DEFAULT_PADDING) * (SAMPLE_NUMBERS - i);
            var ty = dirtyRect.Center.Y - (float)y / 2;
            canvas.FillRectangle(x, ty, DEFAULT_WIDTH, Convert.ToSingle(y));
        }
    }
}
