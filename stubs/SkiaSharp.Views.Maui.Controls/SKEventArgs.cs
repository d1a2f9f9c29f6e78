// Stand-in for the event types of SkiaSharp.Views.Maui (package not served here).
namespace SkiaSharp.Views.Maui;

public class SKPaintSurfaceEventArgs : EventArgs
{
    public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
    {
        Surface = surface;
        Info = info;
    }

    public SKSurface Surface { get; }

    public SKImageInfo Info { get; }
}

public enum SKTouchAction
{
    Entered,
    Pressed,
    Moved,
    Released,
    Cancelled,
    Exited,
    WheelChanged
}

/// <summary>
/// SkiaSharp's SKTouchEventArgs also carries MouseButton, DeviceType, WheelDelta and Pressure,
/// which this one lacks.
/// </summary>
public class SKTouchEventArgs : EventArgs
{
    public SKTouchEventArgs(long id, SKTouchAction type, SKPoint location, bool inContact)
    {
        Id = id;
        ActionType = type;
        Location = location;
        InContact = inContact;
    }

    public long Id { get; }

    public SKTouchAction ActionType { get; }

    public SKPoint Location { get; }

    public bool InContact { get; }

    public bool Handled { get; set; }
}
