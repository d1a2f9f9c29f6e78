/*
 * Keeps per-company accounting period lock windows: it lists them, creates or re-locks them,
 * unlocks them, and rejects posting dates that fall inside a locked window. All date comparisons
 * are by calendar day, and both window ends are inclusive. Each instance method opens its own
 * context from the factory for the company. The static date check instead runs on a context the
 * caller passes in. Creating, updating and unlocking first go through a role check that saves an
 * audit entry in a separate context before it can throw, so denied attempts are recorded too.
 */
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models.Accounting;
using zendeDex.Models.Security;
using zendeDex.Services.Security;

namespace zendeDex.Services.Accounting;

public sealed class AccountingPeriodLockService
{
    /// <summary>
    /// One static instance shared by every service object; it resolves roles, checks capabilities
    /// and builds audit entries.
    /// </summary>
    private static readonly AppAuthorizationService AuthorizationService = new();
    private readonly ICompanyDbContextFactory _dbFactory;

    public AccountingPeriodLockService(ICompanyDbContextFactory dbFactory)
    {
        _dbFactory = dbFactory;
    }

    /// <summary>
    /// Returns every window for the company, unlocked ones included, with the latest start first
    /// and times cut to the day.
    /// </summary>
    public async Task<IReadOnlyList<AccountingPeriodLockRow>> GetLocksAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        return await db.AccountingPeriodLocks
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.StartDate)
            .Select(x => new AccountingPeriodLockRow
            {
                Id = x.Id,
                StartDate = x.StartDate.Date,
                EndDate = x.EndDate.Date,
                IsLocked = x.IsLocked,
                Reason = x.Reason,
                LockedBy = x.LockedBy,
                LockedAtUtc = x.LockedAtUtc
            })
            .ToListAsync(ct);
    }

    public async Task<Guid> UpsertLockAsync(
        Guid companyId,
        DateTime startDate,
        DateTime endDate,
        string? reason,
        string? lockedBy,
        string operatorRole = "Accountant",
        CancellationToken ct = default)
    {
        // Authorization runs before any lock work, so a denied role changes nothing here beyond
        // the audit entry.
        await EnsureManagementRoleAsync(companyId, operatorRole, "create or update period locks", ct);
        await using var db = _dbFactory.CreateDbContext(companyId);

        var start = startDate.Date;
        var end = endDate.Date;
        // A reversed range is swapped rather than rejected. For example, start on the 31st and end
        // on the 1st is stored as the 1st to the 31st.
        if (end < start)
        {
            (start, end) = (end, start);
        }

        // The exact-bounds lookup ignores IsLocked, so an earlier unlocked window with the same
        // days is locked again instead of being duplicated.
        var existing = await db.AccountingPeriodLocks
            .FirstOrDefaultAsync(x =>
                x.CompanyId == companyId &&
                x.StartDate.Date == start &&
                x.EndDate.Date == end, ct);

        if (existing is null)
        {
            var overlapping = await db.AccountingPeriodLocks
                .AsNoTracking()
                .Where(x => x.CompanyId == companyId && x.IsLocked)
                .Where(x => !(x.EndDate.Date < start || x.StartDate.Date > end))
                .OrderByDescending(x => x.StartDate)
                .FirstOrDefaultAsync(ct);

            if (overlapping is not null)
            {
                throw new InvalidOperationException(
                    $"Cannot create overlapping lock window. Existing lock range: {overlapping.StartDate:yyyy-MM-dd} to {overlapping.EndDate:yyyy-MM-dd}.");
            }

            existing = new AccountingPeriodLock
            {
                Id = Guid.NewGuid(),
                CompanyId = companyId,
                StartDate = start,
                EndDate = end,
                IsLocked = true,
                Reason = string.IsNullOrWhiteSpace(reason) ? "Period closed." : reason.Trim(),
                LockedBy = string.IsNullOrWhiteSpace(lockedBy) ? "System" : lockedBy.Trim(),
                LockedAtUtc = DateTime.UtcNow
            };
            db.AccountingPeriodLocks.Add(existing);
        }
        else
        {
            existing.IsLocked = true;
            // When a re-lock passes a blank reason or operator, the stored values are kept. A new
            // window gets defaults instead.
            existing.Reason = string.IsNullOrWhiteSpace(reason) ? existing.Reason : reason.Trim();
            existing.LockedBy = string.IsNullOrWhiteSpace(lockedBy) ? existing.LockedBy : lockedBy.Trim();
            existing.LockedAtUtc = DateTime.UtcNow;
        }

        await db.SaveChangesAsync(ct);
        // The Id is assigned in code before saving, so it is valid for both the new and the
        // updated path.
        return existing.Id;
    }

    public async Task UnlockAsync(Guid companyId, Guid lockId, CancellationToken ct = default)
    {
        // Defaults the operator role to Accountant.
        await UnlockAsync(companyId, lockId, "Accountant", ct);
    }

    public async Task UnlockAsync(Guid companyId, Guid lockId, string operatorRole, CancellationToken ct = default)
    {
        await EnsureManagementRoleAsync(companyId, operatorRole, "unlock period locks", ct);
        await using var db = _dbFactory.CreateDbContext(companyId);
        var lockItem = await db.AccountingPeriodLocks.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == lockId, ct);
        if (lockItem is null)
        {
            // An unknown id, or one from another company, is a silent no-op. The authorization
            // audit entry has already been saved by then.
            return;
        }

        // The row is kept and only its flag changes. Its reason, operator and lock time stay as
        // they were.
        lockItem.IsLocked = false;
        await db.SaveChangesAsync(ct);
    }

    public async Task EnsureDateUnlockedAsync(Guid companyId, DateTime postingDate, string module, CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        await EnsureDateUnlockedAsync(db, companyId, postingDate, module, ct);
    }

    /// <summary>
    /// Lets callers that already hold a context run the check inside their own unit of work. When
    /// windows overlap, the one with the latest start is reported.
    /// </summary>
    public static async Task EnsureDateUnlockedAsync(CompanyDbContext db, Guid companyId, DateTime postingDate, string module, CancellationToken ct = default)
    {
        var day = postingDate.Date;
        var lockItem = await db.AccountingPeriodLocks
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId && x.IsLocked)
            .Where(x => x.StartDate.Date <= day && x.EndDate.Date >= day)
            .OrderByDescending(x => x.StartDate)
            .FirstOrDefaultAsync(ct);

        if (lockItem is null)
        {
            return;
        }

        var reason = string.IsNullOrWhiteSpace(lockItem.Reason) ? "period is closed" : lockItem.Reason;
        throw new InvalidOperationException(
            $"Accounting period is locked for {day:yyyy-MM-dd} in {module}. " +
            $"Locked range: {lockItem.StartDate:yyyy-MM-dd} to {lockItem.EndDate:yyyy-MM-dd}. Reason: {reason}");
    }

    private async Task EnsureManagementRoleAsync(Guid companyId, string? role, string action, CancellationToken ct)
    {
        var resolvedRole = AuthorizationService.ResolveRole(role);
        var allowed = AuthorizationService.CanAccess(AppCapability.ManagementOperations, resolvedRole);
        await using var db = _dbFactory.CreateDbContext(companyId);
        // The raw role string is audited, not the resolved role.
        db.AuditTrailEntries.Add(AuthorizationService.BuildPolicyAuditEntry(
            companyId,
            nameof(AccountingPeriodLock),
            action,
            AppCapability.ManagementOperations,
            role,
            allowed));
        // Saving before the denial throw ensures the rejected attempt stays in the audit trail.
        await db.SaveChangesAsync(ct);
        if (!allowed)
        {
            throw new UnauthorizedAccessException($"Role '{AuthorizationService.ToDisplayLabel(resolvedRole)}' is not allowed to {action}.");
        }
    }
}
