// Stand-in for the Mac Catalyst alert sheets (UIKit UIAlertController), which this machine lacks.
// The UIKit version (Services/Ui/Compat/WpfUiDialog.cs) stays out of the build. Here, as there when
// no view controller can present the sheet, an alert returns at once and a confirmation answers
// Cancel; the text is written to the console so a run shows what was asked.
namespace zendeDex.Services.Ui.Compat;

internal static class MacUIKitDialog
{
    internal static Task ShowAlertAsync(string title, string message, string ok = "OK")
    {
        Console.WriteLine($"[alert] {title}: {message}");
        return Task.CompletedTask;
    }

    internal static Task<bool> ShowConfirmAsync(string title, string message, string accept, string cancel)
    {
        Console.WriteLine($"[confirm] {title}: {message} -> {cancel}");
        return Task.FromResult(false);
    }
}
