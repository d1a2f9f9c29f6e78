namespace System.Windows;

/// <summary>
/// Holds size values only. Nothing is measured or laid out.
/// </summary>
public class FrameworkElement
{
    public double Width { get; set; }

    public double Height { get; set; }
}
