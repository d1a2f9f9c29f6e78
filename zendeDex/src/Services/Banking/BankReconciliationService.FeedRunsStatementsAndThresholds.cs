/*
 * Read-only queries for a bank reconciliation screen, each scoped to one company. Every method
 * opens its own short-lived context from the factory for that company and reads without change
 * tracking. Rows are filtered by company again in the query. Results are loaded first and then
 * projected in memory to options or DTOs. Feed runs and statements come back newest first, and
 * profile keys always include "Default".
 */
using zendeDex.Database;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<IReadOnlyList<BankFeedSyncRunDto>> GetRecentBankFeedRunsCoreAsync(Guid companyId, int take, CancellationToken ct)
    {
        // Bounds the row count, so 0 becomes 1 and 500 becomes 200.
        take = Math.Clamp(take, 1, 200);
        await using var db = _dbFactory.CreateDbContext(companyId);

        // Take runs before ToListAsync, so the limit is applied in the database query rather than
        // after loading.
        var rows = await db.BankFeedSyncRuns
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.StartedAtUtc)
            .Take(take)
            .ToListAsync(ct);

        return rows
            .Select(x => new BankFeedSyncRunDto
            {
                Id = x.Id,
                ConnectionProfileId = x.ConnectionProfileId,
                ProviderName = x.ProviderName,
                AccountName = x.AccountName,
                StartedAtUtc = x.StartedAtUtc,
                CompletedAtUtc = x.CompletedAtUtc,
                Status = x.Status,
                ImportedStatementId = x.ImportedStatementId,
                ImportedTransactionCount = x.ImportedTransactionCount,
                ErrorMessage = x.ErrorMessage,
                TriggeredBy = x.TriggeredBy
            })
            .ToList();
    }

    public async Task<IReadOnlyList<BankStatementOption>> GetStatementOptionsCoreAsync(Guid companyId, CancellationToken ct)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);

        var statements = await db.BankStatementImports
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.PeriodEnd)
            .ToListAsync(ct);

        // The label joins the statement name with its period dates as yyyy-MM-dd. The Period
        // fields drop any time-of-day part.
        return statements
            .Select(x => new BankStatementOption
            {
                StatementId = x.Id,
                Label = $"{x.StatementName} ({x.PeriodStart:yyyy-MM-dd} to {x.PeriodEnd:yyyy-MM-dd})",
                PeriodStart = x.PeriodStart.Date,
                PeriodEnd = x.PeriodEnd.Date,
                BeginningBalance = Round2(x.BeginningBalance),
                EndingBalance = Round2(x.EndingBalance)
            })
            .ToList();
    }

    public async Task<IReadOnlyList<string>> GetThresholdProfileKeysAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        var keys = await db.BankMatchingThresholdProfiles
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderBy(x => x.ProfileKey)
            .Select(x => x.ProfileKey)
            .ToListAsync(ct);

        // The check ignores case, so a stored "default" stops the insert. Inserting at index 0
        // puts Default ahead of the sorted keys.
        if (!keys.Contains("Default", StringComparer.OrdinalIgnoreCase))
            keys.Insert(0, "Default");

        // Distinct ignores case and keeps the first occurrence, so of "Fast" and "fast" only the
        // one listed first survives.
        return keys.Distinct(StringComparer.OrdinalIgnoreCase).ToList();
    }

    public async Task<BankMatchingThresholds> GetThresholdsAsync(Guid companyId, string? profileKey = "Default", CancellationToken ct = default)
    {
        // The key is normalized before the lookup because the query compares it by equality.
        profileKey = NormalizeProfileKey(profileKey);
        await using var db = _dbFactory.CreateDbContext(companyId);
        var row = await db.BankMatchingThresholdProfiles
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.ProfileKey == profileKey, ct);

        // A missing profile returns a default-constructed object, which skips SanitizeThresholds.
        if (row is null)
            return new BankMatchingThresholds();

        return SanitizeThresholds(new BankMatchingThresholds
        {
            HighConfidencePercent = row.HighConfidencePercent,
            MediumConfidencePercent = row.MediumConfidencePercent,
            AutoClearThresholdPercent = row.AutoClearThresholdPercent,
            SuspiciousDateDistanceDays = row.SuspiciousDateDistanceDays,
            SuspiciousDescriptionSimilarityPercent = row.SuspiciousDescriptionSimilarityPercent
        });
    }
}
