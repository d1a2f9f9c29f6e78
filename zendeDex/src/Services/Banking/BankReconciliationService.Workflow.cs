/*
 * Runs the bank reconciliation workflow for one company. It parses and imports bank statements,
 * manages feed connection profiles and matching thresholds, and changes the review status of bank
 * transactions in bulk or one at a time. It also builds the exception list and the reconciliation
 * summary. Each public operation opens its own per-company database context through the factory,
 * and many delegate to helpers in the other parts of this partial class. Management actions first
 * pass EnsureManagementRoleAsync, which writes a policy audit entry whether access is granted or
 * denied. Imported rows start as Uncleared and later actions move them through the other review
 * statuses, writing audit trail records as they go.
 */
using System.Text.Json;
using zendeDex.Database;
using zendeDex.Models;
using zendeDex.Models.Banking;
using zendeDex.Models.Security;
using zendeDex.Services.Accounting;
using zendeDex.Services.Security;
using Microsoft.EntityFrameworkCore;

namespace zendeDex.Services.Banking
{
    public sealed partial class BankReconciliationService
    {
        /// <summary>
        /// Creates a fresh database context per company for every operation; no context is held
        /// between calls.
        /// </summary>
        private readonly ICompanyDbContextFactory _dbFactory;
        private readonly GeneralLedgerService _generalLedgerService;
        private readonly BankMatchingEngine _matchingEngine = new();

        public BankReconciliationService(ICompanyDbContextFactory dbFactory)
        {
            _dbFactory = dbFactory;
            // The ledger service is built from the same factory, so it reads the same per-company
            // databases as this service.
            _generalLedgerService = new GeneralLedgerService(dbFactory);
        }

        public async Task SaveThresholdsAsync(
            Guid companyId,
            BankMatchingThresholds thresholds,
            string profileKey = "Default",
            CancellationToken ct = default)
        {
            await SaveThresholdProfileAsync(companyId, profileKey, thresholds, ct);
        }

        public async Task<bool> DuplicateThresholdProfileAsync(
            Guid companyId,
            string sourceProfileKey,
            string destinationProfileKey,
            bool overwrite = false,
            CancellationToken ct = default)
        {
            // Returns the helper's result unchanged; the overwrite flag decides what happens when
            // the destination key already exists.
            return await CloneThresholdProfileAsync(companyId, sourceProfileKey, destinationProfileKey, overwrite, ct);
        }

        public async Task<IReadOnlyList<BankStatementOption>> GetStatementOptionsAsync(
            Guid companyId,
            CancellationToken ct = default)
        {
            // The list is sorted newest import first, and each label joins statement name, period
            // start and end in MM/dd/yyyy, and account name with double spaces.
            await using var db = _dbFactory.CreateDbContext(companyId);

            return await db.BankStatementImports.AsNoTracking()
                .Where(x => x.CompanyId == companyId)
                .OrderByDescending(x => x.ImportedAt)
                .Select(x => new BankStatementOption(
                    x.Id,
                    $"{x.StatementName}  ({x.PeriodStart:MM/dd/yyyy} - {x.PeriodEnd:MM/dd/yyyy})  {x.BankAccountName}"))
                .ToListAsync(ct);
        }

        public async Task<IReadOnlyList<BankFeedConnectionDto>> GetFeedConnectionsAsync(
            Guid companyId,
            CancellationToken ct = default)
        {
            return await GetBankFeedConnectionsAsync(companyId, ct);
        }

