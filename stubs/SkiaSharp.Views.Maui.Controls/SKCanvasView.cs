// Stand-in for SkiaSharp.Views.Maui.Controls.SKCanvasView (package not served here). There is no platform
// handler to draw on screen: InvalidateSurface paints into an in-memory SkiaSharp surface of the view's size
// and raises PaintSurface with it, as the real view does on each frame. Touch events come from a platform,
// which this machine has none of, so Touch is never raised.
using Microsoft.Maui.Controls;
using SkiaSharp.Views.Maui;

namespace SkiaSharp.Views.Maui.Controls;

public class SKCanvasView : View
{
    public bool EnableTouchEvents { get; set; }

    public bool IgnorePixelScaling { get; set; }

    public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;

    public event EventHandler<SKTouchEventArgs>? Touch;

    public void InvalidateSurface()
    {
        var width = (int)Math.Max(1, Width > 0 ? Width : WidthRequest);
        var height = (int)Math.Max(1, Height > 0 ? Height : HeightRequest);
        var info = new SKImageInfo(width, height);
        using var surface = SKSurface.Create(info);
        PaintSurface?.Invoke(this, new SKPaintSurfaceEventArgs(surface, info));
    }
}
