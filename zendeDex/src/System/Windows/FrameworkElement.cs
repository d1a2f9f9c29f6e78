namespace System.Windows;

/// <summary>
/// Holds size values and a content object (such as a render spec) only. Nothing is measured or laid out.
/// </summary>
public class FrameworkElement
{
    public double Width { get; set; }

    public double Height { get; set; }

    public object? Tag { get; set; }
}
