/*
 * Applies manual review actions to bank transactions, either to one transaction or to every
 * candidate on a statement. Both methods first check the actor's management role and open a
 * company-scoped database context. They then change status fields on tracked entities, add one
 * audit-trail row and persist everything with a single SaveChangesAsync call. The
 * single-transaction path also checks the accounting-period lock for the transaction's date. The
 * bulk path first builds the statement's workspace and maps its lists onto entities by id.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Banking;
using zendeDex.Services.Accounting;

namespace zendeDex.Services.Banking;

public sealed partial class BankReconciliationService
{
    /// <summary>
    /// Returns false, saving nothing, when the transaction is not found for this company or when
    /// ClearMatch finds no ledger match. An actionType outside the three handled cases still stamps
    /// UpdatedAt and writes an audit row.
    /// </summary>
    public async Task<bool> HandleExceptionActionAsync(Guid companyId, Guid bankTransactionId, string actorRole, BankExceptionActionType actionType, CancellationToken ct = default)
    {
        await EnsureManagementRoleAsync(companyId, actorRole, $"apply exception action '{actionType}'", ct);

        await using var db = _dbFactory.CreateDbContext(companyId);

        var tx = await db.BankTransactionEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == bankTransactionId, ct);
        if (tx is null) return false;

        // The lock check uses the bank transaction's own date and runs before any field is
        // changed.
        await AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, tx.TransactionDate, "BankReconciliationExceptionAction", ct);

        switch (actionType)
        {
            case BankExceptionActionType.MarkAsReviewed:
                tx.ReviewStatus = BankTransactionReviewStatus.Cleared;
                break;
            case BankExceptionActionType.IgnoreTransaction:
                tx.IsIgnored = true;
                tx.ReviewStatus = BankTransactionReviewStatus.Uncleared;
                // Ignoring drops any existing match and zeroes its confidence, so the entry no
                // longer carries a matched ledger transaction.
                tx.MatchedLedgerTransactionId = null;
                tx.MatchConfidence = 0m;
                break;
            case BankExceptionActionType.ClearMatch:
                // ClearMatch only confirms a match that already exists. Without one, the method
                // returns before the audit row and the save.
                if (tx.MatchedLedgerTransactionId is null)
                {
                    return false;
                }

                tx.ReviewStatus = BankTransactionReviewStatus.Cleared;
                tx.IsIgnored = false;
                break;
        }

        tx.UpdatedAt = DateTime.UtcNow;

        db.ReconciliationAuditTrails.Add(new ReconciliationAuditTrail
        {
            CompanyId = companyId,
            ActionType = "ExceptionAction",
            EntityType = "BankTransaction",
            EntityId = bankTransactionId.ToString(),
            Message = $"Applied exception action '{actionType}' to transaction {bankTransactionId}.",
            CreatedBy = actorRole,
            CreatedAt = DateTime.UtcNow
        });

        await db.SaveChangesAsync(ct);

        return true;
    }

    /// <summary>
    /// Returns how many transactions were changed. An unhandled action changes nothing but still
    /// saves an audit row with a count of 0.
    /// </summary>
    public async Task<int> ApplyBulkActionAsync(Guid companyId, Guid statementId, string actorRole, BankBulkActionType action, BankMatchingThresholds? thresholds, CancellationToken ct = default)
    {
        await EnsureManagementRoleAsync(companyId, actorRole, $"apply bulk action '{action}'", ct);

        thresholds ??= new BankMatchingThresholds();
        // When thresholds is null, a default BankMatchingThresholds is used. The workspace's
        // unmatched and suggested lists decide which entries change.
        var workspace = await GetWorkspaceAsync(companyId, statementId, thresholds, ct);

        await using var db = _dbFactory.CreateDbContext(companyId);

        // Loads every entry of the statement keyed by id so workspace items can be looked up
        // directly. Workspace items without a loaded entry are skipped and not counted.
        var txMap = await db.BankTransactionEntries
            .Where(x => x.CompanyId == companyId && x.StatementId == statementId)
            .ToDictionaryAsync(x => x.Id, ct);

        var affectedCount = 0;

        switch (action)
        {
            case BankBulkActionType.MarkUnmatchedAsReview:
                foreach (var bank in workspace.UnmatchedBankTransactions)
                {
                    if (txMap.TryGetValue(bank.Id, out var entry))
                    {
                        entry.ReviewStatus = BankTransactionReviewStatus.RequiresReview;
                        entry.UpdatedAt = DateTime.UtcNow;
                        affectedCount++;
                    }
                }
                break;

            case BankBulkActionType.IgnoreUnmatchedBank:
                foreach (var bank in workspace.UnmatchedBankTransactions)
                {
                    if (txMap.TryGetValue(bank.Id, out var entry))
                    {
                        entry.IsIgnored = true;
                        entry.ReviewStatus = BankTransactionReviewStatus.Uncleared;
                        entry.UpdatedAt = DateTime.UtcNow;
                        affectedCount++;
                    }
                }
                break;

            case BankBulkActionType.ClearHighConfidence:
                // If one bank transaction has several High suggestions, the last one wins, and
                // each one adds to affectedCount.
                foreach (var match in workspace.SuggestedMatches.Where(m => m.Confidence == BankMatchConfidence.High))
                {
                    if (txMap.TryGetValue(match.BankTransactionId, out var entry))
                    {
                        entry.ReviewStatus = BankTransactionReviewStatus.Cleared;
                        entry.MatchedLedgerTransactionId = match.LedgerTransactionId;
                        // The score is scaled to a percentage before Round2, so a ConfidenceScore
                        // of 0.8765 gives 87.65.
                        entry.MatchConfidence = Round2(match.ConfidenceScore * 100m);
                        entry.UpdatedAt = DateTime.UtcNow;
                        affectedCount++;
                    }
                }
                break;
        }

        // The bulk audit row is written even when no transaction was affected.
        db.ReconciliationAuditTrails.Add(new ReconciliationAuditTrail
        {
            CompanyId = companyId,
            ActionType = "BulkAction",
            EntityType = "BankStatement",
            EntityId = statementId.ToString(),
            Message = $"Applied bulk action '{action}' to {affectedCount} transaction(s).",
            CreatedBy = actorRole,
            CreatedAt = DateTime.UtcNow
        });

        await db.SaveChangesAsync(ct);
        return affectedCount;
    }
}
