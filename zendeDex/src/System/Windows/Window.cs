/*
 * Window only stores its properties. Show and Close do nothing, ShowDialog always returns true
 * without displaying anything, and IsVisible changes only when code assigns it.
 */
namespace System.Windows;

public class Window
{
    public double Width { get; set; }

    public double Height { get; set; }

    public string Title { get; set; } = string.Empty;

    public WindowStartupLocation WindowStartupLocation { get; set; }

    public object? Owner { get; set; }

    public object? Content { get; set; }

    public bool IsVisible { get; set; }

    public bool IsActive { get; set; }

    public void Show()
    {
    }

    public bool? ShowDialog()
    {
        return true;
    }

    public void Close()
    {
    }
}
