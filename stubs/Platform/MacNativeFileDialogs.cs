// Stand-in for the Mac Catalyst document pickers (UIKit UIDocumentPickerViewController), which this
// machine lacks. The UIKit version (Services/Ui/MacNativeFileDialogs.cs) stays out of the build.
// With no window to present a picker, every pick ends as a cancel (null), as the UIKit version does
// when it finds no presenter.
namespace zendeDex.Services.Ui;

internal static class MacNativeFileDialogs
{
    internal static string? PickOpenFile(
        string title,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory = null) => Cancelled(title);

    internal static FolderPickResult? PickFolder(string title, string? initialDirectory)
    {
        Cancelled(title);
        return null;
    }

    internal static string? PickSaveFile(
        string title,
        string suggestedFileName,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory) => Cancelled(title);

    private static string? Cancelled(string title)
    {
        Console.WriteLine($"[picker] {title}: no window to present it; cancelled");
        return null;
    }
}
