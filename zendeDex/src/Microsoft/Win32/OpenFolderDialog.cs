namespace Microsoft.Win32;

/// <summary>
/// Dialog chọn thư mục compat WPF — dùng picker native.
/// Có thể trả về security-scoped bookmark (macOS sandbox).
/// </summary>
public sealed class OpenFolderDialog
{
    public string Title { get; set; } = "Select folder";

    public string FolderName { get; set; } = string.Empty;

    /// <summary>
    /// Security-scoped bookmark (Base64) — macOS only, set after dialog close.
    /// </summary>
    public string? FolderBookmark { get; set; }

    public string? InitialDirectory { get; set; }

    /// <summary>
    /// Returns only true or false. Exceptions are logged to CrashLog and treated as a cancel.
    /// </summary>
    public bool? ShowDialog()
    {
        try
        {
            var result = zendeDex.Services.Ui.MacNativeFileDialogs.PickFolder(Title, InitialDirectory);
            // A null result or a blank path is a cancel, and FolderName and FolderBookmark are
            // left as they were.
            if (result == null || string.IsNullOrWhiteSpace(result.Path))
            {
                return false;
            }

            FolderName = result.Path;
            // The bookmark is stored as returned and may be null.
            FolderBookmark = result.BookmarkBase64;
            return true;
        }
        catch (System.Exception ex)
        {
            zendeDex.Services.Diagnostics.CrashLog.Write("OpenFolderDialog.ShowDialog", ex);
            return false;
        }
    }
}
