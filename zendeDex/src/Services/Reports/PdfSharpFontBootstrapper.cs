/*
 * Supplies PdfSharp with font files from the operating system. EnsureConfigured installs
 * PlatformFontResolver as the global resolver unless one is already set. PdfSharp then calls
 * ResolveTypeface to turn a family and style into a face key, and GetFont to get that key's bytes.
 * The bytes come from the first existing file among platform-specific candidate paths and are
 * cached per face.
 */
using PdfSharp.Fonts;
using System.Collections.Concurrent;

namespace zendeDex.Services.Reports;

public static class PdfSharpFontBootstrapper
{
    /// <summary>
    /// 0 until the first EnsureConfigured call sets it to 1.
    /// </summary>
    private static int _configured;

    public static void EnsureConfigured()
    {
        // Exchange sets the flag and returns its old value atomically, so only the first caller
        // gets past; later calls return without touching the resolver.
        if (Interlocked.Exchange(ref _configured, 1) == 1)
        {
            return;
        }

        // A resolver that is already set is left in place.
        if (GlobalFontSettings.FontResolver is null)
        {
            GlobalFontSettings.FontResolver = new PlatformFontResolver();
        }
    }
}

internal sealed class PlatformFontResolver : IFontResolver, IFontResolverMarker
{
    /// <summary>
    /// Loaded font bytes keyed by face name, ignoring case, so a face is normally read from disk
    /// once per resolver instance.
    /// </summary>
    private readonly ConcurrentDictionary<string, byte[]> _fontBytes = new(StringComparer.OrdinalIgnoreCase);
    /// <summary>
    /// Maps each family#style key to a Windows font file name; Helvetica reuses the Arial files.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, string> FaceFileMap = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
    {
        ["segoeui#regular"] = "segoeui.ttf",
        ["segoeui#bold"] = "segoeuib.ttf",
        ["segoeui#italic"] = "segoeuii.ttf",
        ["segoeui#bolditalic"] = "segoeuiz.ttf",
        ["consolas#regular"] = "consola.ttf",
        ["consolas#bold"] = "consolab.ttf",
        ["consolas#italic"] = "consolai.ttf",
        ["consolas#bolditalic"] = "consolaz.ttf",
        ["helvetica#regular"] = "arial.ttf",
        ["helvetica#bold"] = "arialbd.ttf",
        ["helvetica#italic"] = "ariali.ttf",
        ["helvetica#bolditalic"] = "arialbi.ttf",
        ["arial#regular"] = "arial.ttf",
        ["arial#bold"] = "arialbd.ttf",
        ["arial#italic"] = "ariali.ttf",
        ["arial#bolditalic"] = "arialbi.ttf",
        ["couriernew#regular"] = "cour.ttf",
        ["couriernew#bold"] = "courbd.ttf",
        ["couriernew#italic"] = "couri.ttf",
        ["couriernew#bolditalic"] = "courbi.ttf"
    };