        public async Task<BankFeedConnectionDto> SaveFeedConnectionAsync(
            Guid companyId,
            string providerName,
            string accountName,
            string externalAccountId,
            string feedEndpointUrl = "",
            string apiToken = "",
            bool isActive = true,
            string actorRole = "System",
            CancellationToken ct = default)
        {
            // Null inputs become empty strings before trimming, so the required-field checks below
            // catch null, empty and whitespace alike.
            var provider = (providerName ?? "").Trim();
            var account = (accountName ?? "").Trim();
            var extId = (externalAccountId ?? "").Trim();

            if (string.IsNullOrWhiteSpace(provider))
            {
                throw new InvalidOperationException("Provider name is required.");
            }

            if (string.IsNullOrWhiteSpace(account))
            {
                throw new InvalidOperationException("Account name is required.");
            }
            if (string.IsNullOrWhiteSpace(extId))
            {
                throw new InvalidOperationException("External account ID is required.");
            }
            // An empty or whitespace URL is accepted, meaning no endpoint; any other value must
            // parse as an absolute URI after trimming.
            if (!(string.IsNullOrWhiteSpace(feedEndpointUrl) ||
                  Uri.IsWellFormedUriString((feedEndpointUrl ?? string.Empty).Trim(), UriKind.Absolute)))
            {
                throw new InvalidOperationException("Feed endpoint URL must be a valid absolute URL.");
            }

            // The role check runs only after every field check has passed, so invalid input throws
            // without writing a policy audit entry.
            await EnsureManagementRoleAsync(companyId, actorRole, "save-bank-feed-connection", ct);

            return await SaveConnectionSettingsAsync(companyId, provider, account, extId, feedEndpointUrl, apiToken, isActive, ct);
        }

        public async Task<bool> DeleteFeedConnectionAsync(Guid companyId, Guid connectionId, string actorRole = "System", CancellationToken ct = default)
        {
            // Authorization is checked and audited before the delete; the returned flag comes
            // straight from the delete helper.
            await EnsureManagementRoleAsync(companyId, actorRole, "delete-bank-feed-connection", ct);
            return await DeleteConnectionProfileAsync(companyId, connectionId, ct);
        }

        public async Task<IReadOnlyList<BankFeedSyncRunDto>> GetRecentFeedSyncRunsAsync(
            Guid companyId,
            int take = 20,
            CancellationToken ct = default)
        {
            return await GetRecentBankFeedRunsCoreAsync(companyId, take, ct);
        }

        public async Task<BankFeedSyncRunDto> RunFeedSyncFromTransactionsAsync(
            Guid companyId,
            Guid connectionProfileId,
            BankStatementImportRequest request,
            string triggeredBy = "System",
            CancellationToken ct = default)
        {
            // The role check and its audit entry come first, so a denied caller is recorded even
            // when the profile id is invalid.
            await EnsureManagementRoleAsync(companyId, triggeredBy, "run-bank-feed-sync", ct);
            await using var db = _dbFactory.CreateDbContext(companyId);
            // The lookup is scoped to the company as well as the id, so a profile id belonging to
            // another company reads as not found.
            var connection = await db.BankFeedConnectionProfiles
                .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == connectionProfileId, ct);

            if (connection == null)
            {
                throw new InvalidOperationException("The selected bank feed connection profile was not found.");
            }

            // Inactive profiles are rejected here, before any transactions are handed to the sync
            // helper.
            if (!connection.IsActive)
            {
                throw new InvalidOperationException("The selected bank feed connection profile is not active.");
            }

            return await SyncBankFeedAsync(companyId, connectionProfileId, request, triggeredBy, ct);
        }

        public async Task<BankFeedSyncRunDto> RunFeedSyncFromProviderAsync(
            Guid companyId,
            Guid connectionProfileId,
            string triggeredBy = "System",
            CancellationToken ct = default)
        {
            // Uses its own action name in the policy audit, separate from the transaction-based
            // sync, so the two entry points can be told apart in the audit log.
            await EnsureManagementRoleAsync(companyId, triggeredBy, "run-remote-bank-feed-sync", ct);
            await using var db = _dbFactory.CreateDbContext(companyId);
            var connection = await db.BankFeedConnectionProfiles
                .FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == connectionProfileId, ct);

            if (connection == null)
            {
                throw new InvalidOperationException("The selected bank feed connection profile was not found.");
            }

            if (!connection.IsActive)
            {
                throw new InvalidOperationException("The selected bank feed connection profile is not active.");
            }

