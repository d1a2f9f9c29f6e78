/*
 * Contract for two backup runs, each needing a company id, name and passcode: one runs only if a
 * schedule is due, the other runs for a given trigger.
 */
using zendeDex.Models.Backup;

namespace zendeDex.Services.Backup;

public interface IAutoBackupScheduler
{
    Task RunScheduledIfDueAsync(Guid companyId, string companyName, string passcode,
        CancellationToken cancellationToken = default);
    Task RunForTriggerAsync(
        Guid companyId,
        string companyName,
        string passcode,
        BackupTrigger trigger,
        CancellationToken cancellationToken = default);
}