    private static readonly string WindowsFontDirectory = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.Windows),
        "Fonts");

    /// <summary>
    /// An unmapped face name returns null without loading. A mapped face is loaded on its first
    /// request and served from the cache afterwards.
    /// </summary>
    public byte[]? GetFont(string faceName)
    {
        if (!FaceFileMap.TryGetValue(faceName, out var fileName))
        {
            return null;
        }

        return _fontBytes.GetOrAdd(faceName, _ => LoadFontBytes(faceName, fileName));
    }

    /// <summary>
    /// Builds a family#style key: "Segoe UI" with bold gives "segoeui#bold". Keys missing from
    /// FaceFileMap fall back to arial#regular.
    /// </summary>
    public FontResolverInfo? ResolveTypeface(string familyName, bool isBold, bool isItalic)
    {
        var normalizedFamily = NormalizeFamily(familyName);
        var style = (isBold, isItalic) switch
        {
            (true, true) => "bolditalic",
            (true, false) => "bold",
            (false, true) => "italic",
            _ => "regular"
        };

        var key = $"{normalizedFamily}#{style}";
        if (!FaceFileMap.ContainsKey(key))
        {
            key = "arial#regular";
        }

        return new FontResolverInfo(key);
    }

    /// <summary>
    /// Returns the first candidate file that exists. If none exists it throws
    /// InvalidOperationException; because this runs as the GetOrAdd factory, nothing is cached and
    /// a later request tries again.
    /// </summary>
    private static byte[] LoadFontBytes(string faceName, string fileName)
    {
        foreach (var candidate in EnumerateCandidatePaths(faceName, fileName))
        {
            if (File.Exists(candidate))
            {
                return File.ReadAllBytes(candidate);
            }
        }

        throw new InvalidOperationException(
            $"PDF font '{faceName}' was not found. Install Arial/Helvetica system fonts or run on Windows.");
    }

    /// <summary>
    /// On Windows there are two candidates: the mapped file, then arial.ttf. Elsewhere come the
    /// macOS paths, then DejaVu Sans and Liberation Sans under /usr/share/fonts whatever the family
    /// or style, so on Linux a bold or monospaced request gets a regular sans-serif file.
    /// </summary>
    private static IEnumerable<string> EnumerateCandidatePaths(string faceName, string fileName)
    {
        if (OperatingSystem.IsWindows())
        {
            yield return Path.Combine(WindowsFontDirectory, fileName);
            yield return Path.Combine(WindowsFontDirectory, "arial.ttf");
            yield break;
        }

        foreach (var path in ResolveMacFontPaths(faceName))
        {
            yield return path;
        }

        yield return Path.Combine("/usr/share/fonts/truetype/dejavu", "DejaVuSans.ttf");
        yield return Path.Combine("/usr/share/fonts/truetype/liberation", "LiberationSans-Regular.ttf");
    }

    /// <summary>
    /// Segoe UI and Consolas faces have no entry here, so on macOS they resolve only to the
    /// Supplemental Arial.ttf. Each mapped file is tried in Supplemental first, then in
    /// /Library/Fonts.
    /// </summary>
    private static IEnumerable<string> ResolveMacFontPaths(string faceName)
    {
        var supplemental = "/System/Library/Fonts/Supplemental";
        var faceNameMap = new Dictionary<string, string[]>(StringComparer.OrdinalIgnoreCase)
        {
            ["arial#regular"] = ["Arial.ttf"],
            ["arial#bold"] = ["Arial Bold.ttf"],
            ["arial#italic"] = ["Arial Italic.ttf"],
            ["arial#bolditalic"] = ["Arial Bold Italic.ttf"],
            ["helvetica#regular"] = ["Arial.ttf"],
            ["helvetica#bold"] = ["Arial Bold.ttf"],
            ["helvetica#italic"] = ["Arial Italic.ttf"],
            ["helvetica#bolditalic"] = ["Arial Bold Italic.ttf"],
            ["couriernew#regular"] = ["Courier New.ttf"],
            ["couriernew#bold"] = ["Courier New Bold.ttf"],
            ["couriernew#italic"] = ["Courier New Italic.ttf"],
            ["couriernew#bolditalic"] = ["Courier New Bold Italic.ttf"]
        };

        if (faceNameMap.TryGetValue(faceName, out var mappedFiles))
        {
            foreach (var file in mappedFiles)
            {
                yield return Path.Combine(supplemental, file);
                yield return Path.Combine("/Library/Fonts", file);
            }
        }

        yield return Path.Combine(supplemental, "Arial.ttf");
    }

    /// <summary>
    /// The first case-insensitive substring match wins. Any family not recognized, such as "Times
    /// New Roman", becomes helvetica and so uses the Arial files.
    /// </summary>
    private static string NormalizeFamily(string familyName)
    {
        if (familyName.Contains("Segoe", StringComparison.OrdinalIgnoreCase))
        {
            return "segoeui";
        }

        if (familyName.Contains("Consolas", StringComparison.OrdinalIgnoreCase))
        {
            return "consolas";
        }

        if (familyName.Contains("Helvetica", StringComparison.OrdinalIgnoreCase))
        {
            return "helvetica";
        }

        if (familyName.Contains("Arial", StringComparison.OrdinalIgnoreCase))
        {
            return "arial";
        }

        if (familyName.Contains("Courier", StringComparison.OrdinalIgnoreCase))
        {
            return "couriernew";
        }

        return "helvetica";
    }

}
