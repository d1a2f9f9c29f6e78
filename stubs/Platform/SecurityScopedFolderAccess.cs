// Stand-in for the macOS App Sandbox folder access (Foundation NSUrl security-scoped bookmarks),
// which this machine lacks. The Foundation version (Services/Ui/SecurityScopedFolderAccess.mac.cs)
// stays out of the build. Without a sandbox a folder is used by its plain path, the fallback the
// Foundation version takes when no bookmark resolves.
namespace zendeDex.Services.Ui;

public sealed class SecurityScopedFolderAccess : ISecurityScopedFolderAccess
{
    private SecurityScopedFolderAccess(string path)
    {
        Path = path;
    }

    public string Path { get; }

    public void Dispose()
    {
    }

    /// <summary>Null when the path is blank or no such folder exists.</summary>
    internal static SecurityScopedFolderAccess? TryOpen(string displayPath, string? bookmarkBase64)
    {
        if (string.IsNullOrWhiteSpace(displayPath) || !Directory.Exists(displayPath))
            return null;

        return new SecurityScopedFolderAccess(displayPath);
    }
}
