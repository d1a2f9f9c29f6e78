using System.Text.Json;

namespace zendeDex.Services;

/// <summary>
/// Downloads the managed tax bundle, checks it, and writes the tables for one year (one state or
/// all of them, federal included) as STATE_YEAR.json files into the managed tax-data folder, where
/// TaxSyncService picks them up. The outcome is saved as last-status.json in that folder.
/// </summary>
public class ManagedTaxTableDownloadService : IManagedTaxTableDownloadService
{
    private const string StatusFileName = "last-status.json";

    private readonly ITaxBundleService _taxBundleService;

    public ManagedTaxTableDownloadService(ITaxBundleService taxBundleService)
    {
        _taxBundleService = taxBundleService;
    }

    public async Task<ManagedTaxDownloadResult> DownloadAndStageAsync(
        int year,
        string? stateCodeOrFederal = null,
        CancellationToken cancellationToken = default)
    {
        var url = _taxBundleService.BuildBundleUrl(_taxBundleService.LoadCdnConfig());
        var bundle = await _taxBundleService.DownloadBundleAsync(url).ConfigureAwait(false);
        // Integrity is checked before anything is written, so a rejected bundle leaves the staged
        // folder and status untouched.
        if (!await _taxBundleService.ValidateBundleIntegrityAsync(bundle).ConfigureAwait(false))
            throw new InvalidDataException($"Tax bundle v{bundle.Version} failed its integrity check.");

        // A blank request means every state. The request is trimmed and upper-cased before the
        // ordinal match against the parsed state.
        var requested = string.IsNullOrWhiteSpace(stateCodeOrFederal) ? null : stateCodeOrFederal.Trim().ToUpperInvariant();
        // Bundle files whose names TryParseFileName rejects are dropped from both staging and the
        // available lists.
        var entries = bundle.Files
            .Select(f => (File: f, Key: TaxBundleService.TryParseFileName(f.Key)))
            .Where(x => x.Key is not null)
            .Select(x => (x.File, State: x.Key!.Value.State, Year: x.Key.Value.Year))
            .ToList();
        // Holds every year for the chosen scope. The year filter is applied only when staging, so
        // the found flag and the year list reflect all years.
        var inScope = entries.Where(x => requested is null || x.State == requested).ToList();

        var outputDirectory = TaxSyncService.GetManagedTaxDataDirectory();
        var staged = new List<string>();
        foreach (var entry in inScope.Where(x => x.Year == year))
        {
            // Checked per file. Files written before cancellation stay on disk, and the status
            // file is not updated.
            cancellationToken.ThrowIfCancellationRequested();
            var path = Path.Combine(outputDirectory, TaxSyncService.GetTaxDataFileName(entry.State, entry.Year));
            var json = JsonSerializer.Serialize(entry.File.Value, new JsonSerializerOptions { WriteIndented = true });
            // An existing file for the same state and year is overwritten.
            await File.WriteAllTextAsync(path, json, cancellationToken).ConfigureAwait(false);
            staged.Add(path);
        }

        var result = new ManagedTaxDownloadResult
        {
            BundleVersion = bundle.Version,
            OutputDirectory = outputDirectory,
            RequestedState = requested,
            RequestedStateFound = requested is null || inScope.Count > 0,
            AvailableStateCodes = entries.Select(x => x.State).Distinct().OrderBy(x => x, StringComparer.Ordinal).ToArray(),
            AvailableYearsForRequested = inScope.Select(x => x.Year).Distinct().ToArray(),
            StagedFiles = staged
        };

        var status = new ManagedTaxDownloadStatus
        {
            LastBundleVersion = bundle.Version,
            LastDownloadedAtUtc = DateTime.UtcNow
        };
        // Written only after every file is staged, and also when nothing matched the year.
        await File.WriteAllTextAsync(
            Path.Combine(outputDirectory, StatusFileName),
            JsonSerializer.Serialize(status),
            cancellationToken).ConfigureAwait(false);
        return result;
    }

    public async Task<ManagedTaxDownloadStatus> ReadLastStatusAsync(CancellationToken cancellationToken = default)
    {
        var path = Path.Combine(TaxSyncService.GetManagedTaxDataDirectory(), StatusFileName);
        // With no saved status, no download has completed yet, and the result is null.
        if (!File.Exists(path))
            return null;

        return JsonSerializer.Deserialize<ManagedTaxDownloadStatus>(
            await File.ReadAllTextAsync(path, cancellationToken).ConfigureAwait(false));
    }
}
