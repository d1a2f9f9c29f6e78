using System.Text.Json;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;

namespace zendeDex.Services;

/// <summary>
/// Copies tax-table JSON into the app database's TaxTables rows, one row per state and year
/// ("FEDERAL" for the federal table). Sync reads a staged managed download first, then the file
/// bundled under Resources/TaxData ("Federal_2026.json", "NC_2026.json").
/// </summary>
public class TaxSyncService : ITaxSyncService
{
    /// <summary>
    /// The row key for the federal table. State codes pass through NormalizeState, so callers may
    /// send "federal" or " FEDERAL " and still match it.
    /// </summary>
    public const string FederalKey = "FEDERAL";

    private readonly IDbContextFactory<AppDbContext> _dbFactory;

    public TaxSyncService(IDbContextFactory<AppDbContext> dbFactory)
    {
        _dbFactory = dbFactory;
    }

    /// <summary>Folder where managed downloads are staged (Documents/zendeDex/TaxData).</summary>
    public static string GetManagedTaxDataDirectory()
    {
        var folder = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments),
            "zendeDex",
            "TaxData");
        Directory.CreateDirectory(folder);
        return folder;
    }

    /// <summary>
    /// The file name is built from the trimmed, upper-cased key: (" nc ", 2026) gives
    /// "NC_2026.json" and ("federal", 2026) gives "Federal_2026.json".
    /// </summary>
    public static string GetTaxDataFileName(string state, int year)
    {
        var key = NormalizeState(state);
        return $"{(key == FederalKey ? "Federal" : key)}_{year}.json";
    }

    public bool HasBundledTaxDataFile(string state, int year) =>
        ResolveBundledFile(state, year) is not null;

    public Task SyncFederalAsync(int year, CancellationToken cancellationToken = default) =>
        SyncFromFileAsync(FederalKey, year, cancellationToken);

    public Task SyncStateAsync(string state, int year, CancellationToken cancellationToken = default) =>
        SyncFromFileAsync(state, year, cancellationToken);

    /// <summary>
    /// Returns the highest year installed for the state, or null when the state has none.
    /// </summary>
    public async Task<TaxTable?> GetLatestAsync(string state, CancellationToken cancellationToken = default)
    {
        var key = NormalizeState(state);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        return await db.TaxTables.AsNoTracking()
            .Where(x => x.State == key)
            .OrderByDescending(x => x.Year)
            .FirstOrDefaultAsync(cancellationToken);
    }

    public async Task<List<TaxTable>> GetByStateAsync(string state, CancellationToken cancellationToken = default)
    {
        var key = NormalizeState(state);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        return await db.TaxTables.AsNoTracking()
            .Where(x => x.State == key)
            .OrderByDescending(x => x.Year)
            .ToListAsync(cancellationToken);
    }

    public async Task<List<int>> GetAvailableYearsAsync(string state, CancellationToken cancellationToken = default)
    {
        var key = NormalizeState(state);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        var installed = await db.TaxTables.AsNoTracking()
            .Where(x => x.State == key)
            .Select(x => x.Year)
            .ToListAsync(cancellationToken);
        // Years with a bundled or staged file can be synced, so they are offered too.
        var offered = Enumerable.Range(DateTime.Today.Year - 1, 3)
            .Where(y => ResolveSourceFile(key, y) is not null);
        // Distinct keeps a year once when it is both installed and has a file.
        return installed.Concat(offered).Distinct().OrderByDescending(y => y).ToList();
    }

    public async Task<TaxTable?> GetAsync(string state, int year, CancellationToken cancellationToken = default)
    {
        var key = NormalizeState(state);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        return await db.TaxTables.AsNoTracking()
            .FirstOrDefaultAsync(x => x.State == key && x.Year == year, cancellationToken);
    }

    public async Task ImportValidatedJsonAsync(string state, int year, string jsonData, CancellationToken cancellationToken = default)
    {
        // Parsing only checks that the text is well-formed JSON. A JsonException is thrown before
        // the database is opened, so bad input never replaces a stored table.
        using (JsonDocument.Parse(jsonData))
        {
        }

        var key = NormalizeState(state);
        await using var db = await _dbFactory.CreateDbContextAsync(cancellationToken);
        // This is an upsert keyed on state and year: an existing row is overwritten, never
        // duplicated.
        var row = await db.TaxTables.FirstOrDefaultAsync(x => x.State == key && x.Year == year, cancellationToken);
        if (row is null)
        {
            row = new TaxTable { Id = Guid.NewGuid(), State = key, Year = year };
            db.TaxTables.Add(row);
        }

        row.JsonData = jsonData;
        row.UpdatedAt = DateTime.UtcNow;
        await db.SaveChangesAsync(cancellationToken);
    }

    private async Task SyncFromFileAsync(string state, int year, CancellationToken cancellationToken)
    {
        var key = NormalizeState(state);
        var path = ResolveSourceFile(key, year)
                   ?? throw new FileNotFoundException(
                       $"No tax table file {GetTaxDataFileName(key, year)} in Resources/TaxData or {GetManagedTaxDataDirectory()}.",
                       GetTaxDataFileName(key, year));
        var json = await File.ReadAllTextAsync(path, cancellationToken);
        using (var doc = JsonDocument.Parse(json))
        {
            // The year check runs only when the file has a "year" property. If present, it must be
            // an integer, or GetInt32 throws.
            if (doc.RootElement.TryGetProperty("year", out var fileYear) && fileYear.GetInt32() != year)
                throw new InvalidDataException($"{Path.GetFileName(path)} holds year {fileYear.GetInt32()}, not {year}.");
        }

        await ImportValidatedJsonAsync(key, year, json, cancellationToken);
    }

    private static string? ResolveSourceFile(string state, int year)
    {
        var staged = Path.Combine(GetManagedTaxDataDirectory(), GetTaxDataFileName(state, year));
        // A staged download takes priority over the bundled copy for the same name.
        return File.Exists(staged) ? staged : ResolveBundledFile(state, year);
    }

    private static string? ResolveBundledFile(string state, int year) =>
        BundledResourcePathResolver.ResolveFile("Resources", "TaxData", GetTaxDataFileName(state, year));

    private static string NormalizeState(string state) => state.Trim().ToUpperInvariant();
}
