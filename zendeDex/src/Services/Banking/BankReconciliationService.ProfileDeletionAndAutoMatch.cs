/*
 * Deletes a company's threshold profiles and bank feed connection profiles, and auto-matches one
 * bank statement's transactions. Auto-match gets suggested matches from GetWorkspaceAsync, then
 * loads the statement's stored entries in its own company-scoped context. It flags duplicate
 * groups, applies each remaining suggestion, adds an audit row and saves once.
 */
using zendeDex;
using zendeDex.Services;
using zendeDex.Database;
using zendeDex.Models.Banking;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    public async Task<bool> DeleteThresholdProfileAsync(
        Guid companyId,
        string profileKey,
        CancellationToken ct = default)
    {
        var normalizedProfileKey = NormalizeProfileKey(profileKey);
        // The "Default" profile is never deleted: any casing of it returns false before the
        // database is opened.
        if (normalizedProfileKey.Equals("Default", StringComparison.OrdinalIgnoreCase))
            return false;

        await using var db = _dbFactory.CreateDbContext(companyId);

        var profile = await db.BankMatchingThresholdProfiles
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.ProfileKey == normalizedProfileKey, ct);

        // Lookup is filtered by companyId, so a key that exists only for another company also
        // returns false.
        if (profile is null)
            return false;

        db.BankMatchingThresholdProfiles.Remove(profile);
        await db.SaveChangesAsync(ct);

        return true;
    }

    public async Task<bool> DeleteConnectionProfileAsync(
        Guid companyId,
        Guid connectionId,
        CancellationToken ct = default)
    {
        await using var db = _dbFactory.CreateDbContext(companyId);

        var profile = await db.BankFeedConnectionProfiles
            .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == connectionId, ct);

        // As with thresholds, a connection owned by a different company is treated as not found.
        if (profile is null)
            return false;

        db.BankFeedConnectionProfiles.Remove(profile);
        await db.SaveChangesAsync(ct);

        return true;
    }

    public async Task ApplyAutoMatchAsync(
        Guid companyId,
        Guid statementId,
        BankMatchingThresholds? thresholds = null,
        string actor = "System",
        CancellationToken ct = default)
    {
        // Null thresholds fall back to defaults, which feed both the workspace build and the
        // auto-clear cutoff below.
        thresholds ??= new BankMatchingThresholds();

        var workspace = await GetWorkspaceAsync(companyId, statementId, thresholds, ct);
        // An empty statement returns early, so no audit row is written.
        if (workspace.BankTransactions.Count == 0)
            return;

        await using var db = _dbFactory.CreateDbContext(companyId);

        var bankTransactionsByEntryId = await db.BankTransactionEntries
            .Where(x => x.CompanyId == companyId && x.StatementId == statementId)
            .ToDictionaryAsync(x => x.Id, ct);

        // Groups use calendar date, normalized description and absolute amount, so a -50 and a 50
        // entry on one day with the same description collide. Every member of a group of two or
        // more is flagged, not only the later copies.
        var duplicates = bankTransactionsByEntryId.Values
            .GroupBy(x => new
            {
                Date = x.TransactionDate.Date,
                Description = NormalizeDescription(x.Description),
                Amount = Math.Abs(x.Amount)
            })
            .Where(g => g.Count() > 1)
            .SelectMany(g => g)
            .ToList();

        foreach (var duplicate in duplicates)
        {
            duplicate.ReviewStatus = BankTransactionReviewStatus.Duplicate;
            duplicate.MatchedLedgerTransactionId = null;
            duplicate.MatchConfidence = 0m;
            duplicate.UpdatedAt = DateTime.UtcNow;
        }

        foreach (var match in workspace.SuggestedMatches)
        {
            // Suggestions for entries outside this statement are ignored.
            if (!bankTransactionsByEntryId.TryGetValue(match.BankTransactionId, out var entry))
                continue;

            // Duplicate flags set above take priority over any suggestion.
            if (entry.ReviewStatus == BankTransactionReviewStatus.Duplicate)
                continue;

            if (match.IsDuplicate)
            {
                entry.ReviewStatus = BankTransactionReviewStatus.Duplicate;
                entry.MatchedLedgerTransactionId = null;
                entry.MatchConfidence = 0m;
            }
            else if (match.LedgerTransactionId is null)
            {
                entry.ReviewStatus = BankTransactionReviewStatus.RequiresReview;
                entry.MatchedLedgerTransactionId = null;
                entry.MatchConfidence = 0m;
            }
            else
            {
                // ConfidenceScore is scaled to a percent: 0.92 becomes 92, and against a threshold
                // of 90 the entry is Matched. A score of 0.85 gives Suggested with MatchConfidence
                // 85.00.
                entry.ReviewStatus = match.ConfidenceScore * 100m >= thresholds.AutoClearThresholdPercent
                    ? BankTransactionReviewStatus.Matched
                    : BankTransactionReviewStatus.Suggested;
                entry.MatchedLedgerTransactionId = match.LedgerTransactionId;
                entry.MatchConfidence = Round2(match.ConfidenceScore * 100m);
            }

            entry.UpdatedAt = DateTime.UtcNow;
        }

        // The count covers all suggestions, including skipped ones.
        db.ReconciliationAuditTrails.Add(new ReconciliationAuditTrail
        {
            CompanyId = companyId,
            ActionType = "AutoMatch",
            EntityType = "BankStatement",
            EntityId = statementId.ToString(),
            Message = $"Auto-match processed {workspace.SuggestedMatches.Count} transaction suggestions.",
            CreatedBy = actor,
            CreatedAt = DateTime.UtcNow
        });

        // One save commits the status changes and the audit row together.
        await db.SaveChangesAsync(ct);
    }
}
