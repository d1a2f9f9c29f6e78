/*
 * Opens a folder for use and keeps any security-scoped access until Dispose. TryOpen first tries a
 * base64 bookmark: it resolves the bookmark with security scope and starts access on the resulting
 * URL. If that fails, it falls back to the plain display path, which must exist as a directory.
 * CreateBookmarkBase64 produces the string that TryOpen reads back, and Dispose clears the URL
 * after stopping access, so repeat calls do nothing.
 */
using Foundation;
using zendeDex.Services.Ui;

namespace zendeDex.Services.Ui;

/// <summary>
/// Keeps access to a user-selected folder for the lifetime of the instance.
/// On macOS (App Sandbox), uses a security-scoped bookmark when available.
/// </summary>
public sealed class SecurityScopedFolderAccess : ISecurityScopedFolderAccess
{
    /// <summary>
    /// Null when the folder was opened by plain path, so Dispose then has nothing to stop.
    /// </summary>
    private NSUrl? _scopedUrl;

    private SecurityScopedFolderAccess(string path, NSUrl? scopedUrl)
    {
        Path = path;
        _scopedUrl = scopedUrl;
    }

    public string Path { get; }

    public void Dispose()
    {
        _scopedUrl?.StopAccessingSecurityScopedResource();
        _scopedUrl = null;
    }

    internal static SecurityScopedFolderAccess? TryOpen(string displayPath, string? bookmarkBase64)
    {
        if (!string.IsNullOrWhiteSpace(bookmarkBase64))
        {
            try
            {
                var data = NSData.FromArray(Convert.FromBase64String(bookmarkBase64));
                var url = NSUrl.FromBookmarkData(
                    data,
                    NSUrlBookmarkResolutionOptions.WithSecurityScope,
                    null,
                    out _,
                    out _);

                if (url != null)
                {
                    url.StartAccessingSecurityScopedResource();
                    var resolved = NormalizePath(url.Path);
                    if (!string.IsNullOrWhiteSpace(resolved))
                        return new SecurityScopedFolderAccess(resolved, url);
                }
            }
            catch
            {
            }
        }

        // Reached when no bookmark was given, when resolving it threw (the exception is
        // swallowed), or when it gave no usable path.
        if (string.IsNullOrWhiteSpace(displayPath))
            return null;

        var path = NormalizePath(displayPath);
        if (string.IsNullOrWhiteSpace(path) || !Directory.Exists(path))
            return null;

        return new SecurityScopedFolderAccess(path, null);
    }

    internal static string? CreateBookmarkBase64(NSUrl url)
    {
        try
        {
            var data = url.CreateBookmarkData(
                NSUrlBookmarkCreationOptions.WithSecurityScope,
                Array.Empty<string>(),
                null,
                out _);

            return data == null ? null : Convert.ToBase64String(data.ToArray());
        }
        catch
        {
            return null;
        }
    }

    private static string? NormalizePath(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
            return null;

        if (Directory.Exists(path))
            return path;

        // Retries without a leading /private: for example, /private/tmp/x becomes /tmp/x if that
        // directory exists. Otherwise the input is returned unchanged.
        if (path.StartsWith("/private", StringComparison.Ordinal))
        {
            var stripped = path["/private".Length..];
            if (Directory.Exists(stripped))
                return stripped;
        }

        return path;
    }
}
