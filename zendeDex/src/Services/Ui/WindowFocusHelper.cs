using zendeDex.Services.Ui;

namespace zendeDex.Services.Ui;

/// <summary>
/// Cross-platform replacement for WPF window focus helpers.
/// </summary>
public static class WindowFocusHelper
{
    /// <summary>
    /// These do nothing on this platform.
    /// </summary>
    public static void ActivateDeferred(object window, object? priority = null)
    {
    }

    public static void Activate(object window)
    {
    }

    public static void ActivateMainOrOwner(object child)
    {
    }
}
