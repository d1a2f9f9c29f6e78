/*
 * These WPF controls only store property values and never draw or lay anything out. Grid inherits
 * both Content and Panel's Child.
 */
namespace System.Windows.Controls;

public class ContentControl : FrameworkElement
{
    public object? Content { get; set; }
}

public class UserControl : ContentControl
{
}

public class Grid : Panel
{
}

public class Panel : ContentControl
{
    public object? Child { get; set; }
}

public class ScrollViewer : ContentControl
{
    public ScrollBarVisibility HorizontalScrollBarVisibility { get; set; }

    public ScrollBarVisibility VerticalScrollBarVisibility { get; set; }
}
