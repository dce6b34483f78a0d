/*
 * Draws three red dots on a canvas from a flat array of nine floats, which hold a y fraction, an x
 * fraction and a visibility value for each of three points. The fractions are scaled by the size
 * of the area being drawn.
 */
using Aspire.Common.Components;
using Aspire.Common.Models;
using Aspire.Common.Services;
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Maui.Media;
using CommunityToolkit.Maui.Views;
using Microsoft.ML.OnnxRuntime;
using Microsoft.ML.OnnxRuntime.Tensors;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using SkiaSharp;
using static Aspire.Common.Services.LanguageService;
using Colors = Microsoft.Maui.Graphics.Colors;
using LaunchOptions = Microsoft.Maui.ApplicationModel.LaunchOptions;

namespace Aspire.Common.Pages;

public class DetectionsDrawable : IDrawable
{
    public float[] Detections { get; set; } = Array.Empty<float>();

    public void Draw(ICanvas canvas, RectF dirtyRect)
    {
        #pragma warning disable IDE0059 // Unnecessary assignment of a value
        // An empty array, which is the default, draws nothing. Any array that is not empty but has
        // fewer than nine values throws when it is indexed below.
        if (Detections.Length == 0)
        {
            return;
        }
        
        float height = dirtyRect.Height;
        float width = dirtyRect.Width;
        // Move detections to coordinates
        float topY = Detections[0] * height;
        float topX = Detections[1] * width;
        float topVisibility = Detections[2];
        float noseY = Detections[3] * height;
        float noseX = Detections[4] * width;
        float noseVisibility = Detections[5];
        float bottomY = Detections[6] * height;
        float bottomX = Detections[7] * width;
        float bottomVisibility = Detections[8];
        
        // Draw circles at the detected points
        canvas.FillColor = Colors.Red;
        // Each dot is a filled circle of radius 5 in canvas units, centred on the scaled point.
        canvas.FillCircle(topX, topY, 5);
        canvas.FillCircle(noseX, noseY, 5);
        canvas.FillCircle(bottomX, bottomY, 5);
        #pragma warning restore IDE0059 // Unnecessary assignment of a value
    }
}
