/*
 * Has prompt-like members that do nothing: Show and Close are empty, ShowDialog always returns
 * true, and Loaded is never raised here.
 */
namespace zendeDex.Views.Settings;

public class RenameDevicePrompt
{
    public object? DataContext { get; set; }
    public object? Owner { get; set; }
    public bool? DialogResult { get; set; }
    public event EventHandler? Loaded;

    public RenameDevicePrompt()
    {
    }

    public void Show() { }
    public bool? ShowDialog() => true;
    public void Close() { }
}
