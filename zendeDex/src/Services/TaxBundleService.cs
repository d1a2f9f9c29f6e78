using System.Net.Http;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using zendeDex.Models.Tax;

namespace zendeDex.Services;

/// <summary>
/// A tax bundle is one JSON document: a version, a SHA-256 over its files and the files themselves
/// ("Federal_2026.json", "NC_2026.json", ... each holding a tax table). Applying a bundle imports
/// every table and keeps the bundle as the local copy; the copy it replaces is kept for rollback.
/// </summary>
public class TaxBundleService : ITaxBundleService
{
    private static readonly HttpClient Http = new() { Timeout = TimeSpan.FromSeconds(30) };
    private static readonly JsonSerializerOptions JsonOptions = new() { PropertyNamingPolicy = JsonNamingPolicy.SnakeCaseLower, WriteIndented = true };

    private readonly ITaxSyncService _taxSync;

    public TaxBundleService(ITaxSyncService taxSync)
    {
        _taxSync = taxSync;
    }

    public async Task<TaxBundle> DownloadBundleAsync(string url)
    {
        var json = await Http.GetStringAsync(url).ConfigureAwait(false);
        return Parse(json);
    }

    public async Task<bool> ValidateBundleAsync(TaxBundle bundle)
    {
        if (bundle is null || string.IsNullOrWhiteSpace(bundle.Version) || bundle.Files.Count == 0)
            return false;

        foreach (var (name, table) in bundle.Files)
        {
            var parsed = TryParseFileName(name);
            if (parsed is null || table.ValueKind != JsonValueKind.Object)
                return false;
            if (!table.TryGetProperty("year", out var year) || year.ValueKind != JsonValueKind.Number || year.GetInt32() != parsed.Value.Year)
                return false;
            var required = parsed.Value.State == TaxSyncService.FederalKey
                ? new[] { "standard_deduction", "supplemental_rate", "social_security_wage_base", "medicare_additional_threshold" }
                : new[] { "flat_rate" };
            if (required.Any(key => !table.TryGetProperty(key, out var node) || node.ValueKind != JsonValueKind.Number))
                return false;
        }

        return await ValidateBundleIntegrityAsync(bundle).ConfigureAwait(false);
    }

    public Task<bool> ValidateBundleIntegrityAsync(TaxBundle bundle) =>
        Task.FromResult(bundle is not null
                        && !string.IsNullOrWhiteSpace(bundle.Sha256)
                        && string.Equals(ComputeSha256(bundle.Files), bundle.Sha256.Trim(), StringComparison.OrdinalIgnoreCase));

    public async Task ApplyBundleAsync(TaxBundle bundle)
    {
        if (!await ValidateBundleAsync(bundle).ConfigureAwait(false))
            throw new InvalidDataException("Tax bundle failed validation.");

        // Tables are imported before the local copy is written. If an import throws, the current
        // local bundle and its previous copy stay as they were.
        await ImportTablesAsync(bundle).ConfigureAwait(false);
        await SaveLocalBundleAsync(bundle).ConfigureAwait(false);
    }

    public async Task<TaxBundle> LoadLocalBundleAsync()
    {
        var path = GetLocalBundlePath(LoadCdnConfig());
        var json = await File.ReadAllTextAsync(path).ConfigureAwait(false);
        return Parse(json);
    }

    public async Task SaveLocalBundleAsync(TaxBundle bundle)
    {
        var path = GetLocalBundlePath(LoadCdnConfig());
        // Only one earlier bundle is kept, because each save overwrites the previous copy. For
        // example, "bundle.json" pairs with "bundle.previous.json".
        if (File.Exists(path))
            File.Copy(path, PreviousPath(path), overwrite: true);
        await File.WriteAllTextAsync(path, JsonSerializer.Serialize(bundle, JsonOptions)).ConfigureAwait(false);
    }

    public async Task<bool> IsNewerVersionAsync(TaxBundle bundle)
    {
        var path = GetLocalBundlePath(LoadCdnConfig());
        if (!File.Exists(path))
            return true;

        var local = Parse(await File.ReadAllTextAsync(path).ConfigureAwait(false));
        // An equal version gives false. With no local copy, any bundle counts as newer.
        return CompareVersions(bundle.Version, local.Version) > 0;
    }

