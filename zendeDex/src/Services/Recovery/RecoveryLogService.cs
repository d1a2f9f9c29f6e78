/*
 * Stores and reads recovery log entries in the app database. Each call opens a fresh EF Core
 * context from the factory, so no context is shared between calls.
 */
using zendeDex.Database;
using zendeDex.Models.Recovery;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Recovery;

public sealed class RecoveryLogService : IRecoveryLogService
{
    private readonly IDbContextFactory<AppDbContext> _appDbFactory;

    public RecoveryLogService(IDbContextFactory<AppDbContext> appDbFactory)
    {
        _appDbFactory = appDbFactory;
    }

    /// <summary>
    /// Adds one row with a new random LogId and a UTC timestamp, then saves it at once. The context
    /// is disposed after the save.
    /// </summary>
    public async Task WriteAsync(
        string action,
        RecoverySeverity severity,
        string details,
        bool repaired = false,
        bool backupUsed = false,
        CancellationToken cancellationToken = default)
    {
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);

        db.RecoveryLogs.Add(new RecoveryLog
        {
            LogId = Guid.NewGuid(),
            Timestamp = DateTime.UtcNow,
            Action = action,
            Severity = severity,
            Details = details,
            Repaired = repaired,
            BackupUsed = backupUsed
        });

        await db.SaveChangesAsync(cancellationToken);
    }

    public async Task<IReadOnlyList<RecoveryLog>> GetRecentAsync(int take = 200, CancellationToken cancellationToken = default)
    {
        await using var db = await _appDbFactory.CreateDbContextAsync(cancellationToken);
        // Returns the newest entries first by Timestamp. Math.Max clamps take to at least 1, so
        // take 0 or -5 returns one entry, while take 200 returns up to 200.
        return await db.RecoveryLogs
            .AsNoTracking()
            .OrderByDescending(x => x.Timestamp)
            .Take(Math.Max(1, take))
            .ToListAsync(cancellationToken);
    }
}
