namespace zendeDex.Services.Ui;

/// <summary>Maui-specific file picker abstraction for open/save dialogs.</summary>
public interface IFilePickerService
{
    /// <summary>
    /// Pick one file to open for reading.
    /// </summary>
    /// <param name="title">Dialog title.</param>
    /// <param name="fileTypes">Allowed open file types.</param>
    /// <returns>Selected file path, or null when cancelled.</returns>
    Task<string?> PickOpenFileAsync(
        string title,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes);

    /// <summary>
    /// Pick one file destination for saving.
    /// </summary>
    /// <param name="title">Dialog title.</param>
    /// <param name="suggestedFileName">Prefilled file name.</param>
    /// <param name="fileTypes">Allowed save file types.</param>
    /// <param name="initialDirectory">Optional preselected directory.</param>
    /// <returns>Selected save file path, or null when cancelled.</returns>
    Task<string?> PickSaveFileAsync(
        string title,
        string suggestedFileName,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory = null);

    /// <summary>Pick one folder for backup destinations, startup file storage, or similar.</summary>
    /// <param name="title">Dialog title.</param>
    /// <param name="initialDirectory">Optional starting directory.</param>
    /// <returns>Selected folder path with optional macOS security-scoped bookmark, or null when cancelled.</returns>
    Task<FolderPickResult?> PickFolderAsync(string title, string? initialDirectory = null);
}
