/*
 * Exposes window-like members (data context, owner, dialog result, Loaded event) while Show and
 * Close do nothing and ShowDialog always returns true.
 */
using System;
using zendeDex.ViewModels.Auth;

namespace zendeDex.Views.Auth;

public class PasscodeSetupWindow
{
    public object? DataContext { get; set; }
    public object? Owner { get; set; }

    public bool? DialogResult { get; set; }
    public event EventHandler? Loaded;

    public PasscodeSetupWindow()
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
