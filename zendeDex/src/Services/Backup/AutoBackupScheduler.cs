/*
 * Runs automatic local backups for one company, gated by settings that are reloaded on every call.
 * The scheduled path reads a per-company marker file holding the last run's UTC time and backs up
 * only when the configured frequency says it is due. The event path backs up before payroll,
 * year-end or update work when that trigger's switch is on. Both paths go through
 * RunInternalAsync, which chooses a passcode and passes a request built by BackupAutoProfile to
 * the local backup service, and then stamp the trigger's marker with the current UTC time.
 */
using System.Globalization;
using zendeDex.Models;
using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

public sealed class AutoBackupScheduler : IAutoBackupScheduler
{
    private readonly ISettingsService _settingsService;
    private readonly ILocalBackupService _localBackupService;

    public AutoBackupScheduler(ISettingsService settingsService, ILocalBackupService localBackupService)
    {
        _settingsService = settingsService;
        _localBackupService = localBackupService;
    }

    /// <summary>
    /// The marker is read before the backup and written only after RunInternalAsync returns. A
    /// backup that throws keeps the old timestamp, so the next call tries again, while a run
    /// skipped for lack of a passcode is still stamped.
    /// </summary>
    public async Task RunScheduledIfDueAsync(Guid companyId, string companyName, string? passcode, CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        if (!settings.AutoBackupEnabled)
        {
            return;
        }

        var frequency = ParseFrequency(settings.AutoBackupFrequency);
        var marker = GetMarkerPath(companyId, BackupTrigger.Scheduled);
        if (!await IsDueAsync(marker, frequency, cancellationToken))
        {
            return;
        }

        await RunInternalAsync(companyId, companyName, passcode, BackupTrigger.Scheduled, settings, cancellationToken);
        await MarkRunAsync(marker, cancellationToken);
    }

    public async Task RunForTriggerAsync(Guid companyId, string companyName, string? passcode, BackupTrigger trigger, CancellationToken cancellationToken = default)
    {
        var settings = await _settingsService.LoadAsync(cancellationToken);
        if (!settings.AutoBackupEnabled)
        {
            return;
        }

        // Only these three triggers have their own switch; any other value, Scheduled included,
        // runs once the master switch is on, with no due-date check.
        if (trigger == BackupTrigger.BeforePayrollRun && !settings.AutoBackupBeforePayrollRun)
        {
            return;
        }

        if (trigger == BackupTrigger.BeforeYearEndRun && !settings.AutoBackupBeforeYearEndRun)
        {
            return;
        }

        if (trigger == BackupTrigger.BeforeUpdates && !settings.AutoBackupBeforeUpdates)
        {
            return;
        }

        await RunInternalAsync(companyId, companyName, passcode, trigger, settings, cancellationToken);
        await MarkRunAsync(GetMarkerPath(companyId, trigger), cancellationToken);
    }

    private async Task RunInternalAsync(Guid companyId, string companyName, string? passcode, BackupTrigger trigger, AppSettings settings, CancellationToken cancellationToken)
    {
        // A non-blank caller passcode wins over the stored passphrase; when both are blank the
        // method returns quietly and no backup is made.
        var effectivePasscode = string.IsNullOrWhiteSpace(passcode) ? settings.BackupEncryptionPassphrase : passcode;
        if (string.IsNullOrWhiteSpace(effectivePasscode))
        {
            return;
        }

        var request = BackupAutoProfile.CreateRequest(
            companyId,
            companyName,
            effectivePasscode,
            settings.AutoBackupFolderPath,
            settings,
            $"Auto backup trigger: {trigger}");

        await _localBackupService.CreateLocalBackupAsync(request, cancellationToken);
    }

    /// <summary>
    /// Matching ignores case, so "weekly" parses, while null or text naming no member falls back to
    /// Daily.
    /// </summary>
    private static BackupScheduleFrequency ParseFrequency(string value)
        => Enum.TryParse<BackupScheduleFrequency>(value, true, out var parsed)
            ? parsed
            : BackupScheduleFrequency.Daily;

    /// <summary>
    /// A missing or unparsable marker counts as due. Daily becomes due once the UTC date has moved
    /// past the last run's date. Weekly needs that date to be more than seven days back: a run on
    /// the 1st is due again on the 9th, not the 8th. Any other frequency is always due.
    /// </summary>
    private static async Task<bool> IsDueAsync(string markerPath, BackupScheduleFrequency frequency, CancellationToken cancellationToken)
    {
        if (!File.Exists(markerPath))
        {
            return true;
        }

        var text = await File.ReadAllTextAsync(markerPath, cancellationToken);
        if (!DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind, out var lastRun))
        {
            return true;
        }

        var now = DateTime.UtcNow;
        return frequency switch
        {
            BackupScheduleFrequency.Daily => lastRun.Date < now.Date,
            BackupScheduleFrequency.Weekly => lastRun.Date < now.Date.AddDays(-7),
            _ => true
        };
    }

    private static async Task MarkRunAsync(string markerPath, CancellationToken cancellationToken)
    {
        var dir = Path.GetDirectoryName(markerPath)!;
        Directory.CreateDirectory(dir);
        await File.WriteAllTextAsync(markerPath, DateTime.UtcNow.ToString("O"), cancellationToken);
    }

    /// <summary>
    /// There is one marker per company and trigger under local application data, named from the
    /// 32-hex-digit company ID and the trigger name, such as an ID followed by _Scheduled.txt.
    /// </summary>
    private static string GetMarkerPath(Guid companyId, BackupTrigger trigger)
    {
        var root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "zendeDex", "Scheduler", "backups");
        return Path.Combine(root, $"{companyId:N}_{trigger}.txt");
    }
}