            return await RunLiveFeedSyncAsync(companyId, connectionProfileId, triggeredBy, ct);
        }

        /// <summary>
        /// Parses a CSV using header names (order-independent).
        /// </summary>
        public Task<IReadOnlyList<BankTransaction>> ParseCsvPreviewAsync(string csvContent, BankImportColumnMapping mapping, CancellationToken ct = default)
        {
            // Cancellation is checked once, before parsing; the parse itself is synchronous and
            // nothing is written to the database.
            ct.ThrowIfCancellationRequested();
            var rows = ParseTransactions(csvContent, mapping);
            return Task.FromResult(rows);
        }

        public async Task<Guid> ImportStatementAsync(Guid companyId, BankStatementImportRequest request, CancellationToken ct = default)
        {
            await using var db = _dbFactory.CreateDbContext(companyId);
            // Import is refused when the statement's period end falls in a locked accounting
            // period.
            await AccountingPeriodLockService.EnsureDateUnlockedAsync(db, companyId, request.PeriodEnd, "BankReconciliationImport", ct);

            // Amounts are rounded to two places, dates are cut to the day, and a blank account
            // name or file name falls back to "Primary" or "BankStatement.csv".
            var statement = new BankStatementImport
            {
                CompanyId = companyId,
                StatementName = request.StatementName.Trim(),
                BankAccountName = string.IsNullOrWhiteSpace(request.BankAccountName) ? "Primary" : request.BankAccountName.Trim(),
                StatementDate = request.StatementDate.Date,
                PeriodStart = request.PeriodStart.Date,
                PeriodEnd = request.PeriodEnd.Date,
                BeginningBalance = Round2(request.BeginningBalance),
                EndingBalance = Round2(request.EndingBalance),
                SourceFileName = string.IsNullOrWhiteSpace(request.SourceFileName) ? "BankStatement.csv" : request.SourceFileName.Trim(),
                ImportedAt = DateTime.UtcNow
            };

            db.BankStatementImports.Add(statement);

            // Each row takes statement.Id as its StatementId, so the Id must already be set when
            // Add returns, well before SaveChangesAsync.
            var txRows = request.Transactions.Select(x => new BankTransactionEntry
            {
                CompanyId = companyId,
                StatementId = statement.Id,
                TransactionDate = x.TransactionDate.Date,
                Description = x.Description,
                Amount = Round2(x.Amount),
                TransactionType = string.IsNullOrWhiteSpace(x.TransactionType) ? "Unknown" : x.TransactionType.Trim(),
                ExternalReference = x.ExternalReference ?? string.Empty,
                ReviewStatus = BankTransactionReviewStatus.Uncleared,
                IsIgnored = false,
                CreatedAt = DateTime.UtcNow,
                UpdatedAt = DateTime.UtcNow
            }).ToList();

            // The external reference defaults to an empty string, and every imported row starts as
            // Uncleared and not ignored.
            db.BankTransactionEntries.AddRange(txRows);
            db.ReconciliationAuditTrails.Add(new ReconciliationAuditTrail
            {
                CompanyId = companyId,
                ActionType = "ImportStatement",
                EntityType = "BankStatement",
                EntityId = statement.Id.ToString(),
                Message = $"Imported {txRows.Count} bank transactions from {statement.SourceFileName}",
                CreatedAt = DateTime.UtcNow
            });

            // A single save commits the statement, its transactions and the audit record together.
            await db.SaveChangesAsync(ct);
            return statement.Id;
        }

        /// <summary>
        /// Builds the exception list from matching results. A bank row can appear more than once,
        /// for example as both a missing ledger entry and a stale item.
        /// </summary>
        private static IReadOnlyList<BankReconciliationExceptionItem> BuildExceptions(
            IReadOnlyList<BankTransaction> allBank,
            IReadOnlyList<BankTransaction> unmatchedBank,
            IReadOnlyList<LedgerBookTransaction> unmatchedLedger,
            IReadOnlyList<LedgerTransactionMatch> suggestions,
            BankMatchingThresholds thresholds)
        {
            var list = new List<BankReconciliationExceptionItem>();

            // Duplicates are taken from the full bank list, not only the unmatched rows, so a
            // duplicate is reported even when it is matched.
            foreach (var row in allBank.Where(x => x.ReviewStatus == BankTransactionReviewStatus.Duplicate))
            {
                list.Add(new BankReconciliationExceptionItem
                {
                    Type = BankReconciliationExceptionType.DuplicateBankTransaction,
                    Severity = "High",
                    Message = "Possible duplicate bank transaction detected.",
                    SuggestedAction = "Mark duplicate or ignore duplicate row.",
                    BankTransactionId = row.Id,
                    TransactionDate = row.TransactionDate,
                    Amount = row.Amount
                });
            }

            // Only Uncleared and RequiresReview rows count as missing a ledger entry; unmatched
            // rows in other statuses such as Outstanding or Rejected are skipped.
            foreach (var row in unmatchedBank.Where(x => x.ReviewStatus == BankTransactionReviewStatus.Uncleared || x.ReviewStatus == BankTransactionReviewStatus.RequiresReview))
            {
                list.Add(new BankReconciliationExceptionItem
                {
                    Type = BankReconciliationExceptionType.MissingLedgerEntry,
                    Severity = "Medium",
                    Message = "Bank transaction has no cleared ledger match.",
                    SuggestedAction = "Create missing ledger entry or manually match.",
                    BankTransactionId = row.Id,
                    TransactionDate = row.TransactionDate,
                    Amount = row.Amount
                });

                // Stale means more whole days have passed than the threshold allows: with
                // SuspiciousDateDistanceDays 30, a row 31 days old is flagged and one 30 days old
                // is not.
                if ((DateTime.Today - row.TransactionDate.Date).Days > thresholds.SuspiciousDateDistanceDays)
                {
                    list.Add(new BankReconciliationExceptionItem
                    {
                        Type = BankReconciliationExceptionType.StaleUnmatched,
                        Severity = "Medium",
                        Message = "Unmatched transaction is stale.",
                        SuggestedAction = "Escalate for review or resolve with adjustment.",
                        BankTransactionId = row.Id,
                        TransactionDate = row.TransactionDate,
                        Amount = row.Amount
                    });
                }
            }

            // Each unmatched ledger row is reported at Low severity, since it may simply be a
            // deposit or check still in transit.
            foreach (var row in unmatchedLedger)
            {
                list.Add(new BankReconciliationExceptionItem
                {
                    Type = BankReconciliationExceptionType.MissingBankEntry,
                    Severity = "Low",
                    Message = "Ledger transaction not found in bank statement.",
                    SuggestedAction = "Verify deposits/checks in transit or bank import coverage.",
                    LedgerTransactionId = row.Id,
                    TransactionDate = row.TransactionDate,
                    Amount = row.Amount
                });
            }

            // Suggestions already flagged as duplicates are excluded, so a row reported as a
            // duplicate does not also raise a suspicious-pattern entry.
            foreach (var suggestion in suggestions.Where(x => x.RequiresReview && !x.IsDuplicate))
            {
                list.Add(new BankReconciliationExceptionItem
                {
                    Type = BankReconciliationExceptionType.SuspiciousPattern,
                    Severity = "Medium",
                    Message = $"Suspicious match pattern ({suggestion.ConfidenceLabel}, {suggestion.DateDistanceDays}d distance).",
                    SuggestedAction = "Review description/date drift before clearing.",
                    BankTransactionId = suggestion.BankTransactionId,
                    LedgerTransactionId = suggestion.LedgerTransactionId
                });
            }

            // Sorts High before Medium before Low, then newest date first. Suspicious-pattern
            // items carry no date and sort as DateTime.MinValue, so they come last within Medium.
            // At most 300 items are returned.
            return list
                .OrderByDescending(x => x.Severity switch { "High" => 3, "Medium" => 2, "Low" => 1, _ => 0 })
                .ThenByDescending(x => x.TransactionDate ?? DateTime.MinValue)
                .Take(300)
                .ToList();
        }

        public async Task AutoMatchAsync(
            Guid companyId,
            Guid statementId,
            string actor = "System",
            BankMatchingThresholds thresholds = null,
            CancellationToken ct = default)
        {
            await ApplyAutoMatchAsync(companyId, statementId, thresholds, actor, ct);
        }

        public async Task UpdateTransactionStatusAsync(
            Guid companyId,
            Guid bankTransactionId,
            BankTransactionReviewStatus status,
            Guid? matchedLedgerTransactionId = null,
            decimal confidencePercent = 100m,
            string actor = "System",
            CancellationToken ct = default)
        {
            await UpdateReviewStatusAsync(companyId, bankTransactionId, status, matchedLedgerTransactionId, confidencePercent, actor, ct);
        }

        public async Task<int> ApplyBulkActionAsync(
            Guid companyId,
            Guid statementId,
            BankBulkActionType action,
            BankMatchingThresholds thresholds = null,
            string actorRole = "System",
            CancellationToken ct = default)
        {
            // Null thresholds are replaced with the company's stored thresholds before any action
            // is evaluated.
            thresholds ??= await GetThresholdsAsync(companyId, ct: ct);
            // These three actions go to the overload that takes the actor role before the action,
            // and they never reach the loop below.
            if (action is BankBulkActionType.MarkUnmatchedAsReview or BankBulkActionType.IgnoreUnmatchedBank or BankBulkActionType.ClearHighConfidence)
                return await ApplyBulkActionAsync(companyId, statementId, actorRole, action, thresholds, ct);

            // In this method only ClearSuggested and ApplyHighConfidenceMatches check the role;
            // MarkReviewed, RejectAllUnmatched and IgnoreChecks run without a role check here.
            var requiresManagementRole = action is BankBulkActionType.ClearSuggested or BankBulkActionType.ApplyHighConfidenceMatches;
            if (requiresManagementRole)
            {
                await EnsureManagementRoleAsync(companyId, actorRole, "execute-bulk-bank-action", ct);
            }

            // Suggestions are keyed by bank transaction; DistinctBy keeps the first suggestion for
            // each bank id in workspace order, so ToDictionary never sees a duplicate key.
            var workspace = await GetWorkspaceAsync(companyId, statementId, thresholds, ct);
            var suggestionByBankId = workspace.Suggestions
                .DistinctBy(x => x.BankTransactionId)
                .ToDictionary(x => x.BankTransactionId, x => x);

            var changed = 0;
            // Ignored transactions are skipped for every action. Each update below saves on its
            // own, so a failure partway leaves the earlier changes in place.
            foreach (var candidate in workspace.BankTransactions.Where(x => !x.IsIgnored))
            {
                // When a transaction has no suggestion, suggestion stays null, and both
                // suggestion-based cases check for that.
                suggestionByBankId.TryGetValue(candidate.Id, out var suggestion);

                switch (action)
                {
                    case BankBulkActionType.ClearSuggested:
                        // Needs both enough confidence and no review flag: with
                        // AutoMatchMinConfidence 90, a clean suggestion at 92 is set to Matched,
                        // while one at 92 with RequiresReview stays as it is.
                        if (suggestion != null && suggestion.ConfidencePercent >= thresholds.AutoMatchMinConfidence && !suggestion.RequiresReview)
                        {
                            await UpdateTransactionStatusAsync(companyId, candidate.Id, BankTransactionReviewStatus.Matched, suggestion.LedgerTransactionId, suggestion.ConfidencePercent, "BulkAction", ct);
                            changed++;
                        }
                        break;
                    case BankBulkActionType.MarkReviewed:
                        // Uncleared rows move to RequiresReview, and rows already in
                        // RequiresReview are rewritten with the same status, so both add to the
                        // count. The existing match and confidence are kept.
                        if (candidate.ReviewStatus == BankTransactionReviewStatus.Uncleared || candidate.ReviewStatus == BankTransactionReviewStatus.RequiresReview)
                        {
                            await UpdateTransactionStatusAsync(companyId, candidate.Id, BankTransactionReviewStatus.RequiresReview, candidate.MatchedLedgerTransactionId, candidate.MatchConfidence, "BulkAction", ct);
                            changed++;
                        }
                        break;
                    case BankBulkActionType.RejectAllUnmatched:
                        // Only Uncleared rows are rejected; their match is cleared and confidence
                        // set to 0.
                        if (candidate.ReviewStatus == BankTransactionReviewStatus.Uncleared)
                        {
                            await UpdateTransactionStatusAsync(companyId, candidate.Id, BankTransactionReviewStatus.Rejected, null, 0, "BulkAction", ct);
                            changed++;
                        }
                        break;
                    case BankBulkActionType.ApplyHighConfidenceMatches:
                        // Unlike ClearSuggested, this ignores the review flag and sets Cleared
                        // rather than Matched once confidence reaches the high-confidence
                        // threshold.
                        if (suggestion != null && suggestion.ConfidencePercent >= thresholds.HighConfidenceThreshold)
                        {
                            await UpdateTransactionStatusAsync(companyId, candidate.Id, BankTransactionReviewStatus.Cleared, suggestion.LedgerTransactionId, suggestion.ConfidencePercent, "BulkAction", ct);
                            changed++;
                        }
                        break;
                    case BankBulkActionType.IgnoreChecks:
                        // Matches any type containing "check" in any letter case, so a type that
                        // only contains the word, such as "Paycheck", matches as well.
                        if (candidate.TransactionType.Contains("check", StringComparison.OrdinalIgnoreCase))
                        {
                            await UpdateTransactionStatusAsync(companyId, candidate.Id, BankTransactionReviewStatus.Ignored, null, 0, "BulkAction", ct);
                            changed++;
                        }
                        break;
                }
            }

            // Counts the updates issued; any action value not handled in the switch returns 0.
            return changed;
        }

        public async Task<bool> ApplyExceptionActionAsync(
            Guid companyId,
            Guid bankTransactionId,
            BankExceptionActionType actionType,
            string actorRole = "System",
            CancellationToken ct = default)
        {
            // These three actions go to the shared handler and return its result; every other
            // action is handled inline, with no role check in this path.
            if (actionType is BankExceptionActionType.MarkAsReviewed or BankExceptionActionType.IgnoreTransaction or BankExceptionActionType.ClearMatch)
                return await HandleExceptionActionAsync(companyId, bankTransactionId, actorRole, actionType, ct);

            await using var db = _dbFactory.CreateDbContext(companyId);
            // The lookup is scoped to the company; a missing id throws, and nothing is written.
            var tx = await db.BankTransactionEntries.FirstOrDefaultAsync(x => x.CompanyId == companyId && x.Id == bankTransactionId, ct)
                ?? throw new InvalidOperationException("Bank transaction was not found.");

            var message = "Updated exception disposition";
            // The status starts as the current one, so an action with no case below leaves the
            // status unchanged but still writes audit records.
            var desiredStatus = tx.ReviewStatus;
            var clearMatch = false;

            switch (actionType)
            {
                // Only this action sets IsIgnored; every other branch leaves the flag as it is.
                case BankExceptionActionType.IgnoreDuplicate:
                    desiredStatus = BankTransactionReviewStatus.Ignored;
                    tx.IsIgnored = true;
                    message = "Marked duplicate as ignored";
                    break;
                case BankExceptionActionType.ReclassifyFee:
                    desiredStatus = BankTransactionReviewStatus.ReconciledFee;
                    tx.TransactionType = "Bank Fee";
                    message = "Reclassified as bank fee";
                    break;
                case BankExceptionActionType.MarkOutstanding:
                    desiredStatus = BankTransactionReviewStatus.Outstanding;
                    message = "Marked as outstanding";
                    break;
                // RejectMatch and LeaveUnmatched also drop the linked ledger transaction and reset
                // confidence, unlike the other status changes.
                case BankExceptionActionType.RejectMatch:
                    desiredStatus = BankTransactionReviewStatus.Rejected;
                    clearMatch = true;
                    message = "Rejected suggested match";
                    break;
                case BankExceptionActionType.LeaveUnmatched:
                    desiredStatus = BankTransactionReviewStatus.Uncleared;
                    clearMatch = true;
                    message = "Left on unmatched queue";
                    break;
                case BankExceptionActionType.EscalateForReview:
                    desiredStatus = BankTransactionReviewStatus.RequiresReview;
                    message = "Escalated for follow-up review";
                    break;
                // The accrual, chargeback and balance-sheet actions only move the row to
                // RequiresReview and record the intent in the message; no entry is posted here.
                case BankExceptionActionType.CreateAccrual:
                    desiredStatus = BankTransactionReviewStatus.RequiresReview;
                    message = "Flagged to create an accrual entry";
                    break;
                case BankExceptionActionType.CreateChargeback:
                    desiredStatus = BankTransactionReviewStatus.RequiresReview;
                    message = "Flagged to create a chargeback entry";
                    break;
                case BankExceptionActionType.AdjustBalanceSheet:
                    desiredStatus = BankTransactionReviewStatus.RequiresReview;
                    message = "Flagged for balance-sheet adjustment";
                    break;
                // Does the same as ReclassifyFee; only the audit message differs.
                case BankExceptionActionType.ReclassifyBankFee:
                    desiredStatus = BankTransactionReviewStatus.ReconciledFee;
                    tx.TransactionType = "Bank Fee";
                    message = "Reclassified into bank fee";
                    break;
            }

            if (clearMatch)
            {
                tx.MatchedLedgerTransactionId = null;
                tx.MatchConfidence = 0;
            }

            tx.ReviewStatus = desiredStatus;
            tx.UpdatedAt = DateTime.UtcNow;

            // The reconciliation trail records the trimmed actor role as the actor, falling back
            // to "System" when it is blank.
            db.ReconciliationAuditTrails.Add(new ReconciliationAuditTrail
            {
                CompanyId = companyId,
                ActionType = "ResolveException",
                EntityType = "BankTransactionEntry",
                EntityId = tx.Id.ToString(),
                CreatedBy = string.IsNullOrWhiteSpace(actorRole) ? "System" : actorRole.Trim(),
                Message = message,
                CreatedAt = DateTime.UtcNow
            });

            // The general audit log always records "System" as the user, whatever actor role was
            // passed.
            db.AuditTrailLogs.Add(new AuditTrailLog
            {
                CompanyId = companyId,
                UserName = "System",
                ActionType = "Bank Reconciliation Exception Action",
                Description = message,
                LoggedAt = DateTime.UtcNow
            });

            // One save commits the status change and both audit records together; the method
            // returns true whenever it gets this far.
            await db.SaveChangesAsync(ct);
            return true;
        }

        private async Task EnsureManagementRoleAsync(Guid companyId, string role, string action, CancellationToken ct)
        {
            // The free-text role is resolved before the capability check, and the resolved role
            // supplies the label in the error message.
            var resolvedRole = AuthorizationService.ResolveRole(role);
            var allowed = AuthorizationService.CanAccess(AppCapability.ManagementOperations, resolvedRole);

            // The policy audit entry is saved in its own context before any exception is thrown,
            // so denied attempts stay recorded even though the caller's work never starts.
            await using var db = _dbFactory.CreateDbContext(companyId);
            db.AuditTrailEntries.Add(AuthorizationService.BuildPolicyAuditEntry(
                companyId,
                "BankReconciliation",
                action,
                AppCapability.ManagementOperations,
                role,
                allowed));
            await db.SaveChangesAsync(ct);

            if (!allowed)
            {
                throw new UnauthorizedAccessException($"Role '{AuthorizationService.ToDisplayLabel(resolvedRole)}' is not allowed to {action}.");
            }
        }

        public async Task<IReadOnlyList<ReconciliationHistoryRecord>> GetHistoryAsync(
            Guid companyId,
            CancellationToken ct = default)
        {
            return await GetReconciliationHistoryAsync(companyId, ct);
        }

        public async Task<BankReconciliationDetailData?> GetDetailForRecordAsync(
            Guid companyId,
            Guid reconciliationId,
            CancellationToken ct = default)
        {
            return await GetReconciliationDetailAsync(companyId, reconciliationId, ct);
        }

        private static ReconciliationSummary BuildSummary(
            BankStatementImport statement,
            IReadOnlyList<BankTransaction> bankTransactions,
            IReadOnlyList<LedgerBookTransaction> unmatchedLedger,
            int unmatchedBankCount)
        {
            // Worked example: beginning 1000.00 and cleared +250.00 give a cleared balance of
            // 1250.00. Unmatched ledger rows of +300.00 and -120.00 give 300.00 in transit and
            // 120.00 outstanding. The adjusted book balance is 1430.00, so an ending balance of
            // 1430.00 leaves a difference of 0.
            var beginning = Round2(statement.BeginningBalance);
            var ending = Round2(statement.EndingBalance);

            // The status pattern binds tighter than &&, so this reads as (Cleared or
            // ReconciledFee) and not ignored.
            var cleared = bankTransactions
                .Where(x => x.ReviewStatus is BankTransactionReviewStatus.Cleared or BankTransactionReviewStatus.ReconciledFee && !x.IsIgnored)
                .Sum(x => x.Amount);
            var clearedBalance = Round2(beginning + cleared);

            // Positive unmatched ledger amounts count as deposits in transit; negative ones are
            // summed and made positive as outstanding checks, and zero amounts fall in neither.
            var depositsInTransit = Round2(unmatchedLedger.Where(x => x.Amount > 0).Sum(x => x.Amount));
            var outstandingChecks = Round2(Math.Abs(unmatchedLedger.Where(x => x.Amount < 0).Sum(x => x.Amount)));
            var adjustedBook = Round2(clearedBalance + depositsInTransit - outstandingChecks);
            // A positive difference means the bank shows more than the adjusted book balance.
            var difference = Round2(ending - adjustedBook);

            return new ReconciliationSummary
            {
                BeginningBalance = beginning,
                EndingBalance = ending,
                ClearedBalance = clearedBalance,
                DepositsInTransit = depositsInTransit,
                OutstandingChecks = outstandingChecks,
                AdjustedBookBalance = adjustedBook,
                Difference = difference,
                UnmatchedTransactions = unmatchedBankCount + unmatchedLedger.Count
            };
        }

        private static IReadOnlyList<BankTransaction> ParseTransactions(string csvContent, BankImportColumnMapping mapping)
        {
            // CRLF is turned into LF before splitting, and blank lines are dropped, so trailing
            // newlines never produce empty rows. Lines ending in a bare CR are not split.
            var lines = csvContent.Replace("\r\n", "\n").Split('\n', StringSplitOptions.RemoveEmptyEntries);
            // Input with no data row after the header returns an empty list.
            if (lines.Length <= 1)
            {
                return Array.Empty<BankTransaction>();
            }

            var header = ParseCsvLine(lines[0]);
            // Column positions come from header names, so column order in the file does not
            // matter.
            var dateIdx = IndexOf(header, mapping.DateColumn);
            var descIdx = IndexOf(header, mapping.DescriptionColumn);
            var amountIdx = IndexOf(header, mapping.AmountColumn);
            var typeIdx = IndexOf(header, mapping.TypeColumn);

            // Date, description and amount are required. If any is missing from the header the
            // whole file yields an empty list, without an error; the type column is optional.
            if (dateIdx < 0 || descIdx < 0 || amountIdx < 0)
            {
                return Array.Empty<BankTransaction>();
            }

            var results = new List<BankTransaction>();
            for (var i = 1; i < lines.Length; i++)
            {
                var parts = ParseCsvLine(lines[i]);
                // Rows too short to hold all three required columns are skipped; the type column
                // may be missing from a row.
                if (parts.Count <= Math.Max(dateIdx, Math.Max(descIdx, amountIdx)))
                {
                    continue;
                }

                // Rows whose date or amount fails to parse are skipped silently, so the result can
                // hold fewer rows than the file.
                if (!TryParseDate(parts[dateIdx], out var date)) continue;
                if (!TryParseDecimal(parts[amountIdx], out var amount)) continue;
                var type = typeIdx >= 0 && typeIdx < parts.Count ? parts[typeIdx].Trim() : string.Empty;
                // The amount goes through NormalizeAmount along with the raw type text before
                // rounding, and GuessType uses that normalized amount when the type is blank.
                amount = NormalizeAmount(amount, type);

                // Ids are new GUIDs on every parse, so preview rows do not share ids with rows
                // stored by a later import.
                results.Add(new BankTransaction
                {
                    Id = Guid.NewGuid(),
                    TransactionDate = date.Date,
                    Description = parts[descIdx].Trim(),
                    Amount = Round2(amount),
                    TransactionType = string.IsNullOrWhiteSpace(type) ? GuessType(amount) : type.Trim(),
                    ExternalReference = string.Empty,
                    ReviewStatus = BankTransactionReviewStatus.Uncleared
                });
            }

            return results;
        }

        /// <summary>
        /// Maps a stored entry to the DTO, cutting the date to the day and rounding amount and
        /// match confidence to two places.
        /// </summary>
        private static BankTransaction ToDto(BankTransactionEntry x)
        {
            return new BankTransaction
            {
                Id = x.Id,
                StatementId = x.StatementId,
                TransactionDate = x.TransactionDate.Date,
                Description = x.Description,
                Amount = Round2(x.Amount),
                TransactionType = x.TransactionType,
                ExternalReference = x.ExternalReference,
                ReviewStatus = x.ReviewStatus,
                IsIgnored = x.IsIgnored,
                MatchedLedgerTransactionId = x.MatchedLedgerTransactionId,
                MatchConfidence = Round2(x.MatchConfidence)
            };
        }

        /// <summary>
        /// Returns the first header cell equal to the name, ignoring letter case, or -1 when none
        /// matches. Cells are compared exactly as ParseCsvLine returns them.
        /// </summary>
        private static int IndexOf(IReadOnlyList<string> header, string columnName)
        {
            for (var i = 0; i < header.Count; i++)
            {
                if (string.Equals(header[i], columnName, StringComparison.OrdinalIgnoreCase))
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