    /// <summary>Reads Config/TaxBundleCdn.json shipped with the app.</summary>
    public TaxBundleCdnConfig LoadCdnConfig()
    {
        var path = BundledResourcePathResolver.ResolveFile("Config", "TaxBundleCdn.json")
                   ?? throw new FileNotFoundException("Config/TaxBundleCdn.json is missing.");
        return JsonSerializer.Deserialize<TaxBundleCdnConfig>(File.ReadAllText(path))
               ?? throw new InvalidDataException("Config/TaxBundleCdn.json is empty.");
    }

    public string BuildBundleUrl(TaxBundleCdnConfig config) =>
        $"{config.BaseUrl.TrimEnd('/')}/{config.Channel.Trim('/')}/{config.BundleFileName}";

    public string GetLocalBundlePath(TaxBundleCdnConfig config)
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "TaxBundles");
        // Every path lookup creates the folder, including lookups from read-only calls.
        Directory.CreateDirectory(folder);
        return Path.Combine(folder, config.BundleFileName);
    }

    public async Task<bool> RollbackToPreviousVersionAsync()
    {
        var path = GetLocalBundlePath(LoadCdnConfig());
        var previousPath = PreviousPath(path);
        if (!File.Exists(previousPath))
            return false;

        var previous = Parse(await File.ReadAllTextAsync(previousPath).ConfigureAwait(false));
        // Import runs before any file is touched, so a failed import leaves both files in place.
        // The previous copy is then deleted, so a second rollback returns false until another
        // bundle is saved.
        await ImportTablesAsync(previous).ConfigureAwait(false);
        File.Copy(previousPath, path, overwrite: true);
        File.Delete(previousPath);
        return true;
    }

    /// <summary>SHA-256 (hex) over the compact JSON of each file, in ordinal order of file name.</summary>
    public static string ComputeSha256(IReadOnlyDictionary<string, JsonElement> files)
    {
        var sb = new StringBuilder();
        // Sorting by ordinal name makes the hash independent of dictionary order. With
        // "NC_2026.json" and "Federal_2026.json" the hashed text is
        // "Federal_2026.json\n{...}\nNC_2026.json\n{...}\n", since 'F' sorts before 'N'.
        foreach (var name in files.Keys.OrderBy(x => x, StringComparer.Ordinal))
            sb.Append(name).Append('\n').Append(JsonSerializer.Serialize(files[name])).Append('\n');
        // ToHexString gives upper-case hex. The integrity check compares ignoring case, so a
        // lower-case expected hash still matches.
        return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(sb.ToString())));
    }

    /// <summary>"NC_2026.json" gives ("NC", 2026), "Federal_2026.json" gives ("FEDERAL", 2026).</summary>
    public static (string State, int Year)? TryParseFileName(string fileName)
    {
        var parts = Path.GetFileNameWithoutExtension(fileName).Split('_');
        // A name must split on '_' into exactly two parts with a numeric second part.
        // "NC_2026_v2.json" and "Federal.json" both give null.
        if (parts.Length != 2 || !int.TryParse(parts[1], out var year) || string.IsNullOrWhiteSpace(parts[0]))
            return null;
        return (parts[0].Trim().ToUpperInvariant(), year);
    }

    private async Task ImportTablesAsync(TaxBundle bundle)
    {
        foreach (var (name, table) in bundle.Files)
        {
            var parsed = TryParseFileName(name);
            // Validation rejects such names before ApplyBundleAsync gets here. On rollback the
            // stored copy is imported without validation, and a file whose name does not parse is
            // skipped.
            if (parsed is null)
                continue;
            var json = JsonSerializer.Serialize(table, new JsonSerializerOptions { WriteIndented = true });
            await _taxSync.ImportValidatedJsonAsync(parsed.Value.State, parsed.Value.Year, json).ConfigureAwait(false);
        }
    }

    private static TaxBundle Parse(string json) =>
        JsonSerializer.Deserialize<TaxBundle>(json, JsonOptions) ?? throw new InvalidDataException("Empty tax bundle.");

    private static string PreviousPath(string path) => Path.ChangeExtension(path, ".previous.json");

    /// <summary>Dotted numeric versions ("2026.2" &gt; "2026.1"); other text compares ordinally.</summary>
    private static int CompareVersions(string? a, string? b)
    {
        // "2026.10" against "2026.9" compares 10 with 9 and is newer, where an ordinal text
        // comparison would call it older.
        if (Version.TryParse(a, out var va) && Version.TryParse(b, out var vb))
            return va.CompareTo(vb);
        return string.CompareOrdinal(a ?? string.Empty, b ?? string.Empty);
    }
}
