/*
 * The window argument is ignored, and EnsureHandle just returns whatever Handle was assigned.
 */
namespace System.Windows.Interop;

public sealed class WindowInteropHelper
{
    public WindowInteropHelper(object window)
    {
    }

    public IntPtr Handle { get; set; }

    public IntPtr EnsureHandle()
    {
        return Handle;
    }
}
