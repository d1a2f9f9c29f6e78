/*
 * Declares a recovery log: write an action with a severity, details and repaired and backup-used
 * flags, both false by default, and read recent entries, 200 by default.
 */
using zendeDex.Models.Recovery;

namespace zendeDex.Services.Recovery;

public interface IRecoveryLogService
{
    Task WriteAsync(string action, RecoverySeverity severity, string details, bool repaired = false, bool backupUsed = false, CancellationToken cancellationToken = default);
    Task<IReadOnlyList<RecoveryLog>> GetRecentAsync(int take = 200, CancellationToken cancellationToken = default);
}
