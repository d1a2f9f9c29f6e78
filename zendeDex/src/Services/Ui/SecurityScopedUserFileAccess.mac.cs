using Foundation;

namespace zendeDex.Services.Ui;

/// <summary>
/// Keeps security-scoped access open for a user-picked file (e.g. database backup)
/// until the app process exits, so SQLite can open the file later.
/// </summary>
internal static class SecurityScopedUserFileAccess
{
    /// <summary>
    /// Keys ignore case so two spellings of one path share a single scope. Entries are never
    /// removed, so access lasts for the process.
    /// </summary>
    private static readonly Dictionary<string, NSUrl> Active = new(StringComparer.OrdinalIgnoreCase);
    private static readonly object Gate = new();

    internal static string? RegisterPickedFile(NSUrl url)
    {
        // Started before NormalizePath so File.Exists can see the file. An empty path returns null
        // without stopping the scope.
        url.StartAccessingSecurityScopedResource();

        var path = NormalizePath(url.Path);
        if (string.IsNullOrWhiteSpace(path))
            return null;

        lock (Gate)
        {
            // Re-picking the same path with a new URL stops the old scope so it does not stay
            // open.
            if (Active.TryGetValue(path, out var previous) && !ReferenceEquals(previous, url))
                previous.StopAccessingSecurityScopedResource();

            Active[path] = url;
        }

        return path;
    }

    /// <summary>
    /// Only probes for a registered scope and never throws or opens anything.
    /// </summary>
    internal static void EnsureReadable(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return;

        lock (Gate)
        {
            if (Active.ContainsKey(path))
                return;
        }

        if (File.Exists(path))
            return;

        // Checks the "/private"-stripped form, since registration may have stored the stripped
        // path.
        var stripped = path.StartsWith("/private", StringComparison.Ordinal)
            ? path["/private".Length..]
            : path;

        lock (Gate)
        {
            if (Active.ContainsKey(stripped))
                return;
        }

        // No registered scope; caller may still fail — do not throw here so the open gets a real error message.
    }

    private static string? NormalizePath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        // Same "/private" fallback as the folder helper, tested against files rather than
        // directories.
        if (File.Exists(path))
            return path;

        if (path.StartsWith("/private", StringComparison.Ordinal))
        {
            var stripped = path["/private".Length..];
            if (File.Exists(stripped))
                return stripped;
        }

        return path;
    }
}
