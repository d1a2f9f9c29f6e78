/*
 * Offers window-like members, but Show and Close do nothing, Loaded is never raised, and
 * ShowDialog always returns true.
 */
using System;

namespace zendeDex.Views.Camera;

public class CameraCaptureWindow
{
    public object? DataContext { get; set; }
    public object? Owner { get; set; }

    public bool? DialogResult { get; set; }
    public event EventHandler? Loaded;

    public CameraCaptureWindow()
    {
    }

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
