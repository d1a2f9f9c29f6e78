/*
 * Asks the configured file picker for a save location for a ZIP file, and returns null when no
 * picker is registered.
 */
using zendeDex.Services.Ui;

namespace zendeDex.Services.Ui;

public static class TransmissionDialogHelper
{
    /// <summary>
    /// A single filter entry, labelled ZIP, for the zip extension.
    /// </summary>
    private static readonly IReadOnlyList<(string Label, IReadOnlyList<string> Extensions)> ZipTypes =
    [
        ("ZIP", ["zip"])
    ];

    public static Task<string?> PickSaveZipAsync(string title, string suggestedFileName, string? initialDirectory)
    {
        var dlg = UiServiceLocator.FilePicker;
        return dlg is null
            ? Task.FromResult<string?>(null)
            : dlg.PickSaveFileAsync(title, suggestedFileName, ZipTypes, initialDirectory);
    }
}
