/*
 * Reads reconciliation and bank feed data for one company and maps the rows into view objects.
 * Each method opens its own company-scoped database context, reads without change tracking, and
 * builds its result in memory, so the methods share no state and can be called in any order.
 */
using zendeDex.Database;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<BankReconciliationDetailData?> GetReconciliationDetailAsync(
        Guid companyId,
        Guid reconciliationId,
        CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        var reconciliation = await db.BankReconciliationRecords
            .AsNoTracking()
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == reconciliationId, ct);
        // An unknown reconciliation id yields an empty detail object rather than null, even though
        // the return type allows null.
        if (reconciliation is null)
        {
            return new BankReconciliationDetailData();
        }

        // The detail is rebuilt from the statement's current workspace, with null as the third
        // argument. Only the matched list is re-derived here: Cleared bank transactions, sorted by
        // date.
        var workspace = await GetWorkspaceAsync(companyId, reconciliation.StatementId, null, ct);
        return new BankReconciliationDetailData
        {
            Summary = workspace.Summary,
            MatchedBankTransactions = workspace.BankTransactions
                .Where(x => x.ReviewStatus == BankTransactionReviewStatus.Cleared)
                .OrderBy(x => x.TransactionDate)
                .ToList(),
            UnmatchedBankTransactions = workspace.UnmatchedBankTransactions,
            UnmatchedLedgerTransactions = workspace.UnmatchedLedgerTransactions
        };
    }

    public async Task<IReadOnlyList<ReconciliationHistoryRecord>> GetReconciliationHistoryAsync(
        Guid companyId,
        CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        var reconciliations = await db.BankReconciliationRecords
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.CreatedAt)
            .ToListAsync(ct);
        // All of the company's statement imports are loaded once into a dictionary keyed by Id, so
        // each reconciliation finds its statement in memory instead of through a query per row.
        var statements = await db.BankStatementImports
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .ToDictionaryAsync(x => x.Id, ct);

        // When the statement is not in the dictionary, TryGetValue leaves statement null, so both
        // the statement name and the bank account name fall back to empty strings.
        return reconciliations.Select(x => new ReconciliationHistoryRecord
        {
            ReconciliationId = x.Id,
            StatementName = statements.TryGetValue(x.StatementId, out var statement) ? statement.StatementName : string.Empty,
            BankAccountName = statement?.BankAccountName ?? string.Empty,
            CreatedAt = x.CreatedAt,
            IsFinalized = x.IsFinalized,
            Difference = x.Difference
        }).ToList();
    }

    public async Task<IReadOnlyList<BankFeedConnectionDto>> GetBankFeedConnectionsAsync(Guid companyId, CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        // Ordering by the boolean in descending order puts active profiles first. Within each
        // group, rows are sorted by provider name, then account name.
        var profiles = await db.BankFeedConnectionProfiles
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.IsActive)
            .ThenBy(x => x.ProviderName)
            .ThenBy(x => x.AccountName)
            .ToListAsync(ct);

        return profiles.Select(x => new BankFeedConnectionDto
        {
            Id = x.Id,
            ProviderName = x.ProviderName,
            AccountName = x.AccountName,
            ExternalAccountId = x.ExternalAccountId,
            FeedEndpointUrl = x.FeedEndpointUrl,
            ApiToken = x.ApiToken,
            IsActive = x.IsActive,
            LastSyncAtUtc = x.LastSyncAtUtc,
            LastSyncStatus = x.LastSyncStatus
        }).ToList();
    }

    public async Task<IReadOnlyList<BankFeedSyncRunDto>> GetBankFeedSyncRunsAsync(Guid companyId, int take = 20, CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);
        // Newest completed runs come first, and take is clamped to 1–100. For example, take 0
        // returns at most 1 run and take 500 returns at most 100.
        var runs = await db.BankFeedSyncRuns
            .AsNoTracking()
            .Where(x => x.CompanyId == companyId)
            .OrderByDescending(x => x.CompletedAtUtc)
            .Take(Math.Clamp(take, 1, 100))
            .ToListAsync(ct);

        return runs.Select(x => new BankFeedSyncRunDto
        {
            Id = x.Id,
            ConnectionProfileId = x.ConnectionProfileId,
            ProviderName = x.ProviderName,
            AccountName = x.AccountName,
            Status = x.Status,
            ErrorMessage = x.ErrorMessage,
            StartedAtUtc = x.StartedAtUtc,
            CompletedAtUtc = x.CompletedAtUtc
        }).ToList();
    }
}
