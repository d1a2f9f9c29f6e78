/*
 * Finds a landing-page media file and returns a local path to play it from, usually a copy under
 * the app cache's landing-video folder. Each request first uses a remembered result, then probes
 * several folders near the app's base directory, and last extracts the file from the app package.
 * Successful results are remembered per input path, ignoring case.
 */
using Microsoft.Maui.Storage;

namespace zendeDex.Ui;

/// <summary>
/// Resolves landing-page Resources/Assets paths for media playback.
/// </summary>
public static class LandingMediaResolver
{
    /// <summary>
    /// Maps the caller's path text to the resolved play path; an entry is reused only while its
    /// file still exists.
    /// </summary>
    private static readonly Dictionary<string, string> Cache = new(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Path suitable for MediaElement.Source FileMediaSource (prefers app/output Resources/Assets on disk).
    /// </summary>
    public static string? ResolvePlayPath(string? siteRelativePath)
    {
        if (string.IsNullOrWhiteSpace(siteRelativePath))
            return null;

        if (Cache.TryGetValue(siteRelativePath, out var cached) && File.Exists(cached))
            return cached;

        // For example, "/assets/hero.mp4" becomes "assets/hero.mp4" with platform separators, and
        // the file name is "hero.mp4".
        var normalized = siteRelativePath.Trim().TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
        var fileName = Path.GetFileName(normalized);

        foreach (var relative in CandidatePaths(normalized, fileName))
        {
            // GetFullPath collapses the ".." parts of the later candidates before the existence
            // check.
            var full = Path.GetFullPath(relative);
            if (File.Exists(full))
            {
                // The first candidate that exists wins, and later ones are not tried.
                var play = CacheToTemp(full, fileName);
                Cache[siteRelativePath] = play;
                return play;
            }
        }

        // Reached only when no candidate exists on disk.
        var packaged = TryExtractFromAppPackage(fileName);
        if (packaged is not null)
        {
            Cache[siteRelativePath] = packaged;
            return packaged;
        }

        return null;
    }

    /// <summary>
    /// Resolves the play path and makes sure it points to a copy in the app cache.
    /// </summary>
    public static string? ResolvePlayPathForPlatform(string? siteRelativePath)
    {
        var path = ResolvePlayPath(siteRelativePath);
        if (path is null)
            return null;

        // If the path is already the cached copy, CacheToTemp sees the same file with an equal
        // write time and returns it unchanged.
        return EnsureCachedCopy(path);
    }

    private static string EnsureCachedCopy(string sourcePath)
    {
        var fileName = Path.GetFileName(sourcePath);
        return CacheToTemp(sourcePath, fileName);
    }

    /// <summary>
    /// Tries three package entry names in order. Any failure, such as a missing entry, moves on to
    /// the next, and the file is rewritten in the cache on every extraction.
    /// </summary>
    private static string? TryExtractFromAppPackage(string fileName)
    {
        foreach (var entry in new[]
        {
            $"Assets/{fileName}",
            fileName,
            $"Resources/Assets/{fileName}"
        })
        {
            try
            {
                // Blocks on the async package read, so this runs synchronously on the caller's
                // thread.
                using var stream = FileSystem.OpenAppPackageFileAsync(entry).GetAwaiter().GetResult();
                var cacheDir = Path.Combine(FileSystem.CacheDirectory, "landing-video");
                Directory.CreateDirectory(cacheDir);
                var tempPath = Path.Combine(cacheDir, fileName);
                using var output = File.Create(tempPath);
                stream.CopyTo(output);
                return tempPath;
            }
            catch
            {
                // try next candidate
            }
        }

        return null;
    }

    private static IEnumerable<string> CandidatePaths(string normalized, string fileName)
    {
        yield return Path.Combine(AppContext.BaseDirectory, normalized);
        yield return Path.Combine(AppContext.BaseDirectory, "Resources", "Assets", fileName);
        yield return Path.Combine(AppContext.BaseDirectory, "Assets", fileName);
        var baseDir = AppContext.BaseDirectory;
        yield return Path.Combine(baseDir, "..", "Resources", fileName);
        yield return Path.Combine(baseDir, "..", "Resources", "Assets", fileName);
    }

    /// <summary>
    /// Files with the same name from different folders share one cache path. The copy is skipped
    /// when the cached file is at least as new as the source.
    /// </summary>
    private static string CacheToTemp(string sourcePath, string fileName)
    {
        var cacheDir = Path.Combine(FileSystem.CacheDirectory, "landing-video");
        Directory.CreateDirectory(cacheDir);
        var tempPath = Path.Combine(cacheDir, fileName);

        try
        {
            var sourceWrite = File.GetLastWriteTimeUtc(sourcePath);
            if (File.Exists(tempPath) && File.GetLastWriteTimeUtc(tempPath) >= sourceWrite)
                return tempPath;

            File.Copy(sourcePath, tempPath, overwrite: true);
            return tempPath;
        }
        catch
        {
            // If reading times or copying throws, the original path is returned so playback can
            // still use the source file.
            return sourcePath;
        }
    }
}
