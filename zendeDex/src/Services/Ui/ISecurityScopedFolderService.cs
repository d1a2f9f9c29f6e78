namespace zendeDex.Services.Ui;

/// <summary>Opens security-scoped folder access using an app-scoped bookmark (macOS App Sandbox).</summary>
public interface ISecurityScopedFolderService
{
    /// <summary>Resolves a bookmark and starts accessing the folder until the returned handle is disposed.</summary>
    /// <param name="displayPath">Folder path for error messages.</param>
    /// <param name="bookmarkBase64">Bookmark from folder picker.</param>
    /// <returns>Access handle.</returns>
    ISecurityScopedFolderAccess BeginAccess(string displayPath, string bookmarkBase64);
}

/// <summary>Security-scoped folder access session.</summary>
public interface ISecurityScopedFolderAccess : IDisposable
{
    /// <summary>Resolved absolute folder path.</summary>
    string Path { get; }
}
