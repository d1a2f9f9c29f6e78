namespace zendeDex.Services;

/// <summary>
/// MAUI packages <c>Resources/...</c> under the app bundle folder; <see cref="AppContext.BaseDirectory"/> is not always
/// that folder (Mac Catalyst uses <c>Contents/Resources</c>). Probe nearby ancestors so direct <see cref="System.IO.File.ReadAllText"/> still works.
/// </summary>
public static class BundledResourcePathResolver
{
    /// <summary>
    /// Returns the first existing match in probe order, as a full path, or null if no root holds
    /// the file.
    /// </summary>
    public static string? ResolveFile(params string[] relativeParts)
    {
        if (relativeParts.Length == 0)
            return null;

        foreach (var root in GetBundleRoots())
        {
            // Root is put first so relativeParts join beneath it; an absolute part would replace
            // the root in Path.Combine.
            var combined = Path.Combine(new[] { root }.Concat(relativeParts).ToArray());
            if (File.Exists(combined))
                return Path.GetFullPath(combined);
        }

        return null;
    }

    /// <summary>Yields existing directories composed from each probe root plus <paramref name="relativeParts" />.</summary>
    public static IEnumerable<string> GetResourceDirectories(params string[] relativeParts)
    {
        if (relativeParts.Length == 0)
            yield break;

        // Different roots can resolve to the same directory, so duplicates are dropped after
        // normalizing.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var root in GetBundleRoots())
        {
            var candidate = Path.GetFullPath(Path.Combine(new[] { root }.Concat(relativeParts).ToArray()));
            if (Directory.Exists(candidate) && seen.Add(candidate))
                yield return candidate;
        }
    }

    public static string ResolveAppSettingsPath()
    {
        var direct = ResolveFile("appsettings.json");
        if (direct is not null)
            return direct;

        var nested = ResolveFile("Resources", "appsettings.json");
        // When no probe finds the file, a path under the base directory is returned anyway, so the
        // caller may get a path that does not exist.
        return nested ?? Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "appsettings.json"));
    }

    private static IEnumerable<string> GetBundleRoots()
    {
        // Build lazily because many callers (especially XAML attached properties) call this
        // from class initialization. Computing here can throw TypeInitializationException in
        // CI/device contexts where one probe segment/path operation fails.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in EnumerateRoots())
        {
            // Normalizing collapses "..", so the same folder reached twice is yielded only once.
            var normalized = Path.GetFullPath(raw);
            if (!seen.Add(normalized))
                continue;
            yield return normalized;
        }
    }

    private static IEnumerable<string> EnumerateRoots()
    {
        yield return AppContext.BaseDirectory;

        var baseDir = AppContext.BaseDirectory;
        // Fixed parent probes come before the ancestor walk, giving the nearest bundle layouts
        // priority.
        yield return Path.Combine(baseDir, "..");
        yield return Path.Combine(baseDir, "..", "..");
        yield return Path.Combine(baseDir, "..", "..", "..");

        // Bounded ancestor walk for simulator/device layouts.
        var dir = new DirectoryInfo(baseDir);
        // The walk stops after eight levels or at the filesystem root, whichever comes first.
        for (var i = 0; i < 8 && dir is not null; i++)
        {
            yield return dir.FullName;
            dir = dir.Parent;
        }
    }
}
