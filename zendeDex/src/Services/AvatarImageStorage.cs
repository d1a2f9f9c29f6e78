/*
 * Copies a chosen image into a per-company or per-employee folder below a fixed Avatars root,
 * always naming it avatar plus a normalized extension. The returned path is what callers store.
 * The delete helper removes only files that resolve inside that root.
 */
namespace zendeDex.Services;

/// Stores profile photos under the user's documents folder so PDFSharp / MAUI load a stable path.
public static class AvatarImageStorage
{
    private static string Root =>
        Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "Avatars");

    /// <summary>
    /// The "N" format writes the Guid as 32 hex digits with no hyphens, which keeps each folder
    /// name a single plain segment.
    /// </summary>
    public static string GetCompanyAvatarFolder(Guid companyId) =>
        Path.Combine(Root, "Companies", companyId.ToString("N"));

    public static string GetEmployeeAvatarFolder(Guid companyId, Guid employeeId) =>
        Path.Combine(Root, "Employees", companyId.ToString("N"), employeeId.ToString("N"));

    public static string CopyIntoCompanyAvatar(Guid companyId, string sourcePath)
    {
        var folder = GetCompanyAvatarFolder(companyId);
        Directory.CreateDirectory(folder);
        // Only the name changes, because the bytes are copied as they are. For example, photo.HEIC
        // is stored as avatar.jpg.
        var ext = NormalizeImageExtension(Path.GetExtension(sourcePath));
        var dest = Path.Combine(folder, "avatar" + ext);
        // Overwriting replaces only a file with the same extension, so avatar.png and avatar.jpg
        // can sit side by side.
        File.Copy(sourcePath, dest, overwrite: true);
        return dest;
    }

    public static string CopyIntoEmployeeAvatar(Guid companyId, Guid employeeId, string sourcePath)
    {
        var folder = GetEmployeeAvatarFolder(companyId, employeeId);
        Directory.CreateDirectory(folder);
        var ext = NormalizeImageExtension(Path.GetExtension(sourcePath));
        var dest = Path.Combine(folder, "avatar" + ext);
        File.Copy(sourcePath, dest, overwrite: true);
        return dest;
    }

    public static void TryDeleteIfUnderAvatarsRoot(string? path)
    {
        if (string.IsNullOrWhiteSpace(path))
        {
            return;
        }

        try
        {
            var full = Path.GetFullPath(path);
            var rootFull = Path.GetFullPath(Root);
            // Full paths are compared as a case-insensitive prefix, so a path outside the Avatars
            // root returns without deleting anything.
            if (!full.StartsWith(rootFull, StringComparison.OrdinalIgnoreCase))
            {
                return;
            }

            if (File.Exists(full))
            {
                File.Delete(full);
            }
        }
        catch
        {
            // best-effort cleanup
        }
    }

    /// <summary>
    /// Maps ".PNG" to ".png" and keeps the six listed image extensions. An empty or unknown
    /// extension such as ".tiff" becomes ".jpg".
    /// </summary>
    private static string NormalizeImageExtension(string ext)
    {
        if (string.IsNullOrWhiteSpace(ext))
        {
            return ".jpg";
        }

        ext = ext.ToLowerInvariant();
        if (ext is ".png" or ".jpg" or ".jpeg" or ".bmp" or ".gif" or ".webp")
        {
            return ext;
        }

        return ".jpg";
    }
}
