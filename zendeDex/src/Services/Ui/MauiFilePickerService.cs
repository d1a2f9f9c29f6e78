/*
 * Implements IFilePickerService by forwarding each request to MacNativeFileDialogs. Those dialogs
 * block the call until the user finishes, pumping the main run loop meanwhile, so each method
 * returns a task that is already complete. The result is null when nothing was picked or the
 * dialog could not be shown.
 */
using zendeDex.Services.Diagnostics;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace zendeDex.Services.Ui;

/// <summary>
/// File dialogs. macOS uses native UIDocumentPicker (Mac Catalyst).
/// </summary>
public sealed class MauiFilePickerService : IFilePickerService
{
    public Task<string?> PickOpenFileAsync(string title, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes)
    {
        // The open dialog starts without an initial directory, because this method does not take
        // one.
        return Task.FromResult(PickOpenFilePlatform(title, fileTypes));
    }

    public Task<string?> PickSaveFileAsync(string title, string suggestedFileName, IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes, string? initialDirectory = null)
    {
        // Task.FromResult wraps a value the blocking save dialog has already produced, so awaiting
        // the task never waits.
        return Task.FromResult(PickSaveFilePlatform(title, suggestedFileName, fileTypes, initialDirectory));
    }

    public Task<FolderPickResult?> PickFolderAsync(string title, string? initialDirectory = null)
    {
        return Task.FromResult(PickFolderPlatform(title, initialDirectory));
    }

    private static string? PickSaveFilePlatform(
        string title,
        string suggestedFileName,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes,
        string? initialDirectory)
    {
        return MacNativeFileDialogs.PickSaveFile(title, suggestedFileName, fileTypes, initialDirectory);
    }

    private static FolderPickResult? PickFolderPlatform(string title, string? initialDirectory)
    {
        return MacNativeFileDialogs.PickFolder(title, initialDirectory);
    }

    private static string? PickOpenFilePlatform(
        string title,
        IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes)
    {
        return MacNativeFileDialogs.PickOpenFile(title, fileTypes);
    }

    private static FilePickerFileType? ToFileTypes(IReadOnlyList<(string Description, IReadOnlyList<string> Extensions)> fileTypes)
    {
        if (fileTypes.Count == 0)
            return null;

        var byPlatform = new Dictionary<DevicePlatform, IEnumerable<string>>();

        var allExtensions = fileTypes
            .SelectMany(t => t.Extensions)
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .ToArray();

        if (allExtensions.Length == 0)
            return null;

        byPlatform[DevicePlatform.macOS] = allExtensions;
        byPlatform[DevicePlatform.MacCatalyst] = allExtensions;

        return new FilePickerFileType(byPlatform);
    }
}
