/*
 * Gives WPF-style code a save dialog backed by the registered IFilePickerService. It reuses the
 * open dialog's ParseFilter and offers FileName as the suggested name, then replaces FileName with
 * the picked path.
 */
using zendeDex.Services.Ui;

namespace Microsoft.Win32;

/// <summary>
/// Dialog lưu file compat WPF — dùng IFilePickerService của nền tảng.
/// </summary>
public sealed class SaveFileDialog
{
    public string Title { get; set; } = "Save";

    public string Filter { get; set; } = "All files (*.*)|*.*";

    public string FileName { get; set; } = "export.dat";

    public string DefaultExt { get; set; } = string.Empty;

    public bool AddExtension { get; set; } = true;

    public string? InitialDirectory { get; set; }

    public bool? ShowDialog()
    {
        IFilePickerService? picker = UiServiceLocator.FilePicker;
        // With no picker registered, the dialog reports a cancel.
        if (picker == null)
        {
            return false;
        }

        var types = OpenFileDialog.ParseFilter(Filter);
        // Run hands back the async picker's result synchronously, so ShowDialog returns only after
        // the user has chosen or cancelled.
        string? path = MessageBoxCompatRunSync.Run(() => picker.PickSaveFileAsync(Title, FileName, types, InitialDirectory));
        if (string.IsNullOrWhiteSpace(path))
        {
            return false;
        }

        FileName = path;
        return true;
    }
}
